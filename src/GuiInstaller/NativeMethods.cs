using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GuiInstaller
{
    /// <summary>
    /// P/Invoke declarations for msi.dll and the kernel32 version checks, with constants mirroring
    /// the Windows headers.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Comparison operators for VerSetConditionMask. Each fits in the 3 bits given by
        /// VER_NUM_BITS_PER_CONDITION_MASK.
        /// </summary>
        private const byte VER_EQUAL = 1;
        private const byte VER_GREATER = 2;
        private const byte VER_GREATER_EQUAL = 3;
        private const byte VER_LESS = 4;
        private const byte VER_LESS_EQUAL = 5;
        private const byte VER_AND = 6; // for WSPs
        private const byte VER_OR = 7; // for WSPs
        private const byte VER_CONDITION_MASK = 7;
        private const byte VER_NUM_BITS_PER_CONDITION_MASK = 3;

        /// <summary>
        /// Type-mask bits that name which OSVERSIONINFOEXW fields VerifyVersionInfoW compares.
        /// </summary>
        private const uint VER_MINORVERSION = 0x0000001;
        private const uint VER_MAJORVERSION = 0x0000002;
        private const uint VER_BUILDNUMBER = 0x0000004;
        private const uint VER_PLATFORMID = 0x0000008;
        private const uint VER_SERVICEPACKMINOR = 0x0000010;
        private const uint VER_SERVICEPACKMAJOR = 0x0000020;
        private const uint VER_SUITENAME = 0x0000040;
        private const uint VER_PRODUCT_TYPE = 0x0000080;

        /// <summary>
        /// Values of wProductType.
        /// </summary>
        private const byte VER_NT_DOMAIN_CONTROLLER = 0x0000002; // The system is a domain controller and the operating system is Windows Server 2003, Windows Server 2008, Windows Server 2012, Windows Server 2016, or Windows Server 2019.
        private const byte VER_NT_SERVER = 0x0000003; // The operating system is Windows Server 2003, Windows Server 2008, Windows Server 2012, Windows Server 2016, or Windows Server 2019.
        private const byte VER_NT_WORKSTATION = 0x000001; // The operating system is Windows XP with SP3, Windows Vista, Windows 7, Windows 8 or Windows 10.

        /// <summary>
        /// Each value holds the major version in the high byte and the minor in the low byte, so
        /// 0x0601 is 6.1 and 0x0A00 is 10.0.
        /// </summary>
        private const ushort _WIN32_WINNT_NT4 = 0x0400;
        private const ushort _WIN32_WINNT_WIN2K = 0x0500;
        private const ushort _WIN32_WINNT_WINXP = 0x0501;
        private const ushort _WIN32_WINNT_WS03 = 0x0502;
        private const ushort _WIN32_WINNT_WIN6 = 0x0600;
        private const ushort _WIN32_WINNT_VISTA = 0x0600;
        private const ushort _WIN32_WINNT_WS08 = 0x0600;
        private const ushort _WIN32_WINNT_LONGHORN = 0x0600;
        private const ushort _WIN32_WINNT_WIN7 = 0x0601;
        private const ushort _WIN32_WINNT_WIN8 = 0x0602;
        private const ushort _WIN32_WINNT_WINBLUE = 0x0603;
        private const ushort _WIN32_WINNT_WINTHRESHOLD = 0x0A00;
        private const ushort _WIN32_WINNT_WIN10 = 0x0A00;

        private const bool FALSE = false;

        /// <summary>
        /// The ERROR_NO_MORE_ITEMS value is no longer returned for the MsiEnumProducts and MsiEnumRelatedProducts functions
        /// beginning with Windows 8. The MsiEnumPatches and MsiEnumPatchesEx functions return the ERROR_NO_MORE_ITEMS value on all
        /// versions of Windows when there are no more patch packages installed for a product.
        /// </summary>
        public enum ERRORCODE
        {
            ERROR_SUCCESS = 0, /* The action completed successfully. */
            ERROR_NOT_ENOUGH_MEMORY = 8, /* Not enough memory is available to complete this operation. */
            ERROR_INVALID_PARAMETER = 87, /* One of the parameters was invalid. */
            ERROR_MORE_DATA = 234, /* More data is available. */
            ERROR_NO_MORE_ITEMS = 259, /* No more data is available. */
            ERROR_INSTALL_USEREXIT = 1602, /* The installation was canceled by the user. */
            ERROR_UNKNOWN_PRODUCT = 1605, /*  Unable to resolve the table name. */
            ERROR_UNKNOWN_PROPERTY = 1608, /* This product does not contain the requested property. */
            ERROR_BAD_CONFIGURATION = 1610, /* The configuration data for this product is corrupt. Contact your support personnel. */
        }

        /// <summary>
        /// INSTALLUILEVEL values indicate the user interface level to be used for product installations, as set by MsiSetInternalUI
        /// and MsiSetExternalUI.
        /// </summary>
        public enum INSTALLUILEVEL : int
        {
            /// <summary>
            /// Values 0 to 5 are exclusive levels. The higher values are flags OR-ed onto a level,
            /// for example NONE | SOURCERESONLY = 0x102.
            /// </summary>
            INSTALLUILEVEL_NOCHANGE = 0, /* UI level is unchanged. */
            INSTALLUILEVEL_DEFAULT = 1, /* Installer chooses the user interface level to be used, as either full or basic. */
            INSTALLUILEVEL_NONE = 2, /* Installer displays no user interface. */
            INSTALLUILEVEL_BASIC = 3, /* Installer chooses either basic or reduced user interface. This level is obsolete. */
            INSTALLUILEVEL_REDUCED = 4, /* Installer chooses either reduced or no user interface. This level is obsolete. */
            INSTALLUILEVEL_FULL = 5, /* Installer displays the complete user interface. */
            INSTALLUILEVEL_ENDDIALOG = 0x0000080, /* Display a simplified error dialog box if there was an error during the installation. The vast majority of applications do not use this level. */
            INSTALLUILEVEL_PROGRESSONLY = 0x0000040, /* Display only the billboard actions and icons if the release being run has been authored for them. The vast majority of applications do not use this level. */
            INSTALLUILEVEL_HIDECANCEL = 0x0000020, /* Do not display the Cancel button in basic UI. The vast majority of current applications do not use this level. You must combine it with another user interface level, such as INSTALLUILEVEL_FULL, INSTALLUILEVEL_BASIC, INSTALLUILEVEL_DEFAULT or INSTALLUILEVEL_REDUCED, by using a Boolean OR. This level is considered obsolete. */
            INSTALLUILEVEL_SOURCERESONLY = 0x0000100, /* Force display of source resolution even if quiet mode is set. The vast majority of applications do not use this level. */
        }

        public enum INSTALLLOGMODE
        {
            /// <summary>
            /// Each flag is the bit numbered by the message type's top byte. WARNING gives
            /// 0x02000000 &gt;&gt; 24 = 2, so 1 &lt;&lt; 2 = 4; PROGRESS gives 0x0A, so 1024.
            /// </summary>
            INSTALLLOGMODE_FATALEXIT = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_FATALEXIT >> 24)),
            INSTALLLOGMODE_ERROR = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_ERROR >> 24)),
            INSTALLLOGMODE_WARNING = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_WARNING >> 24)),
            INSTALLLOGMODE_USER = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_USER >> 24)),
            INSTALLLOGMODE_INFO = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_INFO >> 24)),
            INSTALLLOGMODE_RESOLVESOURCE = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_RESOLVESOURCE >> 24)),
            INSTALLLOGMODE_OUTOFDISKSPACE = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_OUTOFDISKSPACE >> 24)),
            INSTALLLOGMODE_ACTIONSTART = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_ACTIONSTART >> 24)),
            INSTALLLOGMODE_ACTIONDATA = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_ACTIONDATA >> 24)),
            INSTALLLOGMODE_COMMONDATA = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_COMMONDATA >> 24)),
            /// <summary>
            /// The log-only flags reuse bits, so the same value is a log option for MsiEnableLog
            /// and a message type in an external UI filter.
            /// </summary>
            INSTALLLOGMODE_PROPERTYDUMP = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_PROGRESS >> 24)), // log only 
            INSTALLLOGMODE_VERBOSE = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_INITIALIZE >> 24)), // log only 
            INSTALLLOGMODE_EXTRADEBUG = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_TERMINATE >> 24)), // log only;  Obsolete flag should not be redefined
            INSTALLLOGMODE_LOGONLYONERROR = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_SHOWDIALOG >> 24)), // log only 
            INSTALLLOGMODE_PROGRESS = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_PROGRESS >> 24)),
            INSTALLLOGMODE_INITIALIZE = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_INITIALIZE >> 24)),
            INSTALLLOGMODE_TERMINATE = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_TERMINATE >> 24)),
            INSTALLLOGMODE_SHOWDIALOG = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_SHOWDIALOG >> 24)),
            INSTALLLOGMODE_FILESINUSE = (1 << ((int)INSTALLMESSAGE.INSTALLMESSAGE_FILESINUSE >> 24)),
        }

        public enum INSTALLLOGATTRIBUTES
        {
            /// <summary>
            /// Flags for MsiEnableLog. APPEND keeps existing log content.
            /// </summary>
            INSTALLLOGATTRIBUTES_APPEND = (1 << 0),
            INSTALLLOGATTRIBUTES_FLUSHEACHLINE = (1 << 1),
        }

        public enum INSTALLMESSAGE
        {
            /// <summary>
            /// The message type occupies the top byte, and INSTALLMESSAGE_MASK isolates it.
            /// </summary>
            INSTALLMESSAGE_FATALEXIT = 0x00000000, /* premature termination, possibly fatal OOM */
            INSTALLMESSAGE_ERROR = 0x01000000, /* formatted error message */
            INSTALLMESSAGE_WARNING = 0x02000000, /* formatted warning message */
            INSTALLMESSAGE_USER = 0x03000000, /* user request message */
            INSTALLMESSAGE_INFO = 0x04000000, /* informative message for log */
            INSTALLMESSAGE_FILESINUSE = 0x05000000, /* list of files in use that need to be replaced */
            INSTALLMESSAGE_RESOLVESOURCE = 0x06000000, /* request to determine a valid source location */
            INSTALLMESSAGE_OUTOFDISKSPACE = 0x07000000, /* insufficient disk space message */
            INSTALLMESSAGE_ACTIONSTART = 0x08000000, /* sent prior to performing action
                                                        data associated * with each action */
            INSTALLMESSAGE_ACTIONDATA = 0x09000000, /* sent as action is performed */
            INSTALLMESSAGE_PROGRESS = 0x0A000000, /* progress gauge info */
            INSTALLMESSAGE_COMMONDATA = 0x0B000000, /* sent prior to UI initialization,
                                                        no string data */
            INSTALLMESSAGE_INITIALIZE = 0x0C000000,  /* log begin, no string data */
            INSTALLMESSAGE_TERMINATE = 0x0D000000,  /* log end, no string data */
            INSTALLMESSAGE_SHOWDIALOG = 0x0E000000, /* sent prior to display or authored dialog
                                                       or wizard */
        }

        /// <summary>
        /// Matches the native INSTALLUI_HANDLER_RECORD signature. The return value is a dialog
        /// result such as IDCANCEL, or 0 when the message was not handled.
        /// </summary>
        public delegate int InstallUiHandlerRecord(IntPtr pvContext, uint iMessageType, IntPtr hRecord);

        /// <summary>
        /// Field order and sizes must match the native struct. Marshal.SizeOf gives 284 bytes: five
        /// 4-byte ints, 256 bytes of text, three ushorts and two bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEXW
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            /// <summary>
            /// 128 UTF-16 characters stored inline, because the struct is Unicode.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            /// <summary>
            /// wProductType and wReserved are single bytes despite the w prefix, as in the native
            /// struct.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Keeps bits 24 to 28, which covers type values up to 0x1F, and discards the lower flag
        /// bits.
        /// </summary>
        public const int INSTALLMESSAGE_MASK = 0x1F00_0000;
        /// <summary>
        /// The Win32 Cancel dialog result. Returning it from the UI handler cancels the install.
        /// </summary>
        public const int IDCANCEL = 2;

