/*
 * Registers five skins with the shared default skin manager, each created from XML data in this
 * class's own assembly.
 */
using DevExpress.Skins;
using DevExpress.Skins.Info;

namespace DevExpress.UserSkins {
    public class BonusSkins {
        public static void Register() {
            // Each creator gets a display name, a distinct prefix ending in a dot, and the same
            // "skin.xml" file name, so the prefix is what tells the five skins apart.
            SkinManager.Default.RegisterSkin(new SkinXmlCreator("Coffee", "coffee.", typeof(BonusSkins).Assembly, "skin.xml"));
            SkinManager.Default.RegisterSkin(new SkinXmlCreator("Liquid Sky", "liquid_sky.", typeof(BonusSkins).Assembly, "skin.xml"));
            SkinManager.Default.RegisterSkin(new SkinXmlCreator("London Liquid Sky", "london_liquid_sky.", typeof(BonusSkins).Assembly, "skin.xml"));
            SkinManager.Default.RegisterSkin(new SkinXmlCreator("Glass Oceans", "glass_oceans.", typeof(BonusSkins).Assembly, "skin.xml"));
            SkinManager.Default.RegisterSkin(new SkinXmlCreator("Stardust", "stardust.", typeof(BonusSkins).Assembly, "skin.xml"));
        }
    }
}
