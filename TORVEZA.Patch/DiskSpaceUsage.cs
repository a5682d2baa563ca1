/*
 * Holds the disk-space figures for a patch and derives from them how much free space either a
 * patch run or an undo needs.
 */
namespace TORVEZA.Patch {
    /// <summary>
    /// Struct to represent the disk space that is allocated to the game before and after the patch
    /// </summary>
    public struct DiskSpaceUsage {
        private int patchFileSize;
        private int biggestNewFile;
        private int newSystemSize;
        private int oldSystemSize;
        private int numberOfFiles;
        public DiskSpaceUsage(int biggestNewFile, int newSystemSize, int oldSystemSize, int numberOfFiles, int patchFileSize) {
            this.biggestNewFile = biggestNewFile;
            this.newSystemSize = newSystemSize;
            this.oldSystemSize = oldSystemSize;
            this.numberOfFiles = numberOfFiles;
            this.patchFileSize = patchFileSize;
        }
        /// <summary>
        /// Of the stored figures, only the patch file size is exposed directly; the rest feed
        /// FreeSpaceNeed.
        /// </summary>
        public int PatchFileSize {
            get {
                return patchFileSize;
            }
        }
        /// <summary>
        /// An undo needs the whole new size. A patch needs only the growth from the old to the new
        /// size plus room for the biggest new file. With the base class's figures that is 7100 for
        /// an undo and 7100 - 7000 + 700 = 800 for a patch.
        /// </summary>
        public int FreeSpaceNeed(bool undo) {
            if(undo == true) {
                return newSystemSize;
            } else {
                return newSystemSize - oldSystemSize + biggestNewFile;
            }
        }
    }
}
