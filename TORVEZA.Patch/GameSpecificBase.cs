/*
 * Implements the patch interface from protected string fields that subclasses fill in: version
 * strings, the expected hash, the registry location and the relative path of the key executable.
 * FindKeyFilePath looks for the game's executable in three places in turn: the registry entry,
 * files under the running assembly's folder, and a default folder on four fixed drive letters. It
 * accepts the first candidate that ValidateKeyFilePath approves. The disk-space figures are fixed
 * values. The hooks and the app configuration are empty defaults that a subclass can override.
 */
using System;
using System.Reflection;
using System.IO;
using TORVEZA.Security;
using Microsoft.Win32;

namespace TORVEZA.Patch {
    /// <summary>
    /// base for game specific stuff
    /// </summary>
    class GameSpecificBase : IGamePatch {
        /// <summary>
        /// These start as empty strings rather than null, so the string calls below don't throw
        /// when a subclass leaves a field unset.
        /// </summary>
        protected string newVersion = "";
        protected string oldVersion = "";
        protected string hashfileHash = "";
        protected string hashFilePath = "";
        protected string keyFilePath = "";
        protected string registryKeyInstallationDirectory = "";
        protected string registryRoot = "";
        protected string defaultInstallationDirectory = "";
        public virtual AppConfig AppConfig() {
            return new AppConfig();
        }
        public virtual string NewVersion {
            get {
                return newVersion;
            }
        }
        public virtual string OldVersion {
            get {
                return oldVersion;
            }
        }
        public virtual string FileHash {
            get {
                return hashfileHash;
            }
        }
        public virtual string HashFileName {
            get {
                return Path.GetFileName(hashFilePath);
            }
        }
        public virtual string KeyFileName {
            get {
                return Path.GetFileName(keyFilePath);
            }
        }
        public virtual bool ValidateKeyFilePath(string exePath) {
            bool result = !string.IsNullOrEmpty(exePath);
            // A path passes only when it is non-empty, contains the key file's relative path
            // ignoring case, and names an existing file. The empty check runs first, so ToLower
            // never runs on the null that the search helpers return when they fail.
            result = result && exePath.ToLower().Contains(keyFilePath.ToLower()) && File.Exists(exePath);
            return result;
        }
        /// <summary>
        /// By gods i hate this code but i hope it shall suffice
        /// </summary>
        /// <returns>a struct containing the disk space needs</returns>
        public virtual DiskSpaceUsage DiskSpaceUsage {
            // These figures are fixed, not measured from disk.
            get {
                // biggest new file 700 MB, new size 7100 MB, old size 7000 MB, Files 50, PatchSize 23
                return new DiskSpaceUsage(700, 7100, 7000, 50, 23);
            }
        }
        public virtual string KeyFilePathFragment {
            get {
                return keyFilePath;
            }
        }
        /// <summary>
        /// Sources are tried from most to least specific. The helpers return null on failure, but
        /// this method returns an empty string when every source fails.
        /// </summary>
        public virtual string FindKeyFilePath() {
            string path = KeyFilePathFromRegistry();
            if(ValidateKeyFilePath(path)) {
                return path;
            }
            path = KeyFilePathFromWorkingDirectory();
            if(ValidateKeyFilePath(path)) {
                return path;
            }
            path = KeyFilePathFromDefaultInstallPath();
            if(ValidateKeyFilePath(path)) {
                return path;
            }
            return "";
        }
        protected string KeyFilePathFromWorkingDirectory() {
            string ExecutableFilePath = Assembly.GetExecutingAssembly().Location;
            string ExecutableDirectory = Path.GetDirectoryName(ExecutableFilePath);
            // The search is recursive by file name only. Each hit is validated, so a same-named
            // file outside the expected relative folder is skipped.
            foreach(var path in Directory.GetFiles(ExecutableDirectory, KeyFileName, SearchOption.AllDirectories)) {
                if(ValidateKeyFilePath(path)) {
                    return path;
                }
            }
            return null;
        }
        protected string KeyFilePathFromDefaultInstallPath() {
            string[] drives = new string[] {@"C:\", @"D:\", @"E:\", @"F:\"};
            foreach(string drive in drives) {
                // Each candidate is built as the drive, then the default install folder, then the
                // relative key path, and is checked drive by drive from C to F.
                var path = Path.Combine(Path.Combine(drive, defaultInstallationDirectory), KeyFilePathFragment);
                if(ValidateKeyFilePath(path)) {
                    return path;
                }
            }
            return null;
        }
        protected RegistryKey SupComRegistryKey {
            get {
                var path = registryRoot;
                // If neither hive has the key, the result is null. The caller must close the
                // returned key, as KeyFilePathFromRegistry does.
                var key = Registry.CurrentUser.OpenSubKey(path);
                if(key == null) {
                    key = Registry.LocalMachine.OpenSubKey(path);
                }
                return key;
            }
        }
        protected string KeyFilePathFromRegistry() {
            var key = SupComRegistryKey;
            if(key == null) {
                return null;
            }
            // Using as string gives null both for a missing value and for a non-string value.
            var installationDirectory = (key.GetValue(registryKeyInstallationDirectory)) as string;
            key.Close();
            if(installationDirectory == null) {
                return null;
            }
            // A bare drive such as "D:" gets a backslash because Path.Combine("D:", x) would give
            // the drive-relative "D:x".
            if(installationDirectory.EndsWith(":")) {
                installationDirectory = installationDirectory + @"\";
            }
            // The path is not validated here; FindKeyFilePath does that.
            var path = Path.Combine(installationDirectory, KeyFilePathFragment);
            return path;
        }

        public virtual void OnPrePatch(string updateDirectory) {
        }
        public virtual void OnPostPatch(string updateDirectory) {
        }
    }
}