#pragma warning disable SA1300, SA1600 // references all coming from pinvoke-url: http://www.pinvoke.net

        /// <summary>
        /// Each call adds one field's operator to the mask, so calls are chained starting from 0.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        static extern ulong VerSetConditionMask(ulong ConditionMask, uint TypeMask, byte Condition);

        /// <summary>
        /// The struct's size field must be set before the call. Returns false both when the
        /// comparison fails and when the call itself fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        static extern bool VerifyVersionInfoW(
           ref OSVERSIONINFOEXW lpVersionInformation, // LPOSVERSIONINFOEXW
           uint dwTypeMask,
           ulong dwlConditionMask
           );

        /// <summary>
        /// Sets the UI level for later MsiInstallProduct calls in this process and returns the
        /// previous level.
        /// </summary>
        [DllImport("Msi", SetLastError = true)]
        public static extern INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd);

        /// <summary>
        /// The filter decides which message types reach the handler. The previous handler comes
        /// back through the out parameter.
        /// </summary>
        [DllImport("Msi", SetLastError = true)]
        public static extern int MsiSetExternalUIRecord(InstallUiHandlerRecord puiHandler, INSTALLLOGMODE dwMessageFilter, IntPtr pvContext, out InstallUiHandlerRecord ppuiPrevHandler);

        /// <summary>
        /// CharSet.Auto binds the Unicode entry point on NT-based Windows.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint MsiEnableLog(INSTALLLOGMODE dwLogMode, string szLogFile, INSTALLLOGATTRIBUTES dwLogAttributes);

        /// <summary>
        /// Runs the whole install synchronously and returns a Windows error code, 0 on success.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint MsiInstallProduct(string packagePath, string commandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiEnumRelatedProductsW([MarshalAs(UnmanagedType.LPWStr)] string lpUpgradeCode, UInt32 dwReserved, UInt32 iProductIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpProductBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiGetProductInfoW([MarshalAs(UnmanagedType.LPWStr)] string szProduct, [MarshalAs(UnmanagedType.LPWStr)] string szAttribute, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpValueBuf, ref UInt32 pcchValueBuf);

        /// <summary>
        /// An invalid handle yields -1, which reads as uint.MaxValue.
        /// </summary>
        [DllImport("Msi", SetLastError = false)]
        public static extern uint MsiRecordGetFieldCount(IntPtr hRecord);

        /// <summary>
        /// A null or non-integer field returns MSI_NULL_INTEGER, 0x80000000.
        /// </summary>
        [DllImport("Msi", SetLastError = true)]
        public static extern int MsiRecordGetInteger(IntPtr hRecord, uint iField);

        /// <summary>
        /// The size is in characters and excludes the terminating null. A buffer that is too small
        /// yields ERROR_MORE_DATA along with the needed size.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern int MsiFormatRecord(IntPtr hInstall, IntPtr hRecord, StringBuilder szResultBuf, ref uint pcchResultBuf);

