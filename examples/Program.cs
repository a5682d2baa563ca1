using System;

namespace Examples {
	/// <summary>
	/// Runs the short example of one library part: Examples.exe NAME args...
	/// </summary>
	static class Program {
		[STAThread]
		static int Main(string[] args) {
			string name = args.Length > 0 ? args[0] : "";
			string[] rest = new string[Math.Max(0, args.Length - 1)];
			Array.Copy(args, 1, rest, 0, rest.Length);
			switch(name) {
				case "setup": return SetupExample.Run(rest);
				case "handlers": return HandlersExample.Run(rest);
				case "skins": return SkinsExample.Run(rest);
				case "xpo": return XpoExample.Run(rest);
				case "chart": return ChartExample.Run(rest);
			}
			Console.Error.WriteLine("usage: Examples.exe setup|handlers|skins|xpo|chart ...");
			return 2;
		}
	}
}
