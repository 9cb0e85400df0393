/*
 * Lists the blocks of one library block set and inserts the chosen one. ShowForm takes a block-set
 * key, a pipe-type key (mapped to its set by BlockImporter.GetBlockSet) or ClashFreeBlockSet,
 * shows the list modally, and after Insert loads the block through BlockImporter and places it in
 * model space, on the current layer, at a point the user picks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace App
{
    public class BlockInsertForm : Form
    {
        ListBox blockList;
        Button insertButton;
        Button closeButton;

        /// <summary>
        /// Shows the list for the key's set and inserts the block chosen with Insert; closing the
        /// dialog inserts nothing. Any failure is swallowed.
        /// </summary>
        public static void ShowForm(string blockSet)
        {
            try
            {
                using (BlockInsertForm form = new BlockInsertForm(BlockImporter.GetBlockSet(blockSet)))
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(form);
                    if (form.DialogResult == DialogResult.OK && form.blockList.SelectedItem != null)
                    {
                        InsertBlock(form.blockList.SelectedItem.ToString());
                    }
                }
            }
            catch
            {
            }
        }

        BlockInsertForm(string blockSet)
        {
            SetUpDialog(this, Resources.Strings.BlockInsertTitle, blockSet, 400);

            blockList = new ListBox(); blockList.Bounds = new Rectangle(20, 80, 365, 250); Controls.Add(blockList);
            foreach (string file in BlockImporter.GetBlockFiles(blockSet))
            {
                blockList.Items.Add(Path.GetFileNameWithoutExtension(file));
            }
            if (blockList.Items.Count > 0) blockList.SelectedIndex = 0;
            insertButton = new Button(); insertButton.Text = Resources.Strings.BlockInsertButtonText; insertButton.UseMnemonic = false; insertButton.Bounds = new Rectangle(125, 344, 150, 36); insertButton.Enabled = blockList.Items.Count > 0; insertButton.Click += OnInsertClick; Controls.Add(insertButton);
            closeButton = new Button(); closeButton.Text = Resources.Strings.Jw(); closeButton.Bounds = new Rectangle(285, 344, 100, 36); closeButton.Click += OnCloseClick; Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// The frame this form and SettingsForm5 share: a fixed, topmost dialog 410 wide, centred
        /// on screen, with the 64-pixel themed header; content starts at y = 80.
        /// </summary>
        internal static void SetUpDialog(Form form, string title, string subtitle, int height)
        {
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            form.TopMost = true;
            form.ClientSize = new Size(410, height);
            FormTheme.CreateHeaderPanel(form, title, subtitle, Resources.Strings.JS(), 64);
        }

        void OnInsertClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks for the insertion point, then loads the block and appends a reference to it, with
        /// its attributes at their default text, in one transaction. A cancelled pick inserts
        /// nothing; a block that cannot be loaded is reported on the command line.
        /// </summary>
        static void InsertBlock(string blockName)
        {
            Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (document == null) return;
            Database database = document.Database;
            PromptPointResult point = document.Editor.GetPoint(new PromptPointOptions(Resources.Strings.BlockInsertPointPrompt));
            if (point.Status != PromptStatus.OK) return;
            using (document.LockDocument())
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
                string name = BlockImporter.NormalizeBlockName(blockName);
                if (!BlockImporter.EnsureBlockLoaded(database, name) || !blockTable.Has(name))
                {
                    document.Editor.WriteMessage(string.Format(Resources.Strings.BlockNotFoundTextTemplate, blockName));
                    return;
                }
                ObjectId blockId = blockTable[name];
                BlockReference reference = new BlockReference(point.Value, blockId);
                BlockTableRecord modelSpace = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                modelSpace.AppendEntity(reference);
                transaction.AddNewlyCreatedDBObject(reference, true);
                foreach (ObjectId entityId in (BlockTableRecord)transaction.GetObject(blockId, OpenMode.ForRead))
                {
                    AttributeDefinition definition = transaction.GetObject(entityId, OpenMode.ForRead) as AttributeDefinition;
                    if (definition == null || definition.Constant) continue;
                    AttributeReference attribute = new AttributeReference();
                    attribute.SetAttributeFromBlock(definition, reference.BlockTransform);
                    reference.AttributeCollection.AppendAttribute(attribute);
                    transaction.AddNewlyCreatedDBObject(attribute, true);
                }
                transaction.Commit();
            }
        }
    }
}