#pragma warning restore SA1600

        /// <summary>
        /// Splits a version constant into its parts, so LOBYTE(0x0601) = 1 (minor) and
        /// HIBYTE(0x0601) = 6 (major).
        /// </summary>
        private static byte LOBYTE(ushort w) => ((byte)(w & 0xff));

        private static byte HIBYTE(ushort w) => ((byte)((w >> 8) & 0xff));

        // By default, Visual Studio enables manifest generation. When manifest generation is enabled, the values in the application manifest override the values in this function.
        // This function must be updated when changes are made to the application manifest: Windows 10 - 0A00, Windows 8.1 - 0603, Windows 8 - 0602, Windows 7 - 0601, Windows Vista - 0600, Windows XP - 0501
        /// <summary>
        /// Check the Windows version by comparing with the specificed version
        /// </summary>
        /// <param name="wMajorVersion">Major version to be checked</param>
        /// <param name="wMinorVersion">Minor version to be checked</param>
        /// <returns>
        /// If the running operating system is the specified version or first
        /// service pack level of the version, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsVersionOrGreater(ushort wMajorVersion, ushort wMinorVersion, ushort wServicePackMajor)
        {
            // Without the size field set, VerifyVersionInfoW rejects the struct.
            var osvi = new OSVERSIONINFOEXW
            {
                dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEXW))
            };
            // Major, minor and service pack are each compared with greater-or-equal. Together the
            // check is hierarchical, so 10.0 passes a 6.1 SP1 test although its service pack is 0.
            var dwlConditionMask = VerSetConditionMask(
                VerSetConditionMask(
                    VerSetConditionMask(
                        0, VER_MAJORVERSION, VER_GREATER_EQUAL),
                    VER_MINORVERSION, VER_GREATER_EQUAL),
                VER_SERVICEPACKMAJOR, VER_GREATER_EQUAL);
            osvi.dwMajorVersion = wMajorVersion;
            osvi.dwMinorVersion = wMinorVersion;
            osvi.wServicePackMajor = wServicePackMajor;

            return VerifyVersionInfoW(
                ref osvi,
                VER_MAJORVERSION | VER_MINORVERSION | VER_SERVICEPACKMAJOR,
                dwlConditionMask);
        }

        /// <summary>
        /// Check the Windows version by comparing with Windows XP
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows XP or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsXPOrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WINXP), LOBYTE(_WIN32_WINNT_WINXP), 0);

        /// <summary>
        /// Check the Windows version by comparing with Windows XP SP1
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows XP SP1 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsXPSP1OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WINXP), LOBYTE(_WIN32_WINNT_WINXP), 1);

        /// <summary>
        /// Check the Windows version by comparing with Windows XP SP2
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows XP SP2 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsXPSP2OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WINXP), LOBYTE(_WIN32_WINNT_WINXP), 2);

        /// <summary>
        /// Check the Windows version by comparing with Windows XP SP3
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows XP SP3 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsXPSP3OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WINXP), LOBYTE(_WIN32_WINNT_WINXP), 3);

        /// <summary>
        /// Check the Windows version by comparing with Windows Vista
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows Vista or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsVistaOrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_VISTA), LOBYTE(_WIN32_WINNT_VISTA), 0);

        /// <summary>
        /// Check the Windows version by comparing with Windows Vista SP1
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows Vista SP1 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsVistaSP1OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_VISTA), LOBYTE(_WIN32_WINNT_VISTA), 1);

        /// <summary>
        /// Check the Windows version by comparing with Windows Vista SP2
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows Vista SP2 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsVistaSP2OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_VISTA), LOBYTE(_WIN32_WINNT_VISTA), 2);

        /// <summary>
        /// Check the Windows version by comparing with Windows 7
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows 7 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindows7OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WIN7), LOBYTE(_WIN32_WINNT_WIN7), 0);

        /// <summary>
        /// Check the Windows version by comparing with Windows 7 SP1
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows 7 SP1 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindows7SP1OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WIN7), LOBYTE(_WIN32_WINNT_WIN7), 1);

        /// <summary>
        /// Check the Windows version by comparing with Windows 8
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows 8 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindows8OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WIN8), LOBYTE(_WIN32_WINNT_WIN8), 0);

        /// <summary>
        /// Check the Windows version by comparing with Windows 8.1
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows 8.1 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindows8Point1OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WINBLUE), LOBYTE(_WIN32_WINNT_WINBLUE), 0);

        /// <summary>
        /// Check the Windows version by comparing with Windows 10
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows 10 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsThresholdOrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WINTHRESHOLD), LOBYTE(_WIN32_WINNT_WINTHRESHOLD), 0);

        /// <summary>
        /// Check the Windows version by comparing with Windows 10
        /// </summary>
        /// <returns>
        /// If the running operating system is Windows 10 or greater, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindows10OrGreater() => IsWindowsVersionOrGreater(HIBYTE(_WIN32_WINNT_WIN10), LOBYTE(_WIN32_WINNT_WIN10), 0);

        /// <summary>
        /// Check if the Windows operating system is a server
        /// </summary>
        /// <returns>
        /// If the running operating system is a server, the return value is true. Otherwise,
        /// the return value is false.
        /// </returns>
        public static bool IsWindowsServer()
        {
            // Only wProductType is compared, against VER_NT_WORKSTATION.
            var osvi = new OSVERSIONINFOEXW
            {
                dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEXW)),
                wProductType = VER_NT_WORKSTATION
            };
            var dwlConditionMask = VerSetConditionMask(0, VER_PRODUCT_TYPE, VER_EQUAL);

            // A system that is not a workstation, whether a server or a domain controller, returns
            // true.
            return !VerifyVersionInfoW(ref osvi, VER_PRODUCT_TYPE, dwlConditionMask);
        }
    }
}
