/*
 * A modeless dialog shows one checkbox, restores it from a subkey under HKEY_CURRENT_USER, and
 * writes it back as a string when Save is clicked, then closes. Every failure, whether in showing,
 * reading or writing, is swallowed without a message. Reading falls back to a checked box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// 启动选项窗口：单个选项保存在当前用户注册表。
    /// </summary>
    public class StartupOptionsForm : Form
    {
        /// <summary>用户设置所在的注册表路径。</summary>
        private const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";

        /// <summary>启动选项复选框。</summary>
        private CheckBox optionCheckBox;

        /// <summary>保存并关闭按钮。</summary>
        private Button saveButton;

        /// <summary>关闭窗口按钮。</summary>
        private Button closeButton;

        /// <summary>
        /// 非阻塞显示启动选项窗口。
        /// </summary>
        public static void ShowModeless()
        {
            // Unlike the other dialogs, a failure here shows no message; the form simply does not
            // appear.
            try
            {
                var form = new StartupOptionsForm();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;

                try
                {
                    // Falls back to a plain Show plus BringToFront when AutoCAD's modeless display
                    // throws.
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

        /// <summary>
        /// 初始化窗口并读取已保存的选项。
        /// </summary>
        public StartupOptionsForm()
        {
            // LoadSettings sets optionCheckBox, so the controls must exist first.
            InitializeComponent();
            LoadSettings();
        }

        /// <summary>
        /// 初始化 AutoCAD 原生样式窗口和控件。
        /// </summary>
        private void InitializeComponent()
        {
            Text = Resources.Strings.jj();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(410, 195);

            FormTheme.CreateHeaderPanel(this, Resources.Strings.jK(), Resources.Strings.jk(), Resources.Strings.JS(), 64);

            var panel = new Panel
            {
                Location = new Point(16, 78),
                Size = new Size(378, 52),
                BackColor = FormTheme.ControlBackColor,
                BorderStyle = BorderStyle.FixedSingle
            };

            optionCheckBox = new CheckBox
            {
                Text = Resources.Strings.jL(),
                Checked = true,
                Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Regular),
                ForeColor = Color.White,
                Bounds = new Rectangle(14, 14, 350, 24)
            };
            panel.Controls.Add(optionCheckBox);
            Controls.Add(panel);

            int top = 144;
            saveButton = new Button
            {
                Text = Resources.Strings.jl(),
                Bounds = new Rectangle(148, top, 130, 36)
            };
            saveButton.Click += delegate { SaveSettings(); Close(); };
            Controls.Add(saveButton);

            closeButton = new Button
            {
                Text = Resources.Strings.Jw(),
                Bounds = new Rectangle(288, top, 106, 36)
            };
            closeButton.Click += delegate { Close(); };
            Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// 从当前用户注册表读取选项；读取失败或未保存时默认勾选。
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (key != null)
                    {
                        // Convert.ToString turns a null value into an empty string before ToLower,
                        // and a missing value falls back to gX(). The return skips the reset
                        // below, so the stored choice stands.
                        optionCheckBox.Checked = Convert.ToString(key.GetValue(Resources.Strings.jM(), Resources.Strings.gX())).ToLower() == Resources.Strings.gb();
                        return;
                    }
                }
            }
            catch
            {
            }

            // Reached when the key is absent or reading throws; the box ends up checked.
            optionCheckBox.Checked = true;
        }

        /// <summary>
        /// 将选项保存到当前用户注册表。
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Any exception from opening or writing lands in the empty catch, so the choice is
                // simply not kept.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()))
                {
                    // Stored explicitly as a string using the same gX()/gB() pair as the other
                    // dialog; LoadSettings reads it back by comparing with gb().
                    key.SetValue(Resources.Strings.jM(), optionCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB(), Microsoft.Win32.RegistryValueKind.String);
                }
            }
            catch
            {
            }
        }
    }
}
