/*
 * Runs the installer custom actions on a temporary target folder. Checks the registry value and
 * the usr.torveza file they manage under both HKLM and HKCU.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using TORVEZA.Setup.CustomActions;
using Xunit;

namespace Tests {
	public class SetupCustomActionsTests {
		const string Key = @"Software\TORVEZA\TORVEZANet";

		/// <summary>
		/// Each call gets a fresh install context that holds only targetdir.
		/// </summary>
		static CustomActions Actions(string targetDir) {
			InstallContext context = new InstallContext();
			context.Parameters["targetdir"] = targetDir;
			return new CustomActions { Context = context };
		}

		[Fact]
		public void InstallRegistersTheClientAndUninstallRemovesIt() {
			// The installer hands the folder with a trailing backslash, as on Windows.
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "\\";
			File.WriteAllText(dir + "usr.torveza", "stale");
			Actions(dir).Install(new Hashtable());
			Assert.False(File.Exists(dir + "usr.torveza"));
			// Install must write the client path into both hives. Writing HKLM normally needs an
			// elevated process.
			foreach(RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
				Assert.Equal(dir + "TORVEZA.Multiplayer.Client.exe", root.OpenSubKey(Key).GetValue("TORVEZANetPath"));

			File.WriteAllText(dir + "usr.torveza", "user data");
			Actions(dir).Uninstall(new Hashtable());
			Assert.False(File.Exists(dir + "usr.torveza"));
			Assert.Null(Registry.LocalMachine.OpenSubKey(Key));
			Assert.Null(Registry.CurrentUser.OpenSubKey(Key));
		}
	}
}
