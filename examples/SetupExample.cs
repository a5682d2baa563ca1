using System;
using System.Collections;
using System.Configuration.Install;
using TORVEZA.Setup.CustomActions;

namespace Examples {
	/// <summary>
	/// Does the installer's part: Examples.exe setup [/u] /targetdir=DIR/ [/shortcut] [/readme] [/launch]
	/// hands the values to CustomActions and calls Install, or Uninstall with /u.
	/// </summary>
	static class SetupExample {
		public static int Run(string[] args) {
			bool uninstall = false;
			InstallContext context = new InstallContext();
			foreach(string arg in args) {
				string[] pair = arg.TrimStart('/').Split(new char[] { '=' }, 2);
				if(pair[0] == "u")
					uninstall = true;
				else
					context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "true";
			}
			CustomActions actions = new CustomActions();
			actions.Context = context;
			if(uninstall)
				actions.Uninstall(new Hashtable());
			else
				actions.Install(new Hashtable());
			Console.WriteLine((uninstall ? "Uninstalled" : "Installed") + ", TORVEZANetPath: " +
				Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\TORVEZA\TORVEZANet", "TORVEZANetPath", "(none)"));
			return 0;
		}
	}
}
