namespace App
{
    public static class QuickDrawTool
    {
        public static void Run() { }
        public static void RunMultiFile() { }
        public static void RunSingleWall() { }
    }
}
