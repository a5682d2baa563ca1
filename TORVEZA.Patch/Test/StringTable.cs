/*
 * Captions and labels for a test front end, including buttons, error and warning prefixes and a
 * safe-mode tooltip. Each is looked up through LocalizeString.Get whenever it is read.
 */
using TORVEZA.Globalization;

namespace TORVEZA.Patch.Test
{
    /// <summary>
    /// Interface texts in the Test namespace. The class shares its name with
    /// TORVEZA.Patch.StringTable but uses separate ids with the patch_ prefix, so the two can
    /// coexist.
    /// </summary>
    class StringTable
    {
        public static string Close
        {
            get { return LocalizeString.Get("<LOC patch_01>Close"); }
        }

        public static string Error
        {
            // Ends with a colon, as does Warning, so message text is meant to follow it.
            get { return LocalizeString.Get("<LOC patch_02>Error:"); }
        }
        
        public static string Warning
        {
            get { return LocalizeString.Get("<LOC patch_03>Warning:"); }
        }
        
        public static string Abort
        {
            // A button caption, unlike TORVEZA.Patch.StringTable.Abort, which is the line written
            // to the progress log.
            get { return LocalizeString.Get("<LOC patch_04>Abort"); }
        }

        public static string Browse
        {
            get { return LocalizeString.Get("<LOC patch_05>Browse..."); }
        }

        public static string SafeMode
        {
            get { return LocalizeString.Get("<LOC patch_06>Safe Mode"); }
        }

        public static string Start
        {
            get { return LocalizeString.Get("<LOC patch_07>Start"); }
        }

        public static string Finished
        {
            get { return LocalizeString.Get("<LOC patch_08>Finished"); }
        }

        public static string Details
        {
            get { return LocalizeString.Get("<LOC patch_09>Details..."); }
        }

        public static string SafeModeTip
        {
            // Tooltip text for the SafeMode option, describing the temporary backup and restore it
            // offers.
            get { return LocalizeString.Get("<LOC patch_10>Create a temporary backup of the system. If an error occurs any files which have been patched will be restored to their original form."); }
        }
        
    }
}
