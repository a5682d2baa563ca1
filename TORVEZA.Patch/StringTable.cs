/*
 * Localized message texts for the patch code. Each getter passes a tagged key, <LOC id> followed
 * by English text, to LocalizeString.Get on every read, so nothing is cached here. ApplyPatch and
 * RTPatchAPI build their error and progress lines from these values.
 */
using TORVEZA.Globalization;

namespace TORVEZA.Patch
{
    static class StringTable
    {
        public static string Could_not_open_patch_file
        {
            get { return LocalizeString.Get("<LOC patch_api_01>Could not open patch file"); }
        }

        public static string Need_to_upgrade_patchw32_dll
        {
            get { return LocalizeString.Get("<LOC patch_api_02>Need to upgrade patchw32.torveza.dll"); }
        }

        public static string MissingPatchDll
        {
            get { return LocalizeString.Get("<LOC patch_api_03>Can not find patchw32.torveza.dll"); }
        }

        /// <summary>
        /// Sent by OnPatchUpdate when the engine reports a corrupt patch file, just before it
        /// requests a stop.
        /// </summary>
        public static string Corrupt_patch_file
        {
            get { return LocalizeString.Get("<LOC patch_api_04>Patch file is corrupt"); }
        }

        /// <summary>
        /// Written to the progress output by RTPatchAPI.Start after a non-zero engine result.
        /// </summary>
        public static string Abort
        {
            get { return LocalizeString.Get("<LOC patch_api_05>----- Patch File Processing Aborted -----"); }
        }
        
        /// <summary>
        /// Message of the exception KeyFilePath's setter throws while a run is alive.
        /// </summary>
        public static string cantSetUpdateDirectory
        {
            get { return LocalizeString.Get("<LOC patch_api_07>Can not set the update directory while a patch is in progress"); }
        }

        public static string Unable_to_locate
        {
            // Ends with a space because Validate appends the file name directly after it.
            get { return LocalizeString.Get("<LOC patch_api_08>Unable to locate "); }
        }

        public static string Patch
        {
            get { return LocalizeString.Get("<LOC patch_api_09>Patch"); }
        }

        /// <summary>
        /// Reported by Validate when the two blobs would not fit in the drive's free space.
        /// </summary>
        public static string NeedDiskSpace
        {
            get { return LocalizeString.Get("<LOC patch_api_10>Insufficient free disk space"); }
        }

        /// <summary>
        /// Validate appends the expected old version after this text when no accepted hash matches.
        /// </summary>
        public static string WrongVersion
        {
            get { return LocalizeString.Get("<LOC patch_api_11>Unable to find version"); }
        }

        public static string CantLoadDll
        {
            get { return LocalizeString.Get("<LOC patch_api_12>Can not load patchw32.torveza.dll"); }
        }

        public static string DoesNotExist
        {
            get { return LocalizeString.Get("<LOC patch_api_13>does not exist"); }
        }

        /// <summary>
        /// Label for the size line RTPatchAPI.LogFileInfo prints for the file being patched when a
        /// run fails; FileHash below labels the MD5 line.
        /// </summary>
        public static string FileSize
        {
            get { return LocalizeString.Get("<LOC patch_api_14>file byte count"); }
        }
        
        public static string FileHash
        {
            get { return LocalizeString.Get("<LOC patch_api_15>file md5 hash"); }
        }
    }
}
