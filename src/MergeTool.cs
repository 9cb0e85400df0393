/*
 * TT: merges layers. The user selects objects lying on the layers to merge and then picks one
 * object on the layer they merge into; every model-space object on those layers moves onto it.
 * The emptied layers stay in the layer table.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace App
{
    public static class MergeTool
    {
        /// <summary>TT (merge tool): moves every model-space object on the selected objects' layers onto the picked target object's layer.</summary>
        public static void Run()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            ObjectId[] ids = ConvertTools.Select("\nChọn đối tượng trên các layer cần gộp: ", null);
            if (ids == null) return;
            PromptEntityResult target = doc.Editor.GetEntity(new PromptEntityOptions("\nChọn đối tượng trên layer đích: "));
            if (target.Status != PromptStatus.OK) return;
            HashSet<string> layers = new HashSet<string>();
            string into = null;
            int moved = 0;
            if (!ConvertTools.Modify((tr, db) =>
            {
                foreach (ObjectId id in ids) layers.Add(((Entity)tr.GetObject(id, OpenMode.ForRead)).Layer);
                into = ((Entity)tr.GetObject(target.ObjectId, OpenMode.ForRead)).Layer;
                layers.Remove(into);
                foreach (ObjectId id in ConvertTools.ModelSpace(tr, db))
                {
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    if (!layers.Contains(ent.Layer)) continue;
                    ent.UpgradeOpen();
                    ent.Layer = into;
                    moved++;
                }
            })) return;
            doc.Editor.WriteMessage(string.Format("\nĐã gộp {0} layer vào layer {1}: {2} đối tượng.", layers.Count, into, moved));
        }
    }
}
