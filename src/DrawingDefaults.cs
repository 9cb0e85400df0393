namespace App
{
    public class DrawingDefaults
    {
        public void PrimaryStyle(string value) { }
        public void SecondaryStyle(string value) { }
        public void DimensionStyle(string value) { }
        public void TextStyle(string value) { }
        public void LinetypeName(string value) { }
        public void ColorName(string value) { }
        public void LayerName(string value) { }
        public void PlotStyleName(string value) { }
        public void IsEnabled(bool value) { }
    }
}
