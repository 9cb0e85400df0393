/*
 * Counts the block-library blocks that the licence leaves locked or opens. The licence opens the
 * whole library or none of it: without an enabled licence every library block is locked. The
 * licence state is read from LicenseManager when EnsureLicensed refreshes it, or on first use.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace App
{
    public static class LibraryAccess
    {
        /// <summary>
        /// Whether the licence opens the library; null until first read.
        /// </summary>
        private static bool? libraryOpen;

        private static bool LibraryOpen
        {
            get
            {
                if (libraryOpen == null) RefreshEditionStateFromApi();
                return libraryOpen.Value;
            }
        }

        /// <summary>
        /// Re-reads the licence status; a failed read counts as not licensed.
        /// </summary>
        public static void RefreshEditionStateFromApi()
        {
            try
            {
                libraryOpen = LicenseManager.GetLicenseStatus().IsEnabled;
            }
            catch
            {
                libraryOpen = false;
            }
        }

        /// <summary>
        /// Library blocks the licence does not open.
        /// </summary>
        public static int CountLockedBlocks() => LibraryOpen ? 0 : BlockImporter.GetBlockFiles(null).Count;

        /// <summary>
        /// Library blocks the licence opens.
        /// </summary>
        public static int CountUnlockableBlocks() => LibraryOpen ? BlockImporter.GetBlockFiles(null).Count : 0;

        /// <summary>
        /// Block definitions in the drawing that come from the library and are locked. A drawing
        /// that cannot be read counts 0.
        /// </summary>
        public static int GlobalLockBlockCount(Database db)
        {
            if (db == null || LibraryOpen) return 0;
            var libraryNames = BlockImporter.GetBlockFiles(null).Select(Path.GetFileNameWithoutExtension);
            int count = 0;
            try
            {
                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (string name in libraryNames.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        if (blockTable.Has(name)) count++;
                    }
                }
            }
            catch
            {
                return 0;
            }
            return count;
        }
    }
}
