/*
 * Loads block definitions from the block library into a drawing. The library is a folder beside
 * the add-in assembly with one subfolder per block set, named by the set key, and one drawing file
 * per block, named by the block. A pipe-type key selects the set that CommandPanel.RunCommand
 * groups it with. Loading reads the block's file as a side database and inserts it into the
 * drawing as a block definition of that name; nothing is loaded twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace App
{
    public static class BlockImporter
    {
        private const string BlockFileExtension = ".dwg";

        /// <summary>
        /// The library folder beside the add-in assembly where it was loaded from (also when the
        /// host runs a shadow copy); it need not exist.
        /// </summary>
        public static string LibraryFolder => Path.Combine(Path.GetDirectoryName(new Uri(typeof(BlockImporter).Assembly.CodeBase).LocalPath), Resources.Strings.BlockLibraryFolder);

        /// <summary>
        /// Maps a pipe-type key to its block set as CommandPanel.RunCommand groups them; any other
        /// key, block-set keys and ClashFreeBlockSet included, is a set key already.
        /// </summary>
        public static string GetBlockSet(string key)
        {
            if (key == Resources.Strings.EV()) return Resources.Strings.EU();
            if (key == Resources.Strings.gL()) return Resources.Strings.li();
            if (key == Resources.Strings.EW()) return Resources.Strings.Ev();
            if (key == Resources.Strings.EX()) return Resources.Strings.Ew();
            if (key == Resources.Strings.EY()) return Resources.Strings.Ex();
            if (key == Resources.Strings.Et()) return Resources.Strings.ET();
            return key;
        }

        /// <summary>
        /// Block files of one set in name order, or of every set when blockSet is null. A missing
        /// folder, or one that cannot be read, gives an empty list.
        /// </summary>
        public static List<string> GetBlockFiles(string blockSet)
        {
            try
            {
                string folder = blockSet == null ? LibraryFolder : Path.Combine(LibraryFolder, blockSet);
                if (!Directory.Exists(folder)) return new List<string>();
                SearchOption depth = blockSet == null ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                return Directory.GetFiles(folder, "*" + BlockFileExtension, depth).OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Loads every block of the pipe type's set that the drawing does not define yet. A block
        /// that fails to load is left out; the drawing code then skips its fitting.
        /// </summary>
        public static void ImportBlockFromLibrary(Database db, string pipeType)
        {
            foreach (string file in GetBlockFiles(GetBlockSet(pipeType)))
            {
                EnsureBlockLoaded(db, Path.GetFileNameWithoutExtension(file));
            }
        }

        /// <summary>
        /// True when the block, by its own or its normalised name, is defined in db or has just
        /// been loaded from the library file of that name (block names ignore case); false, never
        /// an exception, otherwise. The load joins the caller's open transaction, if any, so the
        /// new definition is visible through it and goes if that transaction is not committed.
        /// </summary>
        public static bool EnsureBlockLoaded(Database db, string blockName)
        {
            string name = NormalizeBlockName(blockName);
            if (db == null || name.Length == 0) return false;
            try
            {
                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                    if (blockTable.Has(name) || blockTable.Has(blockName)) return true;
                }
                string file = GetBlockFiles(null).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
                if (file == null) return false;
                using (Database source = new Database(false, true))
                {
                    source.ReadDwgFile(file, FileShare.Read, true, "");
                    db.Insert(Path.GetFileNameWithoutExtension(file), source, true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The form library files are named in: no folder and no drawing extension, trimmed, with
        /// each character a block name cannot hold replaced by an underscore. Null gives "".
        /// </summary>
        public static string NormalizeBlockName(string name)
        {
            string text = (name ?? "").Trim();
            text = text.Substring(text.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (text.EndsWith(BlockFileExtension, StringComparison.OrdinalIgnoreCase)) text = text.Substring(0, text.Length - BlockFileExtension.Length);
            foreach (char c in "<>/\\\":;?*|,=`") text = text.Replace(c, '_');
            return text.Trim();
        }
    }

    public static class DrawingUtilities
    {
        /// <summary>
        /// Called on each new pipe entity right after it joins the drawing; labels are never
        /// passed. A failure leaves the draw order as it was.
        /// </summary>
        public static void MoveToBottom(Transaction tr, Database db, Entity entity)
        {
            // Sends the new geometry to the back of its space's draw order, so labels stay on top.
            try
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(entity.BlockId, OpenMode.ForRead);
                DrawOrderTable drawOrder = (DrawOrderTable)tr.GetObject(space.DrawOrderTableId, OpenMode.ForWrite);
                drawOrder.MoveToBottom(new ObjectIdCollection(new[] { entity.ObjectId }));
            }
            catch
            {
            }
        }
    }
}
