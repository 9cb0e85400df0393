namespace App
{
    public static class PalettePanel
    {
        public static void Show() { }
    }
}
