/*
 * Runs a game patch on a background thread. Patch hands over the engine library bytes and the
 * patch data. The worker then validates the key file that was located, writes both blobs next to
 * it, runs the native engine through RTPatchAPI and deletes the blobs again. The IGamePatch given
 * to the constructor supplies the game-specific details: file names, accepted hashes, the key
 * file's relative path, disk usage, and hooks run before and after patching. Engine events are
 * relayed through this class's own events, and progress text is shortened first. KeyFilePath is
 * the shared state: the update directory and the extraction folder are both derived from it, so it
 * is locked while a run is alive.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;

namespace TORVEZA.Patch
{
    /// <summary>
    /// Start-up flags a game patch reports through IGamePatch.AppConfig.
    /// </summary>
    public struct AppConfig
    {
        public bool autoStart;
        public bool autoClose;
    }

    #region Interfaces
    
    /// <summary>
    /// Game-specific description of a patch. KeyFilePathFragment is the key file's path relative to
    /// the install directory. ApplyPatch strips it from the key file path to get the update
    /// directory, and uses its directory part as the extraction folder. FileHash is a
    /// comma-separated list of accepted MD5 values, or empty to skip the version check.
    /// </summary>
    public interface IGamePatch
    {
        AppConfig AppConfig();
        string KeyFileName { get; }
        string HashFileName { get; }
        string NewVersion { get; }
        string OldVersion { get; }
        string FileHash { get; }
        string KeyFilePathFragment { get; }

        /// <summary>
        /// Called by Validate with the current KeyFilePath; false stops the run with an error
        /// naming KeyFileName.
        /// </summary>
        bool ValidateKeyFilePath(String exePath);
        /// <summary>
        /// Called once, by the ApplyPatch constructor; an exception here leaves KeyFilePath empty
        /// instead of failing construction.
        /// </summary>
        string FindKeyFilePath();

        DiskSpaceUsage DiskSpaceUsage { get; }

        /// <summary>
        /// Receives the update directory; an exception here ends the run with Finished(false)
        /// before validation or extraction.
        /// </summary>
        void OnPrePatch(String updateDirectory);
        /// <summary>
        /// Called after the engine run even when that run failed or threw. It is not called when
        /// the pre-patch hook or validation stopped the run, and its exceptions are ignored.
        /// </summary>
        void OnPostPatch(String updateDirectory);
    }

    /// <summary>
    /// Optional extra a game patch can implement alongside IGamePatch to offer disclaimer text.
    /// </summary>
    public interface IGamePatch2 
    {
        string Disclaimer { get; }
    }

    /// <summary>
    /// Archiving contract. Given the update directory it names an archive folder, filters which
    /// directories and files are included, and post-processes the result.
    /// </summary>
    public interface IArchiveInstallation
    {
        Boolean ArchiveEnabled { get; }

        DirectoryInfo ArchiveDirectory(DirectoryInfo updateDirectory);

        Boolean ShouldIncludeDirectory(String directory);
        Boolean ShouldIncludeFile(String file);

        void PostProcess(DirectoryInfo archive);
    }
    #endregion Interfaces

    public class ApplyPatch
    {
        /// <summary>
        /// Created once per ApplyPatch; the constructor forwards its events for the object's whole
        /// lifetime.
        /// </summary>
        private RTPatchAPI _rtpatch;
        private IGamePatch _gamePatch;

        /// <summary>
        /// Replaced on every Patch call; PatchInProgress reads it to refuse a second run or a path
        /// change while one is alive.
        /// </summary>
        private Thread _thread;
        private bool _success;
        /// <summary>
        /// Full path of the key file; UpdateDirectory and UpdatePath are both recomputed from it on
        /// each read.
        /// </summary>
        private string _keyFilePath;

        /// <summary>
        /// Set by Patch just before the thread starts and read by the worker during the run.
        /// </summary>
        private bool _safeMode;
        private byte[] _dll;
        private byte[] _patch;

        public event Action<int> FileProgressChanged;
        public event Action<int> OverallProgressChanged;
        public event Action<string> FilePatching;
        public event Action<string> ProgressMessage;
        public event Action<bool> Finished;
        public event Action<string> WarningMessage;
        public event Action<string> ErrorMessage;

        #region Construction

        public ApplyPatch(IGamePatch gamePatch)
        {
            _rtpatch = new RTPatchAPI();
            // Each relay checks for subscribers at call time, so handlers added after construction
            // still receive engine events.
            _rtpatch.OverallProgressChanged += (percent) => { if (OverallProgressChanged != null) OverallProgressChanged(percent); };
            _rtpatch.FileProgressChanged += (percent) => { if (FileProgressChanged != null) FileProgressChanged(percent); };
            _rtpatch.FilePatching += (s) => { if (FilePatching != null) FilePatching(s); };
            _rtpatch.ProgressMessage += (s) => { if (ProgressMessage != null) ProgressMessage(TrimProgressMessage(s)); };
            _rtpatch.ErrorMessage += (s) => { if (ErrorMessage != null) ErrorMessage(s); };
            _rtpatch.WarningMessage += (s) => { if (WarningMessage != null) WarningMessage(s); };

            _gamePatch = gamePatch;

            // A failing lookup leaves the path empty, so the caller can supply KeyFilePath by
            // hand, for example after browsing with KeyFileBrowseFilter.
            try
            {
                _keyFilePath = _gamePatch.FindKeyFilePath();
            }
            catch (Exception)
            {
                _keyFilePath = "";
            }
        }

        /// <summary>
        /// Adds the patch file size to the game's free-space need for the given undo setting; both
        /// figures come from IGamePatch.DiskSpaceUsage.
        /// </summary>
        public double RequiredMB(bool undo)
        {
            DiskSpaceUsage diskUsage = _gamePatch.DiskSpaceUsage;
            return diskUsage.PatchFileSize + diskUsage.FreeSpaceNeed(undo);
        }

        #endregion Construction

        private void OnError(string msg)
        {
            if (ErrorMessage != null)
                ErrorMessage(msg);
        }     

        public string PatchTitle
        {
             get
            { 
                // Taken from the running assembly's file name without extension: an executable
                // named Foo_1_2.exe yields Foo_1_2.
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            }
        }

        #region Properties

        public bool PatchInProgress
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        /// <summary>
        /// Joins the update directory with the relative key file path, the reverse of
        /// UpdateDirectoryFromGameEXE.
        /// </summary>
        private String ExePath(String updateDirectory)
        {
            return Path.Combine(updateDirectory, _gamePatch.KeyFilePathFragment);
        }

        /// <summary>
        /// Deletes every occurrence of a backslash followed by KeyFilePathFragment. With fragment
        /// bin\game.exe, C:\Games\X\bin\game.exe becomes C:\Games\X. C:\bin\game.exe becomes C:,
        /// which the next step turns into C:\ so the result names the drive root rather than a
        /// drive-relative path.
        /// </summary>
        private String UpdateDirectoryFromGameEXE(String gameEXE)
        {
            if (gameEXE == null)
                throw new ArgumentNullException("gameEXE");

            // Remove version filename from path
            gameEXE = gameEXE.Replace("\\" + _gamePatch.KeyFilePathFragment, "");

            // Add '\' if this is a root path (ie. 'C:')
            if (gameEXE.EndsWith(":"))
                gameEXE += "\\";

            return gameEXE;
        }

        /// <summary>
        /// The setter throws while a run is alive because the worker re-derives the update
        /// directory from this value at each step.
        /// </summary>
        public string KeyFilePath
        {
            get { return _keyFilePath; }

            set 
            {
                if (PatchInProgress)
                    throw new InvalidOperationException(StringTable.cantSetUpdateDirectory);

                _keyFilePath = value; 
            }
        }

        public string KeyFileBrowseFilter
        {
            // Open-file dialog filter in description|pattern form; KeyFileName fills both halves,
            // so only that exact file name matches.
            get { return String.Format("{0}|{1}", _gamePatch.KeyFileName, _gamePatch.KeyFileName); }
        }

        #endregion Properties

        /// <summary>
        /// Shortens engine progress lines before they reach subscribers. It drops a fixed leading
        /// directory inside quoted file names and collapses " File Patch for " to a space. When the
        /// message starts with "Applying", it removes every "Applying " in it, not just the first.
        /// </summary>
        private static string TrimProgressMessage(string message)
        {
            message = message.Replace("for 'Supreme Commander\\", "for '");
            message = message.Replace("of File 'Supreme Commander\\", "of File '");
            message = message.Replace(" File Patch for ", " ");
            if (message.StartsWith("Applying"))
            {
                message = message.Replace("Applying ", "");
            }
            return message;
        }

        #region Patch

        /// <summary>
        /// Clears attributes first because File.Delete throws on a read-only file, so a read-only
        /// leftover from an earlier run would block the write. It then writes the whole array.
        /// </summary>
        private static void CreateFile(string name, byte[] data)
        {
            if (File.Exists(name))
            {
                File.SetAttributes(name, FileAttributes.Normal);
                File.Delete(name);
            }
            FileStream stream = File.Create(name);
            stream.Write(data, 0, data.Length);
            
            stream.Close();
        }

        /// <summary>
        /// Checks in turn that the key file path is accepted, that the hash file beside it matches
        /// an accepted hash, and that the drive has room. Each failure reports one error line and
        /// returns false.
        /// </summary>
        private bool Validate()
        {
            // If this not a valid key file then return false.
            if (!_gamePatch.ValidateKeyFilePath(_keyFilePath))
            {
                OnError(StringTable.Unable_to_locate + _gamePatch.KeyFileName + "\n");
                return false;
            }

            //Ensure that the key file is really the version that the user was told to update
            //But not all games can or want to use this
            if( !string.IsNullOrEmpty( _gamePatch.FileHash ) )
            {
                bool foundMatch = false;
                // The hash file is found by swapping KeyFileName for HashFileName in the key path.
                // With HashFileName game.dat, C:\G\bin\game.exe gives C:\G\bin\game.dat.
                string md5hashfilepath = _keyFilePath.Replace(_gamePatch.KeyFileName, _gamePatch.HashFileName);
                if( !File.Exists(md5hashfilepath) )
                {
                    OnError(StringTable.Unable_to_locate + " " + _gamePatch.HashFileName + "\n");
                    return false;
                }

                string calculatedFileHash = Security.Encryption.MD5( md5hashfilepath );
                // Accepts several old builds: a FileHash of "a1,b2" matches if the computed hash
                // equals a1 or b2, and empty entries from doubled commas are dropped. The ==
                // comparison is ordinal and case-sensitive, so listed hashes must use the letter
                // case Security.Encryption.MD5 returns.
                string[] validFileHashes = _gamePatch.FileHash.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string validHash in validFileHashes)
                {
                    if (calculatedFileHash == validHash)
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if( false == foundMatch )
                {
                    OnError(StringTable.WrongVersion + " " + _gamePatch.OldVersion + "\n");
                    return false;
                }
                
            }

            // See if we have enough disk space
            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(_keyFilePath));
            // Compares the combined size of the two blobs ExtractFiles will write against the free
            // bytes on the key file's drive.
            if (_dll.Length + _patch.Length >= driveInfo.TotalFreeSpace)
            {
                OnError(StringTable.NeedDiskSpace + "\n");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The order is: pre-patch hook, validation, extraction, engine run, post-patch hook,
        /// cleanup, then Finished. A failed pre-patch hook or validation returns before anything
        /// is extracted, so there is nothing to clean up.
        /// </summary>
        private void ThreadMethod()
        {
            #region run custom code before patch
            try
            {
                // UpdateDirectory is evaluated inside this try, so a null KeyFilePath also ends
                // the run here, through ArgumentNullException.
                _gamePatch.OnPrePatch(UpdateDirectory);
            }
            catch (Exception err)
            {
                OnProgress(err.ToString() + "\n");

                if (Finished != null)
                    Finished(false);

                return;
            }
            #endregion run custom code before patch

            #region extract patch API and execute
            try
            {
                if (!Validate())
                {
                    if (Finished != null)
                        Finished(false);

                    return;
                }

                // Extraction happens only after validation passes; its exceptions land in the
                // catch below, and cleanup still runs.
                string patchFile = ExtractFiles();

                // Execute ExecutablePatch
                string param = "-nos";
                // -nos is always passed and safe mode appends -u, giving "-nos -u"; Start places
                // the options before the quoted directory and patch file.
                if (_safeMode)
                    param += " -u";

                // Returns only when the engine call in Start does; progress reaches subscribers
                // meanwhile through the relayed events.
                _success = _rtpatch.Start(param, UpdateDirectory, patchFile);

            }
            catch (Exception err)
            {
                // ToString includes the stack trace, so the progress log shows where the failure
                // happened.
                OnProgress(err.ToString() + "\n");

                // Finished is raised once, after the cleanup below.
                _success = false;
            }
            #endregion extract patch API and execute

            #region run custom code after patch
            try
            {
                // Runs whether or not the engine succeeded; exceptions are swallowed so that
                // cleanup below still happens.
                _gamePatch.OnPostPatch(UpdateDirectory);
            }
            catch
            {
            }
            #endregion run custom code after patch

            try
            {
                // Deletes the engine DLL and patch file after failures as well; File.Delete does
                // not throw for a file that was never written.
                CleanupExtractedFiles();

                // Finished carries the engine result, but a cleanup exception reports false
                // instead, even after a successful patch.
                if (Finished != null)
                    Finished( _success );
            }
            catch (Exception err)
            {
                OnProgress(err.Message + "\n");

                if (Finished != null)
                    Finished(false);
            }
        }

        private string UpdatePath
        {
            // Folder holding the key file: C:\Games\X with fragment bin\game.exe gives
            // C:\Games\X\bin, where both blobs are written.
            get { return Path.Combine(UpdateDirectory, Path.GetDirectoryName(_gamePatch.KeyFilePathFragment)); }
        }

        private string ExtractedRTPatchFileName
        {
            get 
            {
                // Patch data file name derived from the key file: game.exe becomes game.patch.
                return Path.GetFileNameWithoutExtension(_gamePatch.KeyFileName) + ".patch";
            }
        }

        /// <summary>
        /// Extract the patch API DLL and the patch file to the updating directory
        /// </summary>
        /// <returns>path to the extracted patch file</returns>
        private string ExtractFiles()
        {     
            //Ensure that the update directory is also searched for dlls
            string path = System.Environment.GetEnvironmentVariable("PATH");
            // Puts the extraction folder first on this process's PATH, so that LoadLibrary in
            // RTPatchAPI.Start, which uses the bare DLL name, can find the copy written below.
            // Each call prepends it again.
            path = UpdatePath + ";" + path;
            System.Environment.SetEnvironmentVariable("PATH", path);

            // Write out the _dll
            string dllFile = Path.Combine(UpdatePath, RTPatchAPI.PatchDllName);
            CreateFile(dllFile, _dll);

            // Thrown rather than returned so that ThreadMethod's catch logs it and then cleans up.
            if (!File.Exists(dllFile))
                throw new FileNotFoundException(dllFile);

            // Write out the patch file
            string patchFile = Path.Combine(UpdatePath, ExtractedRTPatchFileName);
            CreateFile(patchFile, _patch);

            if (!File.Exists(patchFile))
                throw new FileNotFoundException(patchFile);

            return patchFile;
        }

        private void CleanupExtractedFiles()
        {
            File.Delete(Path.Combine(UpdatePath, RTPatchAPI.PatchDllName));
            File.Delete(Path.Combine(UpdatePath, ExtractedRTPatchFileName));
        }

        private void OnProgress(string msg)
        {
            if (ProgressMessage != null)
                ProgressMessage(msg);
        }

        #endregion Patch

        #region Public interface functions
        public void Abort() 
        {
            // Only sets a flag in RTPatchAPI, which is acted on at the engine's next callback, so
            // the worker may keep running for a moment.
            _rtpatch.Abort();
        }

        public void Patch(bool safeMode, byte[] dllFile, byte[] patchFile)
        {
            // A call made while a run is alive is ignored, so the earlier arguments stay in
            // effect.
            if (PatchInProgress)
                return;

            _safeMode = safeMode;
            // The arrays are kept by reference, so the caller must not change them before
            // Finished.
            _dll = dllFile;
            _patch = patchFile;

            // Execute patch operations
            _thread = new Thread(ThreadMethod);
            // The worker raises Finished and its own messages on this thread, so UI subscribers
            // must marshal to their own thread; as a background thread it does not keep the
            // process alive.
            _thread.IsBackground = true;
            _thread.Start();

        }

        private string UpdateDirectory
        {
            // Recomputed from KeyFilePath on every read, which is why the setter refuses changes
            // during a run.
            get { return UpdateDirectoryFromGameEXE(_keyFilePath); }
        }
        #endregion Public interface functions
    }
}
