using System.Windows.Forms;

namespace App
{
    public class SettingsForm5 : Form
    {
        public SettingsForm5() { }
        public static new void ShowDialog() { }
    }
}
