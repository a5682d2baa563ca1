/*
 * Registers the bonus skins, then checks that the shared default SkinManager holds exactly these
 * five names, in any order, and that each one's embedded XML loads with a Skin root element.
 */
using System.Linq;
using DevExpress.Skins;
using DevExpress.UserSkins;
using Xunit;

namespace Tests {
	public class BonusSkinsTests {
		[Fact]
		public void RegisterAddsFiveSkinsWhoseXmlLoads() {
			BonusSkins.Register();
			string[] names = { "Coffee", "Liquid Sky", "London Liquid Sky", "Glass Oceans", "Stardust" };
			Assert.Equal(names.OrderBy(n => n), SkinManager.Default.Skins.Keys.OrderBy(n => n));
			foreach(string name in names)
				Assert.Equal("Skin", SkinManager.Default.Skins[name].LoadXml().DocumentElement.Name);
		}
	}
}
