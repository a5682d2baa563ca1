using System;
using DevExpress.Skins;
using DevExpress.UserSkins;

namespace Examples {
	/// <summary>Examples.exe skins: registers the bonus skins and loads each one's XML.</summary>
	static class SkinsExample {
		public static int Run(string[] args) {
			BonusSkins.Register();
			foreach(string name in SkinManager.Default.Skins.Keys)
				Console.WriteLine(name + ": " + SkinManager.Default.Skins[name].LoadXml().DocumentElement.Name);
			return 0;
		}
	}
}
