/*
 * Settings dialog of the AutoLeaders connect commands (ConnectorTools.ConnectBlocksOrthogonal and
 * ConnectBlocksToPoint). It edits the four values those commands read under the per-user key
 * "Software\VB and VBA Program Settings\MyMacro\Settings", with the same value names and defaults:
 * route type, route length, dynamic length and shortest-path sorting. Save writes them as strings
 * and closes; Close only dismisses the dialog.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace App
{
    public class SettingsForm5 : Form
    {
        const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";

        ComboBox routeTypeBox;
        TextBox lengthBox;
        CheckBox dynamicLengthCheck;
        CheckBox sortCheck;
        Button saveButton;
        Button closeButton;

        /// <summary>
        /// Opens a new dialog modally through the host; any failure is swallowed.
        /// </summary>
        public static new void ShowDialog()
        {
            try
            {
                using (SettingsForm5 form = new SettingsForm5()) Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(form);
            }
            catch
            {
            }
        }

        public SettingsForm5()
        {
            InitializeLayout();
            // Must follow InitializeLayout, which creates the controls LoadSettings fills.
            LoadSettings();
        }

        void InitializeLayout()
        {
            BlockInsertForm.SetUpDialog(this, Resources.Strings.LeaderSettingsTitle, Resources.Strings.LeaderSettingsSubtitle, 290);

            // Rows start at y = 80, below the header, 36 pixels apart.
            int top = 80;
            Label routeLabel = new Label(); routeLabel.Text = Resources.Strings.LeaderRouteTypeLabel; routeLabel.Bounds = new Rectangle(20, top + 3, 140, 24); Controls.Add(routeLabel);
            // The two route types ConnectorTools tells apart: "Dış" anchors at insertion points,
            // anything else at block centres.
            routeTypeBox = new ComboBox(); routeTypeBox.DropDownStyle = ComboBoxStyle.DropDownList; routeTypeBox.Items.AddRange(new object[] { "Sağ", "Dış" }); routeTypeBox.Bounds = new Rectangle(165, top, 220, 26); Controls.Add(routeTypeBox);
            top += 36;
            Label lengthLabel = new Label(); lengthLabel.Text = Resources.Strings.LeaderRouteLengthLabel; lengthLabel.Bounds = new Rectangle(20, top + 3, 140, 24); Controls.Add(lengthLabel);
            lengthBox = new TextBox(); lengthBox.Bounds = new Rectangle(165, top, 220, 26); Controls.Add(lengthBox);
            top += 38;
            dynamicLengthCheck = new CheckBox(); dynamicLengthCheck.Text = Resources.Strings.LeaderDynamicLengthText; dynamicLengthCheck.Bounds = new Rectangle(20, top, 365, 24); Controls.Add(dynamicLengthCheck);
            top += 32;
            sortCheck = new CheckBox(); sortCheck.Text = Resources.Strings.LeaderSortText; sortCheck.Bounds = new Rectangle(20, top, 365, 24); Controls.Add(sortCheck);
            top += 42;
            saveButton = new Button(); saveButton.Text = Resources.Strings.SaveButtonText; saveButton.UseMnemonic = false; saveButton.Bounds = new Rectangle(125, top, 150, 36); saveButton.Click += OnSaveClick; Controls.Add(saveButton);
            closeButton = new Button(); closeButton.Text = Resources.Strings.Jw(); closeButton.Bounds = new Rectangle(285, top, 100, 36); closeButton.Click += OnCloseClick; Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Reads the values with ConnectorTools' defaults: "Sağ", 200, dynamic length off, sorting
        /// on. A stored route type that is not in the list selects the first; a missing key or a
        /// read error leaves the defaults.
        /// </summary>
        void LoadSettings()
        {
            string routeType = "Sağ", length = "200", dynamicLength = "False", sort = "True";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath))
                {
                    if (key != null)
                    {
                        routeType = Convert.ToString(key.GetValue("YönlendirmeTipi", routeType));
                        length = Convert.ToString(key.GetValue("YönlendirmeUzunluğu", length));
                        dynamicLength = Convert.ToString(key.GetValue("DinamikUzunluk", dynamicLength));
                        sort = Convert.ToString(key.GetValue("Sıralama", sort));
                    }
                }
            }
            catch
            {
            }
            routeTypeBox.SelectedItem = routeType;
            if (routeTypeBox.SelectedIndex < 0) routeTypeBox.SelectedIndex = 0;
            lengthBox.Text = length;
            dynamicLengthCheck.Checked = dynamicLength.ToLower() == "true";
            sortCheck.Checked = sort.ToLower() == "true";
        }

        /// <summary>
        /// The length must be a positive number, since ConnectorTools converts it and a failed
        /// conversion would drop the flags read after it; otherwise a warning is shown and nothing
        /// is saved. Values are stored as strings, flags as "True" or "False"; write failures are
        /// swallowed.
        /// </summary>
        void OnSaveClick(object sender, EventArgs e)
        {
            double length;
            if (!double.TryParse(lengthBox.Text.Trim(), out length) || length <= 0)
            {
                MessageBoxHelper.Show(Resources.Strings.LeaderLengthInvalidText, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKeyPath))
                {
                    key.SetValue("YönlendirmeTipi", routeTypeBox.SelectedItem.ToString(), RegistryValueKind.String);
                    key.SetValue("YönlendirmeUzunluğu", length.ToString(CultureInfo.CurrentCulture), RegistryValueKind.String);
                    key.SetValue("DinamikUzunluk", dynamicLengthCheck.Checked ? "True" : "False", RegistryValueKind.String);
                    key.SetValue("Sıralama", sortCheck.Checked ? "True" : "False", RegistryValueKind.String);
                }
            }
            catch
            {
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
