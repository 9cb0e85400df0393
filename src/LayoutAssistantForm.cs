using System.Windows.Forms;

namespace App
{
    public class LayoutAssistantForm : Form
    {
        public static void OpenPalette() { }
    }
}
