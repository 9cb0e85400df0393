namespace App
{
    public static class ExcelExport
    {
        public static void Run() { }
    }
}
