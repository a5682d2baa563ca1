using System;
using System.Linq;

namespace Examples {
	/// <summary>
	/// Runs the short example of one library part: Examples.exe NAME args...
	/// </summary>
	static class Program {
		[STAThread]
		static int Main(string[] args) {
			string[] rest = args.Skip(1).ToArray();
			switch(args.FirstOrDefault()) {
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
