/*
 * Before any test runs, the module initializer points the game's document and persistent-data
 * folders into a temp folder named after the process, so separate runs keep separate files.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

static class TestSetup
{
	public static readonly string Folder = Path.Combine(Path.GetTempPath(), "dsp-tests-" + Environment.ProcessId);

	[ModuleInitializer]
	internal static void Init()
	{
		Directory.CreateDirectory(Folder);
		Environment.SetEnvironmentVariable("DSP_DOCUMENT_FOLDER", Path.Combine(Folder, "Documents") + "/");
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Folder, "Persistent"));
	}
}
