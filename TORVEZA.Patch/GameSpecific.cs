/*
 * Supplies the game-specific settings used by the shared patch logic. The constructor fills the
 * base class's protected fields with the registry location, the default install folder, the
 * accepted old versions, the target version, the expected hashes and the key file path. The
 * overrides switch on automatic start and close. After patching it deletes the game's shader cache
 * folder and then writes a registry value. Each of these steps swallows its own failures, so one
 * failing does not stop the other.
 */
using System;
using Microsoft.Win32;

namespace TORVEZA.Patch {
    /// <summary>
    /// game specific stuff for the patch
    /// </summary>
    class GameSpecific : GameSpecificBase, IGamePatch2 {
        public GameSpecific() {
            registryKeyInstallationDirectory = "InstallationDirectory";
            // This is a relative key path; the base class looks it up under the current user first
            // and then under the local machine.
            registryRoot = @"SOFTWARE\THQ\Gas Powered Games\Supreme Commander - Forged Alliance";
            defaultInstallationDirectory = @"Program Files\THQ\Gas Powered Games";
            // Both the old versions and the hashes are held as comma-separated lists with two
            // entries each.
            oldVersion = "3596,3599";
            newVersion = "3603";
            hashfileHash = "edc41b54aa7410b2b40b8a464abaad14,f0e2fc6b2e24200362d6aa0a8cad1eb7";
            // The key file and the hash file are the same executable, so locating one also locates
            // the other.
            keyFilePath = @"Supreme Commander - Forged Alliance\bin\ForgedAlliance.exe";
            hashFilePath = @"Supreme Commander - Forged Alliance\bin\ForgedAlliance.exe";
        }

        public string Disclaimer {
            get {
                return "FA_Patch_3603_Disclaimer";
            }
        }
        public override AppConfig AppConfig() {
            return new AppConfig() { autoClose = true, autoStart = true};
        }

        public override void OnPostPatch(string updateDirectory) {
            ClearShaderCache();
            LogitechWorkaround();
        }

        public static void LogitechWorkaround() {
            // Any failure is ignored, for example missing rights to write the local-machine hive.
            try {
                // add ForgedAlliance.exe to the Logitech process list
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Logitech\UMVPL\Service\Uprocesses", "ForgedAlliance.exe", 0);
            } catch {
            }
        }

        public static void ClearShaderCache() {
            try {
                // The cache sits under the user's local application data folder, not the install
                // folder. Delete(true) removes it together with everything inside it.
                string SpecialPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string GamePreferencesPath = System.IO.Path.Combine(SpecialPath, @"GasPowered\Supreme Commander Forged Alliance");
                var di = new System.IO.DirectoryInfo(System.IO.Path.Combine(GamePreferencesPath, "cache"));
                if(di.Exists) {
                    di.Delete(true);
                }
            } catch {
            }

        }
    }

}
