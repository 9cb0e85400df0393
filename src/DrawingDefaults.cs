/*
 * Carries one batch-plot job from BatchPlotForm to PlotLoop. The form fills it through the
 * setter-style methods, one slot per control (see BatchPlotForm.BuildModel); PlotLoop reads the
 * slots back through the parameterless overloads. The frame type and save-only slots keep
 * nothing: the selection filter already chose the frame type, and PlotLoop.Run takes save-only
 * as its own argument.
 */
namespace App
{
    public class DrawingDefaults
    {
        string plotDevice, paperName, plotStyleTable, orientation, pageNumberOption, secondPageNumberOption, outputFolder;

        /// <summary>Plot device (printer) name.</summary>
        public void PlotDevice(string value) { plotDevice = value; }
        public string PlotDevice() => plotDevice;
        /// <summary>Canonical paper (media) name.</summary>
        public void PaperName(string value) { paperName = value; }
        public string PaperName() => paperName;
        public void PlotStyleTable(string value) { plotStyleTable = value; }
        public string PlotStyleTable() => plotStyleTable;
        /// <summary>Paper orientation: Strings.HorizontalLabel() or VerticalLabel().</summary>
        public void Orientation(string value) { orientation = value; }
        public string Orientation() => orientation;
        /// <summary>Strings.BlockMode() or PolylineMode().</summary>
        public void FrameType(string value) { }
        /// <summary>One of the four *Assignment strings.</summary>
        public void PageNumberOption(string value) { pageNumberOption = value; }
        public string PageNumberOption() => pageNumberOption;
        /// <summary>The partner of PageNumberOption.</summary>
        public void SecondPageNumberOption(string value) { secondPageNumberOption = value; }
        public string SecondPageNumberOption() => secondPageNumberOption;
        public void OutputFolder(string value) { outputFolder = value; }
        public string OutputFolder() => outputFolder;
        /// <summary>True leaves the plotted files unopened.</summary>
        public void SaveOnly(bool value) { }
    }
}
