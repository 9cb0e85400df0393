/*
 * Hosts one CommandPanel in a top-most tool window, keeps a single live instance and saves the
 * window's position per user in the registry.
 */
using System; using System.Drawing; using System.Windows.Forms; using Microsoft.Win32; using Autodesk.AutoCAD.ApplicationServices; using Autodesk.AutoCAD.EditorInput;
namespace App { public class ToolbarForm : Form { private const string RegistryPath = "Software\\DrawAutoCAD\\ToolbarPos"; private static ToolbarForm instance;
 public static void OpenPanel() { PalettePanel.Show(); }
 /// <summary>
 /// Reuses the stored instance unless it is null or disposed. A new instance goes to AutoCAD's
 /// modeless host and falls back to a plain Show.
 /// </summary>
 public static void ShowOrActivate() { try { if (instance == null || instance.IsDisposed) { instance = new ToolbarForm(); try { Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(instance); } catch { instance.Show(); } } else { instance.WindowState = FormWindowState.Normal; instance.BringToFront(); instance.Focus(); } } catch { } }
 public ToolbarForm() { Text = Resources.Strings.TH(); FormBorderStyle = FormBorderStyle.FixedToolWindow; StartPosition = FormStartPosition.Manual; ShowInTaskbar = false; TopMost = true; BackColor = Color.FromArgb(15, 23, 42); ForeColor = Color.White; Width = 250; Height = 760; MaximizeBox = false; MinimizeBox = false; Controls.Add(new CommandPanel { Dock = DockStyle.Fill }); LoadPosition(); FormClosing += ToolbarForm_FormClosing; }
 /// <summary>
 /// Stored coordinates are kept inside the working area with a 100-pixel margin; on a 0–1920 area,
 /// x 1900 is beyond 1820 and becomes 50. With no key, the window goes 260 pixels left of the
 /// primary area's right edge.
 /// </summary>
 private void LoadPosition() { try { using var key = Registry.CurrentUser.OpenSubKey(Resources.Strings.Th()); if (key != null) { int x = Convert.ToInt32(key.GetValue(Resources.Strings.Kn(), 100)); int y = Convert.ToInt32(key.GetValue(Resources.Strings.KO(), 100)); Rectangle workingArea = Screen.FromPoint(new Point(x, y)).WorkingArea; if (x < workingArea.Left || x > workingArea.Right - 100) x = workingArea.Left + 50; if (y < workingArea.Top || y > workingArea.Bottom - 100) y = workingArea.Top + 50; Location = new Point(x, y); } else Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - 260, 100); } catch { Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - 260, 100); } }
 private void SavePosition() { try { using var key = Registry.CurrentUser.CreateSubKey(Resources.Strings.Th()); key.SetValue(Resources.Strings.Kn(), Location.X); key.SetValue(Resources.Strings.KO(), Location.Y); } catch { } }
 /// <summary>
 /// Saving on FormClosing records the last position every time the window closes.
 /// </summary>
 private void ToolbarForm_FormClosing(object sender, FormClosingEventArgs e) { SavePosition(); } } }
