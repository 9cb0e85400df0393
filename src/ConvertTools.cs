namespace App
{
    public static class ConvertTools
    {
        public static void RunXd() { }
        public static void RunMp() { }
        public static void RunCt() { }
        public static void RunDb() { }
        public static void ShowLIDialog() { }
        public static void DrawLines() { }
        public static void DrawLinesManual() { }
        public static void DrawLinesDraftAssisted() { }
        public static void ResetMergeLayerStyles() { }
        public static void ResetLineByLayerView() { }
    }
}
