// Stand-in (not AutoCAD): the managed plot API that the add-in's batch plot (PlotLoop) calls.
// AutoCAD's plot engine renders sheets; this one does not render. It checks the settings against the
// devices, papers and plot style tables the COM layout stand-in reports and, for each plotted
// document, writes a plain text record of what it was asked to plot (device, paper, plot style,
// rotation, window, and every entity of the layout inside the window) to the plot file, or to
// HostSession.Output when plotting to the device.

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.AutoCAD.DatabaseServices
{
    using Autodesk.AutoCAD.Geometry;

    public enum PlotType { Display = 0, Window = 4 }
    public enum StdScaleType { ScaleToFit = 0 }
    public enum PlotRotation { Degrees000 = 0, Degrees090 = 1 }

    public partial struct Extents3d
    {
        internal Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    public partial class Entity
    {
        /// <summary>Throws for an entity with no extent, as AutoCAD does.</summary>
        public Extents3d GeometricExtents
        {
            get
            {
                var (min, max) = Extents();
                return new Extents3d(min, max);
            }
        }
    }

    /// <summary>Enumerates the ids of the reference's attributes.</summary>
    public partial class AttributeCollection : IEnumerable
    {
        public IEnumerator GetEnumerator() => Items.Where(a => !a.IsErased).Select(a => (object)a.ObjectId).ToList().GetEnumerator();
    }

    /// <summary>A layout: the plot settings of model space or a paper space block.</summary>
    public partial class Layout : PlotSettings
    {
        internal Layout(BlockTableRecord block) : base(block.Name == BlockTableRecord.ModelSpace) { Block = block; }
        internal BlockTableRecord Block { get; }
        internal string LayoutName => ModelType ? "Model" : Block.Name;
    }

    public partial class BlockTableRecord
    {
        Layout layout;
        /// <summary>The layout of a model or paper space block (made when first asked for); Null for other blocks.</summary>
        public ObjectId LayoutId
        {
            get
            {
                if (!IsLayout || Database == null) return ObjectId.Null;
                if (layout == null) Database.Register(layout = new Layout(this), null);
                return layout.ObjectId;
            }
        }
    }

    public partial struct Extents2d
    {
        public Extents2d(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY;
        }
        internal readonly double MinX, MinY, MaxX, MaxY;
    }

    /// <summary>Plot settings of one job; the stand-in keeps the values the validator sets.</summary>
    public partial class PlotSettings : DBObject
    {
        public PlotSettings(bool modelType) { ModelType = modelType; }
        internal bool ModelType { get; }
        internal string Device, Media, StyleSheet;
        internal Extents2d? Window;
        internal PlotType Type = PlotType.Display;
        internal bool StandardScale, Centered;
        internal StdScaleType Scale;
        internal PlotRotation Rotation;
    }

    /// <summary>
    /// Sets values on PlotSettings as AutoCAD's validator does: devices, papers and plot style
    /// tables the installation (the COM layout) does not offer are refused with an exception, and
    /// the window plot type needs a window first.
    /// </summary>
    public sealed partial class PlotSettingsValidator
    {
        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        private static AcadStandIn.ComLayout Device(string name)
        {
            var layout = new AcadStandIn.ComLayout();
            try { layout.ConfigName = name; }
            catch (Exception) { throw new ArgumentException("eInvalidInput: no device " + name); }
            layout.RefreshPlotDeviceInfo();
            return layout;
        }

        public void SetPlotConfigurationName(PlotSettings plotSet, string plotDeviceName, string mediaName)
        {
            string[] media = (string[])Device(plotDeviceName).GetCanonicalMediaNames();
            if (!string.IsNullOrEmpty(mediaName) && !media.Contains(mediaName))
                throw new ArgumentException("eInvalidInput: " + plotDeviceName + " has no paper " + mediaName);
            plotSet.Device = plotDeviceName;
            plotSet.Media = string.IsNullOrEmpty(mediaName) ? media.FirstOrDefault() : mediaName;
        }
        public void SetCurrentStyleSheet(PlotSettings plotSet, string styleSheetName)
        {
            if (!((string[])new AcadStandIn.ComLayout().GetPlotStyleTableNames()).Contains(styleSheetName))
                throw new ArgumentException("eInvalidInput: no plot style table " + styleSheetName);
            plotSet.StyleSheet = styleSheetName;
        }
        public void SetPlotWindowArea(PlotSettings plotSet, Extents2d newArea) { plotSet.Window = newArea; }
        public void SetPlotType(PlotSettings plotSet, PlotType plotType)
        {
            if (plotType == PlotType.Window && plotSet.Window == null)
                throw new ArgumentException("eInvalidInput: no plot window");
            plotSet.Type = plotType;
        }
        public void SetUseStandardScale(PlotSettings plotSet, bool useStandard) { plotSet.StandardScale = useStandard; }
        public void SetStdScaleType(PlotSettings plotSet, StdScaleType scaleType) { plotSet.Scale = scaleType; }
        public void SetPlotCentered(PlotSettings plotSet, bool isCentered) { plotSet.Centered = isCentered; }
        public void SetPlotRotation(PlotSettings plotSet, PlotRotation rotationType) { plotSet.Rotation = rotationType; }
    }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    using Autodesk.AutoCAD.DatabaseServices;

    public enum ProcessPlotState { NotPlotting = 0, ForegroundPlotting = 2 }
    public enum MatchingPolicy { MatchEnabled = 1 }

    public partial class PlotInfo
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }
        internal bool Validated;
    }
    public partial class PlotPageInfo { }
    public partial class PlotProgressDialog { }

    public partial class PlotInfoValidator
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; }
        /// <summary>A plot needs a layout and a device other than None; validation marks the info as usable.</summary>
        public void Validate(PlotInfo info)
        {
            if (!(info.Layout.Object is Layout) || info.OverrideSettings == null || info.OverrideSettings.Device == null || info.OverrideSettings.Device == "None")
                throw new InvalidOperationException("eInvalidPlotInfo");
            info.Validated = true;
        }
    }

    public static partial class PlotFactory
    {
        internal static PlotEngine Running;
        public static ProcessPlotState ProcessPlotState => Running == null ? ProcessPlotState.NotPlotting : ProcessPlotState.ForegroundPlotting;
        public static PlotEngine CreatePublishEngine() => new PlotEngine();
    }

    /// <summary>
    /// Follows AutoCAD's call order (plot, document, page, graphics, and their ends in reverse);
    /// a call out of order throws. EndDocument writes the record of the document's page.
    /// </summary>
    public partial class PlotEngine : IDisposable
    {
        int stage;
        PlotInfo info;
        string documentName, fileName;
        bool toFile;

        void Step(int from, int to)
        {
            if (stage != from) throw new InvalidOperationException("Plot engine call out of order.");
            stage = to;
        }
        public void BeginPlot(PlotProgressDialog plotProgressDialog, object parameters)
        {
            if (PlotFactory.Running != null) throw new InvalidOperationException("Another plot is running.");
            Step(0, 1);
            PlotFactory.Running = this;
        }
        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            if (!plotInfo.Validated) throw new InvalidOperationException("eInvalidPlotInfo");
            if (plotToFile && string.IsNullOrEmpty(fileName)) throw new ArgumentException("eInvalidInput: no plot file");
            Step(1, 2);
            info = plotInfo; this.documentName = documentName; toFile = plotToFile; this.fileName = fileName;
        }
        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters) { Step(2, 3); }
        public void BeginGenerateGraphics(object parameters) { Step(3, 4); }
        public void EndGenerateGraphics(object parameters) { Step(4, 5); }
        public void EndPage(object parameters) { Step(5, 6); }
        public void EndDocument(object parameters)
        {
            Step(6, 1);
            string record = Record();
            if (toFile) File.WriteAllText(fileName, record);
            else
                foreach (string line in record.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    AcadStandIn.HostSession.Output.WriteLine("[plot] " + line);
        }
        public void EndPlot(object parameters)
        {
            Step(1, 0);
            PlotFactory.Running = null;
        }
        public void Dispose()
        {
            if (PlotFactory.Running == this) PlotFactory.Running = null;
        }

        /// <summary>The record of what the document asked to plot.</summary>
        private string Record()
        {
            PlotSettings settings = info.OverrideSettings;
            Layout layout = (Layout)info.Layout.Object;
            StringBuilder text = new StringBuilder();
            text.AppendLine("document: " + documentName);
            text.AppendLine("layout: " + layout.LayoutName);
            text.AppendLine("device: " + settings.Device);
            text.AppendLine("paper: " + settings.Media);
            text.AppendLine("style: " + settings.StyleSheet);
            text.AppendLine("rotation: " + settings.Rotation);
            text.AppendLine("scale: " + (settings.StandardScale ? settings.Scale.ToString() : "custom") + (settings.Centered ? ", centred" : ""));
            if (settings.Type != PlotType.Window)
            {
                text.AppendLine("area: " + settings.Type);
                return text.ToString();
            }
            Extents2d w = settings.Window.Value;
            text.AppendLine(FormattableString.Invariant($"area: Window {w.MinX:0.###},{w.MinY:0.###} {w.MaxX:0.###},{w.MaxY:0.###}"));
            // What the window shows: every entity of the layout lying wholly inside it.
            foreach (Entity e in layout.Block.Entities.Where(e => !e.IsErased && e.ExtentPoints().Any()))
            {
                var (min, max) = e.Extents();
                if (min.X >= w.MinX && min.Y >= w.MinY && max.X <= w.MaxX && max.Y <= w.MaxY)
                    text.AppendLine(AcadStandIn.HostSession.Describe(e));
            }
            return text.ToString();
        }
    }
}
