using System.Windows.Forms;

namespace App
{
    public class BlockInsertForm : Form
    {
        public static void ShowForm(string blockSet) { }
    }
}
