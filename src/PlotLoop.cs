/*
 * Runs the batch plot that BatchPlotForm sets up. Each selected frame, a block reference or a
 * polyline in model space, is plotted on its own: a window round its extents, scaled to fit and
 * centred on the chosen paper, with the chosen device, plot style table and orientation. With an
 * output folder every frame becomes one file in it, named by its page number; without one the
 * frames go to the device. The page-number option and its partner (see
 * BatchPlotForm.UpdateScaleOptions) name one numbering, continuous or text tag, and one grouping,
 * floors or fields; whichever of the two is chosen first leads the file name. Unless the run is
 * save-only, the files are opened once all are plotted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.PlottingServices;
using Resources;

namespace App
{
    public static class PlotLoop
    {
        sealed class Frame
        {
            public Extents3d Box;
            /// <summary>Text of the frame nearest its lower-right corner, or null.</summary>
            public string Tag;
            public string Page;
        }

        /// <summary>
        /// Called from a button handler of BatchPlotForm's modal dialog, outside any command, so
        /// the document is locked here. Errors end the run with a message on the command line.
        /// </summary>
        public static void Run(DrawingDefaults settings, List<ObjectId> frameIds, bool saveOnly)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null || settings == null || frameIds == null || frameIds.Count == 0) return;
            Editor ed = doc.Editor;
            string folder = settings.OutputFolder();
            string device = settings.PlotDevice() ?? string.Empty;
            List<string> files = new List<string>();
            try
            {
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    ed.WriteMessage(Strings.PlotBusyText);
                    return;
                }
                using (doc.LockDocument())
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    List<Frame> frames = ReadFrames(tr, modelSpace, frameIds);
                    frames = NumberPages(frames, settings.PageNumberOption(), settings.SecondPageNumberOption());
                    string extension = device.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) >= 0 ? ".pdf" : device.IndexOf("jpg", StringComparison.OrdinalIgnoreCase) >= 0 ? ".jpg" : ".plt";
                    foreach (Frame frame in frames)
                    {
                        string file = null;
                        if (!string.IsNullOrEmpty(folder))
                        {
                            // Equal page texts would overwrite each other; later ones get a suffix.
                            file = Path.Combine(folder, frame.Page + extension);
                            for (int n = 2; files.Contains(file); n++)
                                file = Path.Combine(folder, frame.Page + "_" + n + extension);
                        }
                        PlotFrame(frame, settings, modelSpace.LayoutId, file);
                        if (file != null) files.Add(file);
                    }
                    tr.Commit();
                    ed.WriteMessage(string.Format(Strings.PlotDoneFormat, frames.Count, string.IsNullOrEmpty(folder) ? device : folder));
                }
            }
            catch (Exception ex)
            {
                ed.WriteMessage(Strings.PlotErrorPrefix + ex.Message);
            }
            if (saveOnly) return;
            foreach (string file in files)
            {
                try { Process.Start(file); } catch { }
            }
        }

        /// <summary>
        /// Keeps the ids that open as block references or polylines, with their extents and the
        /// text nearest each frame's lower-right corner (where a title block keeps the sheet
        /// number): an attribute of the frame block or a single-line text of model space lying in
        /// the frame.
        /// </summary>
        static List<Frame> ReadFrames(Transaction tr, BlockTableRecord modelSpace, List<ObjectId> frameIds)
        {
            List<DBText> texts = new List<DBText>();
            foreach (ObjectId id in modelSpace)
            {
                DBText text = tr.GetObject(id, OpenMode.ForRead) as DBText;
                if (text != null) texts.Add(text);
            }
            List<Frame> frames = new List<Frame>();
            foreach (ObjectId id in frameIds)
            {
                Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (!(entity is BlockReference || entity is Polyline)) continue;
                Frame frame = new Frame { Box = entity.GeometricExtents };
                List<DBText> candidates = texts.Where(t => Inside(t, frame.Box)).ToList();
                if (entity is BlockReference reference)
                    foreach (ObjectId attributeId in reference.AttributeCollection)
                        candidates.Add((DBText)tr.GetObject(attributeId, OpenMode.ForRead));
                DBText nearest = candidates.Where(t => !string.IsNullOrWhiteSpace(t.TextString))
                    .OrderBy(t => Math.Pow(t.Position.X - frame.Box.MaxPoint.X, 2) + Math.Pow(t.Position.Y - frame.Box.MinPoint.Y, 2)).FirstOrDefault();
                if (nearest != null)
                    frame.Tag = string.Join("_", nearest.TextString.Trim().Split(Path.GetInvalidFileNameChars()));
                frames.Add(frame);
            }
            return frames;
        }

        static bool Inside(DBText text, Extents3d box)
        {
            return text.Position.X >= box.MinPoint.X && text.Position.X <= box.MaxPoint.X && text.Position.Y >= box.MinPoint.Y && text.Position.Y <= box.MaxPoint.Y;
        }

        /// <summary>
        /// Returns the frames in page order with their page texts. A floor is a row of frames side
        /// by side, floors run top to bottom and a floor left to right; a field is a column of
        /// frames one above the other, fields run left to right and a field top to bottom. The
        /// number is the running count, padded to the width of the largest, or the frame's text
        /// tag with the count as fallback. When the grouping is the page option itself, the count
        /// restarts in every group and the page reads "group-number", e.g. "2-03".
        /// </summary>
        static List<Frame> NumberPages(List<Frame> frames, string pageOption, string secondOption)
        {
            bool byField = pageOption == Strings.FieldGroupingAssignment() || secondOption == Strings.FieldGroupingAssignment();
            bool byTag = pageOption == Strings.TextTagGroupingAssignment() || secondOption == Strings.TextTagGroupingAssignment();
            bool groupLeads = pageOption == Strings.FloorGroupingAssignment() || pageOption == Strings.FieldGroupingAssignment();
            // Doubled positions, so no halving is needed: a frame's middle across the groups (in
            // the order the groups run), its far edge in that direction, and its place along a group.
            Func<Frame, double> middle = byField ? f => f.Box.MinPoint.X + f.Box.MaxPoint.X : f => -(f.Box.MinPoint.Y + f.Box.MaxPoint.Y);
            Func<Frame, double> farEdge = byField ? f => 2 * f.Box.MaxPoint.X : f => -2 * f.Box.MinPoint.Y;
            Func<Frame, double> along = byField ? f => -f.Box.MaxPoint.Y : f => f.Box.MinPoint.X;

            // A frame whose middle lies beyond the far edge of the current group starts the next.
            List<List<Frame>> groups = new List<List<Frame>>();
            double end = double.NegativeInfinity;
            foreach (Frame frame in frames.OrderBy(middle))
            {
                if (groups.Count == 0 || middle(frame) > end)
                {
                    groups.Add(new List<Frame>());
                    end = double.NegativeInfinity;
                }
                groups[groups.Count - 1].Add(frame);
                end = Math.Max(end, farEdge(frame));
            }

            List<Frame> ordered = new List<Frame>();
            for (int g = 0; g < groups.Count; g++)
            {
                List<Frame> group = groups[g].OrderBy(along).ToList();
                int width = (groupLeads ? group.Count : frames.Count).ToString().Length;
                for (int i = 0; i < group.Count; i++)
                {
                    int count = groupLeads ? i + 1 : ordered.Count + 1;
                    string number = byTag && group[i].Tag != null ? group[i].Tag : count.ToString().PadLeft(width, '0');
                    group[i].Page = groupLeads ? (g + 1) + "-" + number : number;
                    ordered.Add(group[i]);
                }
            }
            return ordered;
        }

        /// <summary>
        /// One plot job for one frame: the model-space layout overridden to a window round the
        /// frame, scaled to fit and centred; horizontal paper is landscape (rotated 90 degrees).
        /// The page text names the plot document; a null file sends the job to the device.
        /// </summary>
        static void PlotFrame(Frame frame, DrawingDefaults settings, ObjectId layoutId, string file)
        {
            PlotSettings plotSettings = new PlotSettings(true);
            PlotSettingsValidator validator = PlotSettingsValidator.Current;
            validator.SetPlotWindowArea(plotSettings, new Extents2d(frame.Box.MinPoint.X, frame.Box.MinPoint.Y, frame.Box.MaxPoint.X, frame.Box.MaxPoint.Y));
            validator.SetPlotType(plotSettings, Autodesk.AutoCAD.DatabaseServices.PlotType.Window);
            validator.SetUseStandardScale(plotSettings, true);
            validator.SetStdScaleType(plotSettings, StdScaleType.ScaleToFit);
            validator.SetPlotCentered(plotSettings, true);
            validator.SetPlotConfigurationName(plotSettings, settings.PlotDevice(), settings.PaperName());
            if (!string.IsNullOrEmpty(settings.PlotStyleTable()))
                validator.SetCurrentStyleSheet(plotSettings, settings.PlotStyleTable());
            validator.SetPlotRotation(plotSettings, settings.Orientation() == Strings.VerticalLabel() ? PlotRotation.Degrees000 : PlotRotation.Degrees090);

            PlotInfo info = new PlotInfo();
            info.Layout = layoutId;
            info.OverrideSettings = plotSettings;
            PlotInfoValidator infoValidator = new PlotInfoValidator();
            infoValidator.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
            infoValidator.Validate(info);

            using (PlotEngine engine = PlotFactory.CreatePublishEngine())
            {
                engine.BeginPlot(null, null);
                engine.BeginDocument(info, frame.Page, null, 1, file != null, file);
                engine.BeginPage(new PlotPageInfo(), info, true, null);
                engine.BeginGenerateGraphics(null);
                engine.EndGenerateGraphics(null);
                engine.EndPage(null);
                engine.EndDocument(null);
                engine.EndPlot(null);
            }
        }
    }
}
