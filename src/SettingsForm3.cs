using System.Windows.Forms;

namespace App
{
    public class SettingsForm3 : Form
    {
        public static void ShowSettingsDialog() { }
    }
}
