namespace App
{
    public static class MergeTool
    {
        public static void Run() { }
    }
}
