/*
 * Runs the native patch engine in-process. RTPatchAPI loads the engine DLL by name, looks up its
 * apply entry point, and calls it with a command line built from the options, update directory and
 * patch file. It turns the engine's numbered callbacks into .NET events. RTPatchNativeMethods
 * holds the kernel32 imports and the delegate shapes for calling the entry point and receiving
 * callbacks. Counters, the abort flag and the current file path are reset at each Start and
 * updated by OnPatchUpdate while the engine runs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TORVEZA.Security;

namespace TORVEZA.Patch
{
    #region Declares
    static class RTPatchNativeMethods
    {
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        internal extern static IntPtr LoadLibrary(string dllname);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        internal extern static int GetLastError();

        [DllImport("kernel32.dll", EntryPoint="FreeLibrary")]
        internal extern static bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]   
        internal extern static IntPtr GetProcAddress(IntPtr hModule, string procname);

        /// <summary>
        /// MyRTPatchApply is bound to a looked-up export address in Start; PatchCallback is the
        /// shape the engine calls back with a message id and a pointer argument.
        /// </summary>
        internal delegate UInt32 MyRTPatchApply(string cmdline, RTPatchNativeMethods.PatchCallback callback, bool waitFlag);
        internal delegate IntPtr PatchCallback(int id, IntPtr msg);
        internal delegate UInt32 MyRTPatchSpace(string patchFile, IntPtr biggest, IntPtr newSystem, IntPtr old, IntPtr files, bool ezpatch);
    }
    #endregion Declares

    #region RTPatchAPI Class
    class RTPatchAPI
    {
        public const string PatchDllName = "patchw32.torveza.dll";

        public event Action<int> FileProgressChanged;
        public event Action<int> OverallProgressChanged;
        public event Action<string> FilePatching;
        public event Action<string> ProgressMessage;
        public event Action<string> WarningMessage;
        public event Action<string> ErrorMessage;

        private int _numFiles;
        private int _numFilesComplete;
        /// <summary>
        /// Volatile because Abort can set it from another thread while callbacks read and clear it.
        /// </summary>
        private volatile bool _abort;
        private string _updateDirectory;
        /// <summary>
        /// Path of the file the engine most recently started, kept so a failed run can log that
        /// file's size and hash.
        /// </summary>
        private string _patchingFilePath = string.Empty;
        // A non-zero answer to the engine's callback; one buffer serves every call.
        private static readonly IntPtr Continue = Marshal.StringToHGlobalAnsi("");

        public bool Start(string options, string updateDirectory, string patchFile)
        {
            _updateDirectory = updateDirectory;
            // Options "-nos", directory C:\G and file C:\G\bin\game.patch give: -nos "C:\G"
            // "C:\G\bin\game.patch".
            string cmdline = string.Format("{0} \"{1}\" \"{2}\"", options, updateDirectory, patchFile);

            // Start
            if (FileProgressChanged != null)
                FileProgressChanged(0);
            if (OverallProgressChanged != null)
                OverallProgressChanged(0);

            // Reset per run, so an earlier abort request or file count does not carry into this
            // one.
            _abort = false;
            _numFiles = 0;
            _numFilesComplete = 0;
            _patchingFilePath = string.Empty;

            // Loaded by bare name through the normal DLL search order; ApplyPatch.ExtractFiles
            // puts the extraction folder on PATH beforehand.
            IntPtr hDll = RTPatchNativeMethods.LoadLibrary(PatchDllName);

            if (hDll.ToInt32() == 0)
            {
                OnError(StringTable.CantLoadDll + " Error Code = " + RTPatchNativeMethods.GetLastError().ToString());
                return false;
            }

            IntPtr hFunction = RTPatchNativeMethods.GetProcAddress(hDll, "RTPatchApply32@12");
            if (hFunction == IntPtr.Zero)
            {
                OnError(StringTable.CantLoadDll + " Error Code = " + RTPatchNativeMethods.GetLastError().ToString());
                // The library is freed before returning, so a failed lookup leaves no handle
                // loaded.
                RTPatchNativeMethods.FreeLibrary(hDll);
                return false;
            }
            RTPatchNativeMethods.MyRTPatchApply patchApply
                    = (RTPatchNativeMethods.MyRTPatchApply)Marshal.GetDelegateForFunctionPointer(
                                        hFunction, typeof(RTPatchNativeMethods.MyRTPatchApply));

            uint result;
            try
            {
                // Synchronous call; the finally unloads the DLL even if the call throws.
                result = patchApply(cmdline, new RTPatchNativeMethods.PatchCallback( OnPatchUpdate), true);
            }
            finally
            {
                RTPatchNativeMethods.FreeLibrary(hDll);
            }

            // A non-zero result logs the size and MD5 of the file being patched when the run
            // stopped, then an abort line. Only zero counts as success and sets file progress to
            // 100.
            if (result != 0)
            {
                LogFileInfo();
                OnProgress(StringTable.Abort + "\n");
            }

            if (result == 0)
            {
                if (FileProgressChanged != null)
                    FileProgressChanged(100);
            }

            return result == 0;
        }

        private void LogFileInfo()
        {
            if (string.IsNullOrEmpty(_patchingFilePath))
            {
                return;
            }

            if (!File.Exists(_patchingFilePath))
            {
                OnProgress(_patchingFilePath + " " + StringTable.DoesNotExist + "\n");
            }
            else
            {
                FileInfo info = new FileInfo(_patchingFilePath);
                string md5hash = Encryption.MD5(_patchingFilePath);
                OnProgress(Path.GetFileName(_patchingFilePath) + " " + StringTable.FileSize + " " + info.Length + "\n");
                if (!string.IsNullOrEmpty(md5hash))
                {
                    OnProgress(Path.GetFileName(_patchingFilePath) + " " + StringTable.FileHash + " " + md5hash + "\n");
                }
            }

        }

        private void StartFile(string name)
        {
            _patchingFilePath = Path.Combine(_updateDirectory, name);
        }

        public void Abort()
        {
            _abort = true;
        }

        private void OnError(string msg)
        {
            if (ErrorMessage != null)
                ErrorMessage(msg);
        }

        private void OnProgress(string msg)
        {
            if (ProgressMessage != null)
                ProgressMessage(msg);
        }

        /// <summary>
        /// Answers every engine notification. Ids not listed in the switch are ignored but still
        /// answered with the value computed below.
        /// </summary>
        private IntPtr OnPatchUpdate(int id, IntPtr parm)
        {
            switch (id)
            {
                case 0x00000002: // warning
                    if (WarningMessage != null)
                        WarningMessage(Marshal.PtrToStringAnsi(parm));
                    break;

                case 0x00000004: // error
                    OnError(Marshal.PtrToStringAnsi(parm));
                    break;

                case 0x00000005: // per file progress
                    // Only the low 16 bits are used, scaled so that 0x8000 maps to 100: a raw
                    // 0x4000 gives 0x4000 * 100 / 0x8000 = 50.
                    int p = (int)(((ulong)(UInt16)Marshal.ReadInt32(parm)) * 100 / 0x8000UL);
                    if (FileProgressChanged != null)
                        FileProgressChanged(p);
                    break;

                case 0x00000006: // number of files
                    _numFiles = Marshal.ReadInt32(parm);
                    break;

                case 0x00000007: // start of file    
                    if (FileProgressChanged != null)
                        FileProgressChanged(0);

                    StartFile(Marshal.PtrToStringAnsi(parm));

                    if (FilePatching != null)
                        FilePatching(Marshal.PtrToStringAnsi(parm));
                    break;

                case 0x00000008: // file complete
                    _numFilesComplete++;
                    if (OverallProgressChanged != null)
                        OverallProgressChanged(Convert.ToInt32( (_numFilesComplete / (float)_numFiles) * 100 ) );
                    break;

                case 0x00000009: // info
                    OnProgress(Marshal.PtrToStringAnsi(parm));
                    break;

                case 0x0000000E: // corrupt patch file
                    if (ErrorMessage != null)
                        ErrorMessage(StringTable.Corrupt_patch_file);
                    // Uses the same flag as Abort, so this callback itself already answers with
                    // the stop value.
                    _abort = true;
                    break;
            }

            // After an abort request, IntPtr.Zero is returned once and the flag is cleared, so
            // later callbacks get Continue again.
            IntPtr result = Continue;
            if (_abort)
            {
                result = IntPtr.Zero;
                _abort = false;
            }

            return result;
        }

    }
    #endregion RTPatchAPI class
}
