namespace App
{
    public static class j
    {
        public static void A() { }
    }
}
