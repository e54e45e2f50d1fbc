/*
 * Unpacks the embedded VelraTec.exe into a fresh temporary folder, runs it, waits for it to exit,
 * then deletes that folder and any VelraTec.msi in the temp directory.
 */
namespace GuiInstallerBootstrapper
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;

	public sealed class Bootstrapper
	{
		static void Main()
		{
			// A new GUID folder per run keeps simultaneous runs from sharing one copy.
			string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("D"));
			string tempFile = Path.Combine(tempDir, "VelraTec.exe");

			Directory.CreateDirectory(tempDir);
			using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("GuiInstallerBootstrapper.VelraTec.exe"))
			using (FileStream file = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
				resource.CopyTo(file);

			try
			{
				// Waiting keeps the finally block from deleting the executable while it still
				// runs.
				using (Process p = Process.Start(tempFile))
					p.WaitForExit();
			}
			finally
			{
				Directory.Delete(tempDir, true);

				// Remove MSI installer farther below
				File.Delete(Path.Combine(Path.GetTempPath(), "VelraTec.msi"));
			}
		}
	}
}
