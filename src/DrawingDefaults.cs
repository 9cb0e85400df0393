/*
 * Carries one batch-plot job from BatchPlotForm to PlotLoop. The form fills it through the
 * setter-style methods, one fixed slot per control (see BatchPlotForm.BuildModel); the slot names
 * are those of a general settings holder and do not describe what they carry here, so each one
 * is noted below. PlotLoop reads the slots back through the parameterless overloads. The frame
 * type and save-only slots keep nothing: the selection filter already chose the frame type, and
 * PlotLoop.Run takes save-only as its own argument.
 */
namespace App
{
    public class DrawingDefaults
    {
        string primaryStyle, secondaryStyle, dimensionStyle, textStyle, colorName, layerName, plotStyleName;

        /// <summary>Plot device (printer) name.</summary>
        public void PrimaryStyle(string value) { primaryStyle = value; }
        public string PrimaryStyle() => primaryStyle;
        /// <summary>Canonical paper (media) name.</summary>
        public void SecondaryStyle(string value) { secondaryStyle = value; }
        public string SecondaryStyle() => secondaryStyle;
        /// <summary>Plot style table.</summary>
        public void DimensionStyle(string value) { dimensionStyle = value; }
        public string DimensionStyle() => dimensionStyle;
        /// <summary>Paper orientation: Strings.HorizontalLabel() or VerticalLabel().</summary>
        public void TextStyle(string value) { textStyle = value; }
        public string TextStyle() => textStyle;
        /// <summary>Frame type: Strings.BlockMode() or PolylineMode().</summary>
        public void LinetypeName(string value) { }
        /// <summary>Page-number option (one of the four *Assignment strings).</summary>
        public void ColorName(string value) { colorName = value; }
        public string ColorName() => colorName;
        /// <summary>Second page-number option, the partner of ColorName.</summary>
        public void LayerName(string value) { layerName = value; }
        public string LayerName() => layerName;
        /// <summary>Output folder.</summary>
        public void PlotStyleName(string value) { plotStyleName = value; }
        public string PlotStyleName() => plotStyleName;
        /// <summary>Save only: true leaves the plotted files unopened.</summary>
        public void IsEnabled(bool value) { }
    }
}
