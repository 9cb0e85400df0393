/*
 * Intercepts F1 key-down messages in the application's message loop and opens the command browser
 * window instead of passing the key on. Install registers one static filter instance and Uninstall
 * removes it again. A static flag lets callers turn interception off without removing the filter.
 */
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

namespace App
{
    public class HelpKeyFilter : IMessageFilter
    {
        #region Static state

        /// <summary>
        /// Shared by all instances. When false, PreFilterMessage returns false for every message,
        /// so nothing is intercepted.
        /// </summary>
        static bool enabled = true;

        public static bool GetEnabled()
        {
            return enabled;
        }

        public static void SetEnabled(bool value)
        {
            enabled = value;
        }

        #endregion

        const int WmKeyDown = 0x0100;
        const int WmSysKeyDown = 0x0104;
        const int VkF1 = 0x70;
        /// <summary>
        /// The one registered filter. A null value means none is installed, which stops Install
        /// from adding a second copy.
        /// </summary>
        static HelpKeyFilter instance;

        public bool PreFilterMessage(ref Message message)
        {
            if (!GetEnabled())
            {
                return false;
            }
            // Both plain and system key-down messages are checked, so F1 is also caught while Alt
            // is held.
            if (message.Msg == WmKeyDown || message.Msg == WmSysKeyDown)
            {
                if ((int)message.WParam == VkF1)
                {
                    try
                    {
                        CommandBrowserForm.ShowWindow();
                    }
                    catch
                    {
                    }
                    // Returning true swallows the key even when opening the window threw, so F1
                    // never reaches the host while the filter is enabled.
                    return true;
                }
            }
            return false;
        }

        /*
        <summary>
        Turns the message filter on.
        </summary>
        */
        public static void Install()
        {
            try
            {
                if (instance == null)
                {
                    instance = new HelpKeyFilter();
                    System.Windows.Forms.Application.AddMessageFilter(instance);
                }
            }
            catch
            {
            }
        }

        /*
        <summary>
        Removes the message filter.
        </summary>
        */
        public static void Uninstall()
        {
            try
            {
                if (instance != null)
                {
                    System.Windows.Forms.Application.RemoveMessageFilter(instance);
                    instance = null;
                }
            }
            catch
            {
            }
        }
    }
}
