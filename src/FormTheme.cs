using System.Drawing;
using System.Windows.Forms;

namespace App
{
    public static class FormTheme
    {
        public static Color PrimaryColor = Color.FromArgb(2, 132, 199);
        public static Color DangerColor = Color.FromArgb(225, 29, 72);
        public static Color WarningColor = Color.FromArgb(217, 119, 6);
        public static Color SuccessColor = Color.FromArgb(16, 185, 129);
        public static Color PanelBackColor = Color.FromArgb(15, 23, 42);
        public static Color ControlBackColor = Color.FromArgb(30, 41, 59);
        public static Panel CreateHeaderPanel(Form form, string title, string subtitle, string icon, int height) => null;
        public static void ApplyDarkTheme(Form form) { }
    }
}
