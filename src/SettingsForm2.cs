/*
 * Shows a small topmost dialog with four text values and one option, stored per user under a
 * registry key. On construction the controls are built and then filled from the registry, or from
 * resource defaults when the key is missing or unreadable. Pressing run saves the current values,
 * closes the dialog and queues a command string on the active drawing, so the command can read the
 * values just written. Close only dismisses the dialog without saving.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Microsoft.Win32;

namespace App
{
    public class SettingsForm2 : Form
    {
        const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";

        TextBox valueBox1;
        TextBox valueBox2;
        TextBox valueBox3;
        TextBox valueBox4;
        CheckBox optionCheck;
        Button runButton;
        Button closeButton;
        
        /// <summary>
        /// Builds a new form on every call, so repeated calls can open several copies. The form is
        /// shown modeless through the host, with a plain Show and BringToFront as the fallback if
        /// that call throws.
        /// </summary>
        public static void Open()
        {
            try
            {
                SettingsForm2 form = new SettingsForm2();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;
                try
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(form);
                }
                catch
                {
                    form.Show();
                    form.BringToFront();
                }
            }
            catch
            {
            }
        }

        public SettingsForm2()
        {
            InitializeLayout();
            // Must follow InitializeLayout, because LoadSettings writes into the text boxes and
            // the check box created there.
            LoadSettings();
        }

        void InitializeLayout()
        {
            Text = Resources.Strings.mE();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(410, 325);
            FormTheme.CreateHeaderPanel(this, Resources.Strings.me(), Resources.Strings.mF(), Resources.Strings.JS(), 64);

            // Rows start at y = 80, below the 64-pixel height passed to CreateHeaderPanel. Each
            // label and box pair advances 36 pixels, with the label 3 pixels lower. The rows land
            // at 80, 116, 152 and 188, the check box at 226 and the buttons at 264, ending at 300
            // inside the 325-pixel client height.
            int top = 80;
            Label label1 = new Label(); label1.Text = Resources.Strings.mf(); label1.Bounds = new Rectangle(20, top + 3, 140, 24); Controls.Add(label1);
            valueBox1 = new TextBox(); valueBox1.Bounds = new Rectangle(165, top, 220, 26); Controls.Add(valueBox1);
            top += 36;
            Label label2 = new Label(); label2.Text = Resources.Strings.mG(); label2.Bounds = new Rectangle(20, top + 3, 140, 24); Controls.Add(label2);
            valueBox2 = new TextBox(); valueBox2.Bounds = new Rectangle(165, top, 220, 26); Controls.Add(valueBox2);
            top += 36;
            Label label3 = new Label(); label3.Text = Resources.Strings.mg(); label3.Bounds = new Rectangle(20, top + 3, 140, 24); Controls.Add(label3);
            valueBox3 = new TextBox(); valueBox3.Bounds = new Rectangle(165, top, 220, 26); Controls.Add(valueBox3);
            top += 36;
            Label label4 = new Label(); label4.Text = Resources.Strings.mH(); label4.Bounds = new Rectangle(20, top + 3, 140, 24); Controls.Add(label4);
            valueBox4 = new TextBox(); valueBox4.Bounds = new Rectangle(165, top, 220, 26); Controls.Add(valueBox4);
            top += 38;
            optionCheck = new CheckBox(); optionCheck.Text = Resources.Strings.mh(); optionCheck.Checked = true; optionCheck.Bounds = new Rectangle(20, top, 365, 24); Controls.Add(optionCheck);
            top += 38;
            runButton = new Button(); runButton.Text = Resources.Strings.mI(); runButton.UseMnemonic = false; runButton.Bounds = new Rectangle(125, top, 150, 36); runButton.Click += OnRunClick; Controls.Add(runButton);
            closeButton = new Button(); closeButton.Text = Resources.Strings.Jw(); closeButton.Bounds = new Rectangle(285, top, 100, 36); closeButton.Click += OnCloseClick; Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Reads each value from the per-user key, using a resource default when a value is absent.
        /// The option is checked only when its stored text, lowercased, equals one resource string.
        /// The early return happens only when the key exists. A missing key, or any exception,
        /// falls through to write the same defaults into the controls, with the option checked.
        /// </summary>
        void LoadSettings()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (key != null)
                    {
                        valueBox1.Text = Convert.ToString(key.GetValue(Resources.Strings.mi(), Resources.Strings.FD()));
                        valueBox2.Text = Convert.ToString(key.GetValue(Resources.Strings.mJ(), Resources.Strings.mj()));
                        valueBox3.Text = Convert.ToString(key.GetValue(Resources.Strings.mK(), Resources.Strings.mk()));
                        valueBox4.Text = Convert.ToString(key.GetValue(Resources.Strings.mL(), Resources.Strings.ml()));
                        optionCheck.Checked = Convert.ToString(key.GetValue(Resources.Strings.mM(), Resources.Strings.gX())).ToLower() == Resources.Strings.gb();
                        return;
                    }
                }
            }
            catch
            {
            }
            valueBox1.Text = Resources.Strings.FD();
            valueBox2.Text = Resources.Strings.mj();
            valueBox3.Text = Resources.Strings.mk();
            valueBox4.Text = Resources.Strings.ml();
            optionCheck.Checked = true;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it. The four texts are trimmed, and every value,
        /// the option included, is stored as a registry string, with one resource string for
        /// checked and another for unchecked. Any failure is swallowed, so a failed write gives no
        /// feedback.
        /// </summary>
        void SaveSettings()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()))
                {
                    key.SetValue(Resources.Strings.mi(), valueBox1.Text.Trim(), RegistryValueKind.String);
                    key.SetValue(Resources.Strings.mJ(), valueBox2.Text.Trim(), RegistryValueKind.String);
                    key.SetValue(Resources.Strings.mK(), valueBox3.Text.Trim(), RegistryValueKind.String);
                    key.SetValue(Resources.Strings.mL(), valueBox4.Text.Trim(), RegistryValueKind.String);
                    key.SetValue(Resources.Strings.mM(), optionCheck.Checked ? Resources.Strings.gX() : Resources.Strings.gB(), RegistryValueKind.String);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves before sending, so the values are in the registry when the command runs. The form
        /// closes before the command is queued. With no active document nothing is sent, but the
        /// values are still saved. The flags activate the document, skip wrapping up an inactive
        /// document and suppress echo of the command.
        /// </summary>
        void OnRunClick(object sender, EventArgs e)
        {
            SaveSettings();
            Close();
            Autodesk.AutoCAD.ApplicationServices.Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (document != null)
            {
                document.SendStringToExecute(Resources.Strings.mm(), true, false, false);
            }
        }

        void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
