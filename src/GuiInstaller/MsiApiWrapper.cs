/*
 * Builds an MsiInstallProduct command line from queued features and properties and turns the
 * installer's UI callbacks into .NET events. The constructor silences the installer's own UI and
 * registers InstallUiHandlerRecord as the external handler. During Install each callback is
 * decoded by message type: progress records update one shared ProgressEventArgs and raise
 * Progress, action data advances it by the per-action tick count, and error, warning and
 * fatal-exit records are formatted and raised as Message. Cancellation is a flag checked at the
 * start of every callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GuiInstaller
{
    /// <summary>
    /// This class is used to wrap calls to native code.
    /// </summary>
    internal class MsiApiWrapper
    {
        private readonly string msiPath;
        /// <summary>
        /// Held in a field so the delegate given to native code stays referenced and is not garbage
        /// collected while the installer may still call it.
        /// </summary>
        private readonly NativeMethods.InstallUiHandlerRecord installUiHandlerRecord;
        private readonly IDictionary<string, string> parameters = new Dictionary<string, string>();
        private readonly IList<Feature> features = new List<Feature>();
        /// <summary>
        /// One instance is reused for every Progress event, so subscribers should read its values
        /// during the event rather than keep the reference.
        /// </summary>
        private readonly ProgressEventArgs currentProgressStatus = new ProgressEventArgs
        {
            ProgressBarMaximum = 0,
            IsForwardProgress = true,
            ProgressBarValue = 0
        };

        /// <summary>
        /// False until the first Reset progress record; ActionInfo, ProgressReport and
        /// ProgressAddition records are ignored before that.
        /// </summary>
        private bool isProgressEnabled;
        /// <summary>
        /// Ticks added per ACTIONDATA message, set by the latest ActionInfo record; 0 when that
        /// record turned stepping off.
        /// </summary>
        private int actionDataTicks;
        private bool isInstallCancelled;

        public MsiApiWrapper(string path)
        {
            msiPath = path;
            installUiHandlerRecord = InstallUiHandlerRecord;

            var context = IntPtr.Zero;
            var windowHandle = IntPtr.Zero;
            // No internal installer UI except source-resolution prompts.
            NativeMethods.MsiSetInternalUI(NativeMethods.INSTALLUILEVEL.INSTALLUILEVEL_NONE | NativeMethods.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref windowHandle);
            // The filter picks which message types reach the callback; the context is null and the
            // previous handler is discarded.
            NativeMethods.MsiSetExternalUIRecord(installUiHandlerRecord, DefaultMessageFilter, context, out _);
        }

        public event EventHandler? Progress;

        public event EventHandler? Message;

        public void ConfigureLogging(string logFilePath)
        {
            Path.GetFullPath(logFilePath); // Throws exception if folder can not be found
            NativeMethods.MsiEnableLog(NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_VERBOSE, logFilePath, NativeMethods.INSTALLLOGATTRIBUTES.INSTALLLOGATTRIBUTES_APPEND);
        }

        public void AddParameter(string parameterName, string parameterValue)
        {
            // Dictionary.Add throws on a duplicate name, so each property can be set only once per
            // wrapper.
            parameters.Add(parameterName, parameterValue);
        }

        public void AddFeature(Feature feature)
        {
            features.Add(feature);
        }

        /// <summary>
        /// Example: features Updater and PasswordImporter plus INSTALLDIR C:\App give
        /// ADDLOCAL=Updater,PasswordImporter INSTALLDIR="C:\App"; feature names come from the
        /// enum's ToString.
        /// </summary>
        public uint Install()
        {
            isInstallCancelled = false;
            var commandLine = "ADDLOCAL=";
            foreach (var item in features)
            {
                commandLine += item.ToString() + ",";
            }

            // Drops the trailing comma; with no features the line starts with a bare ADDLOCAL=.
            commandLine = commandLine.TrimEnd(",".ToCharArray());
            foreach (var kvp in parameters)
            {
                // Inner quotes are doubled inside the quoted value, so a"b is sent as "a""b"; a
                // null value becomes an empty quoted string.
                commandLine += " " + kvp.Key + "=\"" + kvp.Value?.Replace("\"", "\"\"") + "\"";
            }

            // Blocks until the installation ends; all callbacks and events happen during this
            // call.
            return NativeMethods.MsiInstallProduct(msiPath, commandLine);
        }

        public void CancelInstall()
        {
            // Takes effect at the next callback, which returns IDCANCEL and ends the installation.
            isInstallCancelled = true;
        }

        private void OnProgress(EventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        private void OnMessage(EventArgs e)
        {
            Message?.Invoke(this, e);
        }

        /// <summary>
        /// Requests every INSTALLLOGMODE flag except FILESINUSE.
        /// </summary>
        private static NativeMethods.INSTALLLOGMODE DefaultMessageFilter
            => NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_FATALEXIT
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_ERROR
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_WARNING
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_USER
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_INFO
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_RESOLVESOURCE
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_OUTOFDISKSPACE
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_ACTIONSTART
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_ACTIONDATA
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_COMMONDATA
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_PROPERTYDUMP
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_VERBOSE
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_EXTRADEBUG
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_LOGONLYONERROR
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_PROGRESS
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_INITIALIZE
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_TERMINATE
               | NativeMethods.INSTALLLOGMODE.INSTALLLOGMODE_SHOWDIALOG;

        /// <summary>
        /// Returns 0, meaning no action taken, for every message it does not cancel.
        /// </summary>
        private int InstallUiHandlerRecord(IntPtr pvContext, uint iMessageType, IntPtr hRecord)
        {
            // The high bits hold the message type and the low bits button and icon flags; for
            // example 0x01000030 masks to 0x01000000, an error.
            var messageType = (NativeMethods.INSTALLMESSAGE)(NativeMethods.INSTALLMESSAGE_MASK & iMessageType);
            // Checked before any decoding, so after cancellation every callback, progress
            // included, answers IDCANCEL.
            if (isInstallCancelled)
            {
                return NativeMethods.IDCANCEL;
            }

            if (messageType == NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_PROGRESS)
            {
                var fieldCount = NativeMethods.MsiRecordGetFieldCount(hRecord);
                // Empty records and the all-ones value returned for a bad handle are skipped.
                if (fieldCount != 0 && fieldCount != uint.MaxValue)
                {
                    ProcessProgressMessage(hRecord);
                }
            }
            else if (messageType == NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_ACTIONDATA)
            {
                // Adds the ticks from the latest ActionInfo; when that was 0 the event still fires
                // with the value unchanged.
                currentProgressStatus.ProgressBarValue += actionDataTicks;
                OnProgress(currentProgressStatus);
            }
            else if (IsUserMessage(messageType))
            {
                ProcessUserMessage(messageType, pvContext, hRecord);
            }

            return 0;
        }

        private void ProcessUserMessage(NativeMethods.INSTALLMESSAGE messageType, IntPtr pvContext, IntPtr hRecord)
        {
            var buffer = new StringBuilder();
            var bufferSize = 0u;
            // First call passes a zero-length buffer to learn the needed size; on ERROR_MORE_DATA
            // bufferSize holds the length without the terminator.
            var result = NativeMethods.MsiFormatRecord(pvContext, hRecord, buffer, ref bufferSize);
            if (NativeMethods.ERRORCODE.ERROR_MORE_DATA == (NativeMethods.ERRORCODE)result)
            {
                // Room for the terminator: a 10-character message reports 10 and gets an
                // 11-character buffer; checked throws instead of wrapping to a negative length.
                bufferSize++;
                buffer.Length = checked((int)bufferSize);
                result = NativeMethods.MsiFormatRecord(pvContext, hRecord, buffer, ref bufferSize);
            }

            // If formatting fails, the message is dropped without an event.
            if (result == (int)NativeMethods.ERRORCODE.ERROR_SUCCESS)
            {
                OnMessage(
                    new MessageEventArgs
                    {
                        MessageType = (MessageType)messageType,
                        Message = buffer.ToString()
                    });
            }
        }

        /// <summary>
        /// True only for the three types that MessageType defines, so the cast in
        /// ProcessUserMessage always lands on a named member.
        /// </summary>
        private bool IsUserMessage(NativeMethods.INSTALLMESSAGE messageType)
        {
            switch (messageType)
            {
                case NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_ERROR:
                case NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_WARNING:
                    return true;
                default:
                    return messageType == NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_FATALEXIT;
            }
        }

        private void ProcessProgressMessage(IntPtr hRecord)
        {
            // Field 1 holds the subtype 0 to 3, matching ProgressType's declaration order.
            var subType = (ProgressType)NativeMethods.MsiRecordGetInteger(hRecord, 1u);
            var field2 = NativeMethods.MsiRecordGetInteger(hRecord, 2u);
            var field3 = NativeMethods.MsiRecordGetInteger(hRecord, 3u);
            switch (subType)
            {
                case ProgressType.Reset:
                    // Field 2 is the total tick count. Field 3 is 0 for forward progress and
                    // nonzero for backward progress. Each phase starts again at 0, or full when
                    // backward.
                    isProgressEnabled = true;
                    currentProgressStatus.ProgressBarMaximum = field2;
                    currentProgressStatus.IsForwardProgress = field3 == 0;
                    currentProgressStatus.ProgressBarValue = currentProgressStatus.IsForwardProgress ? 0 : field2;
                    OnProgress(currentProgressStatus);
                    break;
                // The when guards mean that before the first Reset no case matches and the record
                // is ignored.
                case ProgressType.ActionInfo when isProgressEnabled:
                    // Field 3 equal to 1 makes each following ACTIONDATA message advance by field
                    // 2 ticks; any other value turns stepping off.
                    actionDataTicks = field3 == 1 ? field2 : 0;
                    break;
                case ProgressType.ProgressReport when isProgressEnabled:
                    // Example: forward at 40 with field 2 of 10 gives 50; backward at 100 gives
                    // 90.
                    currentProgressStatus.ProgressBarValue += currentProgressStatus.IsForwardProgress ? field2 : -field2;
                    OnProgress(currentProgressStatus);
                    break;
                case ProgressType.ProgressAddition when isProgressEnabled:
                    // Grows the total without moving the value, so a maximum of 100 plus 20
                    // becomes 120.
                    currentProgressStatus.ProgressBarMaximum += field2;
                    OnProgress(currentProgressStatus);
                    break;
            }
        }

        public class ProgressEventArgs : EventArgs
        {
            public int ProgressBarMaximum { get; set; }

            public bool IsForwardProgress { get; set; }

            public int ProgressBarValue { get; set; }
        }

        public class MessageEventArgs : EventArgs
        {
            public MessageType MessageType { get; set; }

            public string? Message { get; set; }
        }

        /// <summary>
        /// Values 0 to 3 equal field 1 of a progress record, so the order must not change.
        /// </summary>
        public enum ProgressType
        {
            Reset,
            ActionInfo,
            ProgressReport,
            ProgressAddition,
        }

        /// <summary>
        /// Each value equals its INSTALLMESSAGE code, so a masked message type casts directly.
        /// </summary>
        public enum MessageType
        {
            FatalExit = (int)NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_FATALEXIT,
            Error = (int)NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_ERROR,
            Warning = (int)NativeMethods.INSTALLMESSAGE.INSTALLMESSAGE_WARNING,
        }

        /// <summary>
        /// Member names are sent verbatim in ADDLOCAL, so renaming one changes the feature
        /// requested.
        /// </summary>
        public enum Feature
        {
            ExplorerExtension,
            ChromeExtension,
            EdgeExtension,
            PrinelinUwpApp,
            PasswordImporter,
            GenericShortcuts,
            DesktopShortcut,
            Updater,
            BinaryComponent,
        }
    }
}
