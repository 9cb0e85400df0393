using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace App
{
    public partial class MainForm : Form
    {
        private const int EmSetCueBanner = 5377;
        public const string GroupUrl = "https://chat.example/g/support-group";
        public const string ContactUrl = "https://chat.example/contact";
        public const string BankCode = "MB";
        public const string AccountNumber = "0000000000";
        public const string AccountName = "LE VAN BINH";

        private Panel headerPanel, leftPanel, statusPanel, machineIdPanel, rightPanel, footerPanel;
        private Label headerBadgeLabel, headerTitleLabel, headerSubtitleLabel;
        private Label statusIconLabel, statusTitleLabel, statusDetailLabel, machineIdCaptionLabel;
        private TextBox machineIdTextBox;
        private Button copyMachineIdButton;
        private ComboBox profileComboBox;
        private Button updateButton;
        private GroupBox planGroupBox;
        private RadioButton plan1RadioButton, plan2RadioButton, plan3RadioButton, plan4RadioButton;
        private GroupBox userGroupBox;
        private Label userNameCaptionLabel, contactCaptionLabel;
        private TextBox userNameTextBox, contactTextBox;
        private Label promoCaptionLabel, promoHintLabel;
        private TextBox promoCodeTextBox;
        private GroupBox activationGroupBox;
        private Label transactionCaptionLabel, orderIdCaptionLabel, licenseKeyCaptionLabel;
        private TextBox transactionCodeTextBox, orderIdTextBox, licenseKeyTextBox;
        private Button verifyOrderButton, pasteKeyButton, activateKeyButton;
        private GroupBox actionsGroupBox;
        private Button checkPaymentButton, registerButton, paymentButton, groupButton, contactButton;
        private Label actionsHintLabel;
        private GroupBox paymentGroupBox;
        private PictureBox qrPictureBox;
        private Label qrStatusLabel, bankNameLabel, accountNumberLabel, accountHolderLabel, amountLabel, memoLabel, resultLabel, footerLabel;
        private Button copyAccountButton, copyMemoButton;

        private string selectedPlan = Resources.Strings.F();
        private int selectedAmount = 1000000;
        private string orderId = Resources.Strings.E();
        private string paymentMemo = Resources.Strings.E();
        private Timer pollTimer;
        private bool isPolling = false;
        private string currentQrRequestId = Resources.Strings.E();
        private bool completed = false;

        // Cache of payment images by plan, amount and memo
        private static Dictionary<string, Bitmap> qrCache = new Dictionary<string, Bitmap>();

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

        public static void SetCueBanner(TextBox textBox, string bannerText)
        {
            if (textBox == null) return;
            if (textBox.IsHandleCreated) SendMessage(textBox.Handle, EmSetCueBanner, 1, bannerText);
            else textBox.HandleCreated += (x, y) => { try { SendMessage(textBox.Handle, EmSetCueBanner, 1, bannerText); } catch { } };
        }

        public static void SaveRegistryValues(string order, string plan, long amount)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Resources.Strings.A()))
                {
                    if (key != null)
                    {
                        if (!string.IsNullOrEmpty(order)) key.SetValue(Resources.Strings.a(), order);
                        if (!string.IsNullOrEmpty(plan)) key.SetValue(Resources.Strings.B(), plan);
                        if (amount > 0L) key.SetValue(Resources.Strings.b(), amount.ToString(Resources.Strings.C()) + Resources.Strings.c());
                        key.SetValue(Resources.Strings.D(), DateTime.Now.ToString(Resources.Strings.d()));
                    }
                }
            }
            catch { }
        }

        public static void LoadRegistryValues(out string order, out string plan, out string time)
        {
            order = Resources.Strings.E();
            plan = Resources.Strings.E();
            time = Resources.Strings.E();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Resources.Strings.A(), false))
                {
                    if (key != null)
                    {
                        object orderValue = key.GetValue(Resources.Strings.a());
                        if (orderValue != null) order = orderValue.ToString();
                        object planValue = key.GetValue(Resources.Strings.B());
                        if (planValue != null) plan = planValue.ToString();
                        object timeValue = key.GetValue(Resources.Strings.D());
                        if (timeValue != null) time = timeValue.ToString();
                    }
                }
            }
            catch { }
        }

        public bool IsCompleted
        {
            get { return completed; }
            private set { completed = value; }
        }

        public static Image LoadPlaceholderImage()
        {
            try
            {
                string folder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string file = Path.Combine(folder, Resources.Strings.e());
                if (File.Exists(file))
                {
                    byte[] data = File.ReadAllBytes(file);
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        using (Bitmap bitmap = new Bitmap(stream))
                        {
                            return new Bitmap(bitmap);
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        public MainForm()
        {
            this.BuildLayout();
            this.LoadMachineId();
            this.RefreshLicenseStatus();
            this.StartPolling();
            this.Shown += new EventHandler(this.OnShown);
            this.UpdatePaymentInfo();
        }

        private void BuildLayout()
        {
            Text = Resources.Strings.f();
            Size = new Size(1120, 800);
            MinimumSize = new Size(1060, 740);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = true;
            BackColor = Color.FromArgb(248, 250, 252);
            DoubleBuffered = true;
            Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Regular);
            FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            Resize += new EventHandler(this.OnFormResize);

            headerPanel = new Panel { Dock = DockStyle.Top, Height = 85, BackColor = Color.FromArgb(15, 23, 42) };
            headerBadgeLabel = new Label { Text = Resources.Strings.g(), Font = new Font(Resources.Strings.G(), 7.5f, FontStyle.Bold), ForeColor = Color.FromArgb(56, 189, 248), BackColor = Color.FromArgb(30, 41, 59), Location = new Point(20, 10), Padding = new Padding(6, 2, 6, 2), AutoSize = true };
            headerTitleLabel = new Label { Text = Resources.Strings.H(), Font = new Font(Resources.Strings.G(), 13f, FontStyle.Bold), ForeColor = Color.White, Location = new Point(20, 32), AutoSize = true };
            headerSubtitleLabel = new Label { Text = Resources.Strings.h(), Font = new Font(Resources.Strings.G(), 9f, FontStyle.Italic), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(21, 58), AutoSize = true };
            headerPanel.Controls.Add(headerBadgeLabel); headerPanel.Controls.Add(headerTitleLabel); headerPanel.Controls.Add(headerSubtitleLabel);
            Controls.Add(headerPanel);

            leftPanel = new Panel { Location = new Point(20, 95), Size = new Size(520, 620) };
            statusPanel = new Panel { Location = new Point(0, 0), Size = new Size(520, 64), BackColor = Color.FromArgb(241, 245, 249), BorderStyle = BorderStyle.FixedSingle };
            statusIconLabel = new Label { Text = Resources.Strings.I(), Font = new Font(Resources.Strings.G(), 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129), Location = new Point(10, 15), Size = new Size(45, 35), TextAlign = ContentAlignment.MiddleCenter };
            statusTitleLabel = new Label { Text = Resources.Strings.i(), Font = new Font(Resources.Strings.G(), 11f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(60, 10), AutoSize = true };
            statusDetailLabel = new Label { Text = Resources.Strings.J(), Font = new Font(Resources.Strings.G(), 9f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(62, 35), AutoSize = true };
            statusPanel.Controls.Add(statusIconLabel); statusPanel.Controls.Add(statusTitleLabel); statusPanel.Controls.Add(statusDetailLabel);
            leftPanel.Controls.Add(statusPanel);

            machineIdCaptionLabel = new Label { Text = Resources.Strings.j(), Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85), Location = new Point(0, 69), Size = new Size(400, 18), AutoSize = false };
            leftPanel.Controls.Add(machineIdCaptionLabel);

            profileComboBox = new ComboBox { Location = new Point(0, 92), Size = new Size(245, 28), DropDownWidth = 380, DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), BackColor = Color.White, ForeColor = Color.FromArgb(15, 23, 42) };
            try
            {
                List<StorageItem> profiles = LicenseManager.GetMachineDrives();
                if (profiles != null && profiles.Count > 0)
                {
                    foreach (StorageItem profile in profiles) profileComboBox.Items.Add(profile);
                    profileComboBox.SelectedIndex = 0;
                }
            }
            catch { }
            profileComboBox.SelectedIndexChanged += new EventHandler(this.OnProfileChanged);
            leftPanel.Controls.Add(profileComboBox);

            machineIdPanel = new Panel { Location = new Point(253, 92), Size = new Size(167, 28), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            machineIdTextBox = new TextBox { Location = new Point(6, 4), Size = new Size(155, 20), ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = Color.White, Font = new Font(Resources.Strings.K(), 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) };
            machineIdPanel.Controls.Add(machineIdTextBox);
            leftPanel.Controls.Add(machineIdPanel);

            copyMachineIdButton = new Button { Text = Resources.Strings.k(), Location = new Point(428, 92), Size = new Size(92, 28), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(56, 189, 248), Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            copyMachineIdButton.FlatAppearance.BorderColor = Color.FromArgb(56, 189, 248);
            copyMachineIdButton.Click += new EventHandler(this.OnCopyMachineIdClick);
            leftPanel.Controls.Add(copyMachineIdButton);

            userGroupBox = new GroupBox { Text = Resources.Strings.L(), Location = new Point(0, 126), Size = new Size(520, 76), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199) };
            userNameCaptionLabel = new Label { Text = Resources.Strings.l(), Location = new Point(14, 20), AutoSize = true, Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            userNameTextBox = new TextBox { Location = new Point(14, 42), Size = new Size(235, 24), Font = new Font(Resources.Strings.G(), 9.5f) };
            contactCaptionLabel = new Label { Text = Resources.Strings.M(), Location = new Point(265, 20), AutoSize = true, Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            contactTextBox = new TextBox { Location = new Point(265, 42), Size = new Size(235, 24), Font = new Font(Resources.Strings.G(), 9.5f) };
            userGroupBox.Controls.Add(userNameCaptionLabel); userGroupBox.Controls.Add(userNameTextBox); userGroupBox.Controls.Add(contactCaptionLabel); userGroupBox.Controls.Add(contactTextBox);
            SetCueBanner(userNameTextBox, Resources.Strings.m());
            SetCueBanner(contactTextBox, Resources.Strings.N());
            leftPanel.Controls.Add(userGroupBox);

            planGroupBox = new GroupBox { Text = Resources.Strings.n(), Location = new Point(0, 208), Size = new Size(520, 168), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199) };
            plan1RadioButton = new RadioButton { Text = Resources.Strings.O(), Location = new Point(18, 20), AutoSize = true, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            plan2RadioButton = new RadioButton { Text = Resources.Strings.o(), Location = new Point(18, 44), AutoSize = true, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129), Checked = true };
            plan3RadioButton = new RadioButton { Text = Resources.Strings.P(), Location = new Point(18, 68), AutoSize = true, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            plan4RadioButton = new RadioButton { Text = Resources.Strings.p(), Location = new Point(18, 92), AutoSize = true, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            plan1RadioButton.CheckedChanged += new EventHandler(this.OnPlanCheckedChanged);
            plan2RadioButton.CheckedChanged += new EventHandler(this.OnPlanCheckedChanged);
            plan3RadioButton.CheckedChanged += new EventHandler(this.OnPlanCheckedChanged);
            plan4RadioButton.CheckedChanged += new EventHandler(this.OnPlanCheckedChanged);
            promoCaptionLabel = new Label { Text = Resources.Strings.Q(), Location = new Point(18, 86), AutoSize = true, Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold), ForeColor = Color.FromArgb(71, 85, 105) };
            promoCodeTextBox = new TextBox { Location = new Point(18, 108), Size = new Size(210, 24), Font = new Font(Resources.Strings.K(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199) };
            promoCodeTextBox.TextChanged += new EventHandler(this.OnPromoCodeChanged);
            promoHintLabel = new Label { Text = Resources.Strings.q(), Location = new Point(18, 138), AutoSize = true, Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Italic), ForeColor = Color.FromArgb(100, 116, 139) };
            planGroupBox.Controls.Add(plan1RadioButton); planGroupBox.Controls.Add(plan2RadioButton); planGroupBox.Controls.Add(plan3RadioButton); planGroupBox.Controls.Add(plan4RadioButton); planGroupBox.Controls.Add(promoCaptionLabel); planGroupBox.Controls.Add(promoCodeTextBox); planGroupBox.Controls.Add(promoHintLabel);
            leftPanel.Controls.Add(planGroupBox);

            activationGroupBox = new GroupBox { Text = Resources.Strings.R(), Location = new Point(0, 382), Size = new Size(520, 135), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(71, 85, 105) };
            transactionCaptionLabel = new Label { Text = Resources.Strings.r(), Location = new Point(14, 20), AutoSize = true, Font = new Font(Resources.Strings.G(), 8f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            transactionCodeTextBox = new TextBox { Location = new Point(14, 40), Size = new Size(130, 24), Font = new Font(Resources.Strings.K(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199) };
            orderIdCaptionLabel = new Label { Text = Resources.Strings.S(), Location = new Point(152, 20), AutoSize = true, Font = new Font(Resources.Strings.G(), 8f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            orderIdTextBox = new TextBox { Location = new Point(152, 40), Size = new Size(185, 24), Font = new Font(Resources.Strings.K(), 9f), ForeColor = Color.FromArgb(217, 119, 6) };
            SetCueBanner(transactionCodeTextBox, Resources.Strings.s());
            SetCueBanner(orderIdTextBox, Resources.Strings.T());
            verifyOrderButton = new Button { Text = Resources.Strings.t(), Location = new Point(345, 38), Size = new Size(160, 28), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(56, 189, 248), Font = new Font(Resources.Strings.G(), 8f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            verifyOrderButton.FlatAppearance.BorderColor = Color.FromArgb(56, 189, 248);
            verifyOrderButton.Click += new EventHandler(this.OnVerifyOrderClick);
            licenseKeyCaptionLabel = new Label { Text = Resources.Strings.U(), Location = new Point(14, 70), AutoSize = true, Font = new Font(Resources.Strings.G(), 8f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            licenseKeyTextBox = new TextBox { Location = new Point(14, 92), Size = new Size(245, 24), Font = new Font(Resources.Strings.K(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199) };
            SetCueBanner(licenseKeyTextBox, Resources.Strings.u());
            pasteKeyButton = new Button { Text = Resources.Strings.V(), Location = new Point(267, 90), Size = new Size(70, 28), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(56, 189, 248), FlatStyle = FlatStyle.Flat, Font = new Font(Resources.Strings.G(), 8f, FontStyle.Bold), Cursor = Cursors.Hand };
            pasteKeyButton.FlatAppearance.BorderColor = Color.FromArgb(56, 189, 248);
            pasteKeyButton.Click += new EventHandler(this.OnPasteKeyClick);
            activateKeyButton = new Button { Text = Resources.Strings.v(), Location = new Point(345, 90), Size = new Size(160, 28), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(56, 189, 248), Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            activateKeyButton.FlatAppearance.BorderColor = Color.FromArgb(56, 189, 248);
            activateKeyButton.Click += new EventHandler(this.OnActivateKeyClick);
            activationGroupBox.Controls.Add(transactionCaptionLabel); activationGroupBox.Controls.Add(transactionCodeTextBox); activationGroupBox.Controls.Add(orderIdCaptionLabel); activationGroupBox.Controls.Add(orderIdTextBox); activationGroupBox.Controls.Add(verifyOrderButton);
            activationGroupBox.Controls.Add(licenseKeyCaptionLabel); activationGroupBox.Controls.Add(licenseKeyTextBox); activationGroupBox.Controls.Add(pasteKeyButton); activationGroupBox.Controls.Add(activateKeyButton);
            leftPanel.Controls.Add(activationGroupBox);

            actionsGroupBox = new GroupBox { Text = Resources.Strings.W(), Location = new Point(0, 523), Size = new Size(520, 95), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199) };
            Color c1 = Color.FromArgb(15, 23, 42), c2 = Color.FromArgb(56, 189, 248), c3 = Color.FromArgb(56, 189, 248);
            Font btnF = new Font(Resources.Strings.G(), 8f, FontStyle.Bold);
            checkPaymentButton = new Button { Text = Resources.Strings.w(), Location = new Point(14, 22), Size = new Size(158, 32), BackColor = c1, ForeColor = c2, Font = btnF, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            checkPaymentButton.FlatAppearance.BorderColor = c3; checkPaymentButton.Click += new EventHandler(this.OnCheckPaymentClick);
            registerButton = new Button { Text = Resources.Strings.X(), Location = new Point(180, 22), Size = new Size(158, 32), BackColor = c1, ForeColor = c2, Font = btnF, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            registerButton.FlatAppearance.BorderColor = c3; registerButton.Click += new EventHandler(this.OnRegisterClick);
            paymentButton = new Button { Text = Resources.Strings.x(), Location = new Point(346, 22), Size = new Size(160, 32), BackColor = c1, ForeColor = c2, Font = btnF, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            paymentButton.FlatAppearance.BorderColor = c3; paymentButton.Click += new EventHandler(this.OnPaymentClick);
            groupButton = new Button { Text = Resources.Strings.Y(), Location = new Point(14, 58), Size = new Size(158, 32), BackColor = c1, ForeColor = c2, Font = btnF, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            groupButton.FlatAppearance.BorderColor = c3; groupButton.Click += new EventHandler(OnGroupClick);
            contactButton = new Button { Text = Resources.Strings.y(), Location = new Point(180, 58), Size = new Size(158, 32), BackColor = c1, ForeColor = c2, Font = btnF, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            contactButton.FlatAppearance.BorderColor = c3; contactButton.Click += new EventHandler(this.OnContactClick);
            updateButton = new Button { Text = Resources.Strings.Z(), Location = new Point(346, 58), Size = new Size(160, 32), BackColor = c1, ForeColor = c2, Font = btnF, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            updateButton.FlatAppearance.BorderColor = c3; updateButton.Click += new EventHandler(this.OnUpdateClick);
            actionsHintLabel = new Label { Text = Resources.Strings.z(), Location = new Point(14, 112), Size = new Size(500, 22), Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Italic), ForeColor = Color.FromArgb(100, 116, 139), TextAlign = ContentAlignment.MiddleCenter };
            actionsGroupBox.Controls.Add(checkPaymentButton); actionsGroupBox.Controls.Add(registerButton); actionsGroupBox.Controls.Add(paymentButton);
            actionsGroupBox.Controls.Add(groupButton); actionsGroupBox.Controls.Add(contactButton); actionsGroupBox.Controls.Add(updateButton);
            actionsGroupBox.Controls.Add(actionsHintLabel);
            Controls.Add(leftPanel);

            rightPanel = new Panel { Location = new Point(568, 97), Size = new Size(528, 620), BackColor = Color.Transparent };
            Controls.Add(rightPanel);

            paymentGroupBox = new GroupBox { Text = Resources.Strings.aA(), Dock = DockStyle.None, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), BackColor = Color.White };
            rightPanel.Controls.Add(paymentGroupBox);
            rightPanel.Controls.Add(actionsGroupBox);
            actionsGroupBox.BringToFront();

            qrPictureBox = new PictureBox { Location = new Point(80, 28), Size = new Size(360, 360), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
            paymentGroupBox.Controls.Add(qrPictureBox);

            qrStatusLabel = new Label { Text = Resources.Strings.aa(), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Resources.Strings.G(), 11f, FontStyle.Italic), ForeColor = Color.FromArgb(100, 116, 139), Visible = false };
            qrPictureBox.Controls.Add(qrStatusLabel);

            bankNameLabel = new Label { Text = Resources.Strings.aB(), Location = new Point(25, 396), AutoSize = true, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199) };
            paymentGroupBox.Controls.Add(bankNameLabel);
            accountNumberLabel = new Label { Text = Resources.Strings.ab(), Location = new Point(25, 424), AutoSize = true, Font = new Font(Resources.Strings.G(), 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) };
            paymentGroupBox.Controls.Add(accountNumberLabel);
            copyAccountButton = new Button { Text = Resources.Strings.aC(), Location = new Point(410, 421), Size = new Size(95, 26), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(56, 189, 248), Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            copyAccountButton.FlatAppearance.BorderColor = Color.FromArgb(56, 189, 248); copyAccountButton.Click += new EventHandler(this.OnCopyAccountClick);
            paymentGroupBox.Controls.Add(copyAccountButton);
            accountHolderLabel = new Label { Text = Resources.Strings.ac(), Location = new Point(25, 452), AutoSize = true, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
            paymentGroupBox.Controls.Add(accountHolderLabel);

            amountLabel = new Label { Text = Resources.Strings.aD(), Location = new Point(25, 478), AutoSize = true, Font = new Font(Resources.Strings.G(), 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129) };
            paymentGroupBox.Controls.Add(amountLabel);
            memoLabel = new Label { Text = Resources.Strings.ad(), Location = new Point(25, 506), AutoSize = true, Font = new Font(Resources.Strings.G(), 10f, FontStyle.Bold), ForeColor = Color.FromArgb(217, 119, 6) };
            paymentGroupBox.Controls.Add(memoLabel);
            copyMemoButton = new Button { Text = Resources.Strings.aE(), Location = new Point(400, 503), Size = new Size(105, 26), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(56, 189, 248), Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            copyMemoButton.FlatAppearance.BorderColor = Color.FromArgb(56, 189, 248); copyMemoButton.Click += new EventHandler(this.OnCopyMemoClick);
            paymentGroupBox.Controls.Add(copyMemoButton);
            resultLabel = new Label { Text = Resources.Strings.ae(), Location = new Point(25, 542), Size = new Size(480, 42), TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129) };
            paymentGroupBox.Controls.Add(resultLabel);

            footerPanel = new Panel { Dock = DockStyle.Bottom, Height = 36, BackColor = Color.FromArgb(226, 232, 240) };
            footerLabel = new Label { Text = Resources.Strings.aF(), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(30, 41, 59), Padding = new Padding(16, 0, 0, 0) };
            footerPanel.Controls.Add(footerLabel);
            Controls.Add(footerPanel);

            this.ArrangeLayout();
        }

        private void OnFormResize(object sender, EventArgs e) { this.ArrangeLayout(); }

        private void ArrangeLayout()
        {
            try
            {
                int clientWidth = ClientSize.Width, clientHeight = ClientSize.Height;
                if (clientWidth < 900 || clientHeight < 600) return;
                int margin = 20, contentTop = headerPanel.Height + 12, contentBottom = clientHeight - footerPanel.Height - 12;
                int contentHeight = contentBottom - contentTop;
                if (contentHeight < 580) contentHeight = 580;
                int gap = 18;
                int usable = clientWidth - margin * 2 - gap;
                int leftWidth = (int)(usable * 0.49f);
                int rightWidth = usable - leftWidth;

                this.SuspendLayout();
                leftPanel.Location = new Point(margin, contentTop); leftPanel.Size = new Size(leftWidth, contentHeight);
                statusPanel.Location = new Point(0, 0); statusPanel.Size = new Size(leftWidth, 64);
                machineIdCaptionLabel.Location = new Point(2, 69); machineIdCaptionLabel.Size = new Size(leftWidth, 18); machineIdCaptionLabel.AutoSize = false; machineIdCaptionLabel.SendToBack();
                int inner = 10, usableInner = leftWidth - inner * 2;
                int cellW = usableInner / 3;
                int col1W = cellW, col2W = cellW, col3W = cellW;

                if (profileComboBox != null) { profileComboBox.Location = new Point(0, 94); profileComboBox.Size = new Size(col1W, 28); profileComboBox.DropDownWidth = 380; profileComboBox.BringToFront(); }
                if (machineIdPanel != null) { machineIdPanel.Location = new Point(profileComboBox != null ? profileComboBox.Right + inner : 0, 94); machineIdPanel.Size = new Size(col3W, 28); machineIdPanel.BringToFront(); }
                machineIdTextBox.Location = new Point(6, 4); machineIdTextBox.Size = new Size(col3W > 12 ? col3W - 12 : col3W, 20);
                copyMachineIdButton.Location = new Point(leftWidth - col2W, 94); copyMachineIdButton.Size = new Size(col2W, 28); copyMachineIdButton.BringToFront();

                userGroupBox.Location = new Point(0, 132); userGroupBox.Size = new Size(leftWidth, 60);
                if (userNameCaptionLabel != null) userNameCaptionLabel.Visible = false; if (contactCaptionLabel != null) contactCaptionLabel.Visible = false;
                int tbW = (userGroupBox.Width - 36) / 2;
                userNameTextBox.Location = new Point(14, 22); userNameTextBox.Size = new Size(tbW, 26);
                contactTextBox.Location = new Point(14 + tbW + 8, 22); contactTextBox.Size = new Size(userGroupBox.Width - contactTextBox.Left - 14, 26);

                planGroupBox.Location = new Point(0, 202); planGroupBox.Size = new Size(leftWidth, 202);
                plan1RadioButton.Location = new Point(18, 22); plan2RadioButton.Location = new Point(18, 48);
                plan3RadioButton.Location = new Point(18, 74); plan4RadioButton.Location = new Point(18, 100);
                if (promoCaptionLabel != null) promoCaptionLabel.Visible = false;
                promoCodeTextBox.Location = new Point(18, 130); promoCodeTextBox.Size = new Size(leftWidth - 36, 26);
                promoHintLabel.Location = new Point(18, 162); promoHintLabel.Size = new Size(leftWidth - 36, 20);

                activationGroupBox.Location = new Point(0, 414); activationGroupBox.Size = new Size(leftWidth, 164);
                if (transactionCaptionLabel != null) transactionCaptionLabel.Visible = false; if (orderIdCaptionLabel != null) orderIdCaptionLabel.Visible = false; if (licenseKeyCaptionLabel != null) licenseKeyCaptionLabel.Visible = false;
                int btnW = 150, verifyW = 80;
                int contentW = activationGroupBox.Width - 28, innerGap = 8;
                int bottomW = contentW - btnW - innerGap;
                int verifyAreaW = bottomW - verifyW - innerGap;
                int colW = (bottomW - innerGap) / 2;
                int colW2 = bottomW - innerGap - colW;
                transactionCodeTextBox.Location = new Point(14, 26); transactionCodeTextBox.Size = new Size(colW, 28);
                orderIdTextBox.Location = new Point(14 + colW + innerGap, 26); orderIdTextBox.Size = new Size(colW2, 28);
                verifyOrderButton.Location = new Point(activationGroupBox.Width - 14 - btnW, 26); verifyOrderButton.Size = new Size(btnW, 28);
                pasteKeyButton.Location = new Point(14, 76); pasteKeyButton.Size = new Size(verifyW, 28); pasteKeyButton.Text = Resources.Strings.V();
                licenseKeyTextBox.Location = new Point(14 + verifyW + innerGap, 76); licenseKeyTextBox.Size = new Size(verifyAreaW, 28);
                activateKeyButton.Location = new Point(activationGroupBox.Width - 14 - btnW, 76); activateKeyButton.Size = new Size(btnW, 28); activateKeyButton.Text = Resources.Strings.v();

                rightPanel.Location = new Point(margin + leftWidth + gap, contentTop);
                rightPanel.Size = new Size(rightWidth, contentHeight);
                paymentGroupBox.Location = new Point(0, 0); paymentGroupBox.Size = new Size(rightWidth, 404);

                int imgSize = Math.Min(rightWidth - 80, 215);
                qrPictureBox.Size = new Size(imgSize, imgSize); qrPictureBox.Location = new Point((rightWidth - imgSize) / 2, 20);
                qrStatusLabel.Location = new Point(15, qrPictureBox.Top + imgSize / 2 - 20); qrStatusLabel.Size = new Size(rightWidth - 30, 40);

                int rowX = 20, rowW = rightWidth - rowX * 2, btnW2 = 110, gapBtn = 10, labelW = rowW - btnW2 - gapBtn;
                int labelY = qrPictureBox.Bottom + 6;
                bankNameLabel.Location = new Point(rowX, labelY); bankNameLabel.Size = new Size(rowW, 20);
                labelY += 22;
                accountNumberLabel.Location = new Point(rowX, labelY + 2); accountNumberLabel.Size = new Size(labelW, 24);
                copyAccountButton.Location = new Point(rightWidth - rowX - btnW2, labelY); copyAccountButton.Size = new Size(btnW2, 26);
                labelY += 28;

                accountHolderLabel.Location = new Point(rowX, labelY); accountHolderLabel.Size = new Size(rowW, 20);
                labelY += 22;
                amountLabel.Location = new Point(rowX, labelY); amountLabel.Size = new Size(rowW, 22);
                labelY += 24;
                memoLabel.Location = new Point(rowX, labelY + 2); memoLabel.Size = new Size(labelW, 24);
                copyMemoButton.Location = new Point(rightWidth - rowX - btnW2, labelY); copyMemoButton.Size = new Size(btnW2, 26);
                labelY += 28;
                resultLabel.Location = new Point(14, labelY); resultLabel.Size = new Size(rightWidth - 28, 34);
                resultLabel.Font = new Font(Resources.Strings.G(), 8.8f, FontStyle.Bold); resultLabel.TextAlign = ContentAlignment.MiddleCenter;

                paymentGroupBox.Dock = DockStyle.None;
                actionsGroupBox.Dock = DockStyle.None;
                actionsGroupBox.Location = new Point(0, 414);
                actionsGroupBox.Size = new Size(rightWidth, 164);
                actionsGroupBox.BringToFront();

                int innerBtnW = (rightWidth - 28 - 16) / 3;
                int btnX1 = 14, btnX2 = 14 + innerBtnW + 8, btnX3 = 14 + (innerBtnW + 8) * 2;
                int btnW3st = rightWidth - 14 - btnX3;
                checkPaymentButton.Location = new Point(btnX1, 26); checkPaymentButton.Size = new Size(innerBtnW, 32);
                registerButton.Location = new Point(btnX2, 26); registerButton.Size = new Size(innerBtnW, 32);
                paymentButton.Location = new Point(btnX3, 26); paymentButton.Size = new Size(btnW3st, 32);
                groupButton.Location = new Point(btnX1, 68); groupButton.Size = new Size(innerBtnW, 32);
                contactButton.Location = new Point(btnX2, 68); contactButton.Size = new Size(innerBtnW, 32);
                if (updateButton != null) { updateButton.Location = new Point(btnX3, 68); updateButton.Size = new Size(btnW3st, 32); }
                if (actionsHintLabel != null) { actionsHintLabel.Location = new Point(14, 114); actionsHintLabel.Size = new Size(rightWidth - 28, 22); }

                this.ResumeLayout(true);
            }
            catch { }
        }

        private void ShowProfilePicker()
        {
            try
            {
                List<StorageItem> profiles = LicenseManager.GetMachineDrives();
                if (profiles == null || profiles.Count == 0) { MessageBoxHelper.Show(this, Resources.Strings.af(), Resources.Strings.aG(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); return; }
                using (Form dialog = new Form())
                {
                    dialog.Text = Resources.Strings.ag(); dialog.Size = new Size(500, 240); dialog.StartPosition = FormStartPosition.CenterParent; dialog.FormBorderStyle = FormBorderStyle.FixedDialog; dialog.MaximizeBox = false; dialog.MinimizeBox = false;
                    Label caption = new Label { Text = Resources.Strings.aH(), Location = new Point(20, 20), Size = new Size(440, 20), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold) };
                    dialog.Controls.Add(caption);
                    ComboBox picker = new ComboBox { Location = new Point(20, 50), Size = new Size(440, 28), DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font(Resources.Strings.G(), 9.5f) };
                    foreach (StorageItem profile in profiles) picker.Items.Add(profile);
                    picker.SelectedIndex = 0; dialog.Controls.Add(picker);
                    Button okButton = new Button { Text = Resources.Strings.ah(), Location = new Point(140, 110), Size = new Size(200, 36), BackColor = Color.FromArgb(2, 132, 199), ForeColor = Color.White, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    okButton.Click += (gv, ge) => {
                        StorageItem selected = picker.SelectedItem as StorageItem;
                        if (selected != null && !string.IsNullOrEmpty(selected.Version)) { machineIdTextBox.Text = selected.Version; LicenseManager.SelectMachineIdDrive(selected.Version); this.RefreshLicenseStatus(); this.UpdatePaymentInfo(); }
                        dialog.Close();
                    };
                    dialog.Controls.Add(okButton); dialog.ShowDialog(this);
                }
            }
            catch { }
        }

        private void OnPlanCheckedChanged(object sender, EventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio != null && radio.Checked)
            {
                if (radio == plan1RadioButton) { selectedPlan = Resources.Strings.aI(); selectedAmount = 300000; }
                else if (radio == plan2RadioButton) { selectedPlan = Resources.Strings.F(); selectedAmount = 1000000; }
                else if (radio == plan3RadioButton) { selectedPlan = Resources.Strings.ai(); selectedAmount = 1800000; }
                else if (radio == plan4RadioButton) { selectedPlan = Resources.Strings.aJ(); selectedAmount = 2500000; }
                this.UpdatePaymentInfo();
            }
        }

        private void UpdatePaymentInfo()
        {
            string planLabel;
            bool lockTaken;
            string rawHWID = machineIdTextBox != null ? machineIdTextBox.Text.Trim().ToUpper() : LicenseManager.GetMachineId();

            if (string.IsNullOrEmpty(orderId))
                orderId = Resources.Strings.aj() + DateTime.Now.ToString(Resources.Strings.aK()) + Resources.Strings.ak() + Guid.NewGuid().ToString(Resources.Strings.aL()).Substring(0, 4).ToUpper();

            paymentMemo = Resources.Strings.al() + orderId;
            planLabel = Resources.Strings.aM();

            if (selectedPlan == Resources.Strings.aI()) planLabel = Resources.Strings.am();
            else if (selectedPlan == Resources.Strings.ai()) planLabel = Resources.Strings.aN();
            else if (selectedPlan == Resources.Strings.aJ()) planLabel = Resources.Strings.an();

            if (this.amountLabel != null) this.amountLabel.Text = Resources.Strings.aO() + selectedAmount.ToString(Resources.Strings.C()) + Resources.Strings.ao() + planLabel + Resources.Strings.aP();
            if (this.memoLabel != null) this.memoLabel.Text = Resources.Strings.ap() + paymentMemo;

            string keyBase = selectedPlan + Resources.Strings.ak() + selectedAmount + Resources.Strings.ak() + paymentMemo;

            lockTaken = false;
            Dictionary<string, Bitmap> dict = null;
            try
            {
                System.Threading.Monitor.Enter(dict = qrCache, ref lockTaken);
                if (qrCache.ContainsKey(keyBase) && qrCache[keyBase] != null)
                {
                    if (qrPictureBox != null)
                    {
                        qrPictureBox.Image = qrCache[keyBase];
                        qrPictureBox.Refresh();
                    }
                    if (qrStatusLabel != null) qrStatusLabel.Visible = false;
                    return;
                }
            }
            finally { if (lockTaken) System.Threading.Monitor.Exit(dict); }

            if (qrStatusLabel != null) { qrStatusLabel.Visible = true; qrStatusLabel.Text = Resources.Strings.aQ() + selectedAmount.ToString(Resources.Strings.C()) + Resources.Strings.aq(); }
            string reqID = Guid.NewGuid().ToString(Resources.Strings.aL());
            currentQrRequestId = reqID;

            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                Bitmap finalImg = null;
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    string url1 = string.Format(Resources.Strings.Ut(), Resources.Strings.CB(), selectedAmount, Uri.EscapeDataString(paymentMemo), Uri.EscapeDataString(Resources.Strings.UU()));
                    HttpWebRequest req1 = (HttpWebRequest)WebRequest.Create(url1);
                    req1.UserAgent = Resources.Strings.Uu();
                    req1.Timeout = 4500;
                    using (HttpWebResponse res1 = (HttpWebResponse)req1.GetResponse())
                    using (Stream stream1 = res1.GetResponseStream())
                    using (MemoryStream ms1 = new MemoryStream()) {
                        byte[] buffer = new byte[8192]; int bytesRead;
                        while ((bytesRead = stream1.Read(buffer, 0, buffer.Length)) > 0) ms1.Write(buffer, 0, bytesRead);
                        ms1.Position = 0;
                        using (Bitmap original = new Bitmap(ms1)) { finalImg = new Bitmap(original); }
                    }
                } catch { }

                if (finalImg == null)
                {
                    try
                    {
                        string apiURL = Resources.Strings.UV();
                        string qrContent = Resources.Strings.Uv() + selectedAmount + Resources.Strings.UW() + paymentMemo + Resources.Strings.Uw();
                        HttpWebRequest req2 = (HttpWebRequest)WebRequest.Create(apiURL);
                        req2.Method = Resources.Strings.Dw();
                        req2.ContentType = Resources.Strings.Dv();
                        req2.UserAgent = Resources.Strings.UX();
                        req2.Timeout = 5000;

                        byte[] bytes = Encoding.UTF8.GetBytes(qrContent);
                        req2.ContentLength = bytes.Length;
                        using (Stream reqStream = req2.GetRequestStream()) reqStream.Write(bytes, 0, bytes.Length);
                        using (HttpWebResponse res2 = (HttpWebResponse)req2.GetResponse())
                        using (StreamReader reader = new StreamReader(res2.GetResponseStream(), Encoding.UTF8)) {
                            string html = reader.ReadToEnd();
                            Match mBase64 = Regex.Match(html, Resources.Strings.Ux());
                            if (mBase64.Success) {
                                string b64Data = mBase64.Groups[1].Value;
                                int commaIdx = b64Data.IndexOf(',');
                                if (commaIdx > 0) {
                                    string actualB64 = b64Data.Substring(commaIdx + 1);
                                    byte[] imageBytes = Convert.FromBase64String(actualB64);
                                    using (MemoryStream ms = new MemoryStream(imageBytes)) {
                                        using (Bitmap original = new Bitmap(ms)) { finalImg = new Bitmap(original); }
                                    }
                                }
                            }
                        }
                    } catch { }
                }

                if (finalImg == null)
                {
                    try
                    {
                        string url3 = Resources.Strings.UY() + Uri.EscapeDataString(string.Format(Resources.Strings.Uy(), Resources.Strings.CB(), selectedAmount, paymentMemo, Resources.Strings.UU()));
                        HttpWebRequest req3 = (HttpWebRequest)WebRequest.Create(url3);
                        req3.UserAgent = Resources.Strings.UX();
                        req3.Timeout = 4500;
                        using (HttpWebResponse res3 = (HttpWebResponse)req3.GetResponse())
                        using (Stream stream3 = res3.GetResponseStream())
                        using (MemoryStream ms3 = new MemoryStream()) {
                            byte[] buffer = new byte[4096]; int bytesRead;
                            while ((bytesRead = stream3.Read(buffer, 0, buffer.Length)) > 0) ms3.Write(buffer, 0, bytesRead);
                            ms3.Position = 0;
                            using (Bitmap original = new Bitmap(ms3)) { finalImg = new Bitmap(original); }
                        }
                    } catch { }
                }

                if (finalImg == null)
                {
                    try
                    {
                        Bitmap placeholder = new Bitmap(260, 260);
                        using (Graphics g = Graphics.FromImage(placeholder)) {
                            g.Clear(Color.White);
                            using (Pen pen = new Pen(Color.FromArgb(2, 132, 199), 3f)) g.DrawRectangle(pen, 4, 4, 252, 252);
                            using (Font fT = new Font(Resources.Strings.G(), 11f, FontStyle.Bold)) using (Font fI = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold)) using (Font fB = new Font(Resources.Strings.K(), 10.5f, FontStyle.Bold)) {
                                using (Brush bTitle = new SolidBrush(Color.FromArgb(2, 132, 199)), bInfo = new SolidBrush(Color.FromArgb(15, 23, 42)), bPrice = new SolidBrush(Color.FromArgb(16, 185, 129)), bBank = new SolidBrush(Color.FromArgb(217, 119, 6))) {
                                    g.DrawString(Resources.Strings.UZ(), fT, bTitle, new PointF(35, 18));
                                    g.DrawString(Resources.Strings.Uz(), fI, bInfo, new PointF(18, 55));
                                    g.DrawString(Resources.Strings.uA(), fI, bInfo, new PointF(18, 85));
                                    g.DrawString(Resources.Strings.ua() + selectedAmount.ToString(Resources.Strings.C()) + Resources.Strings.uB(), fI, bPrice, new PointF(18, 115));
                                    g.DrawString(Resources.Strings.ub(), fI, bInfo, new PointF(18, 145));
                                    g.DrawString(paymentMemo, fB, bBank, new PointF(18, 175));
                                    g.DrawString(Resources.Strings.uC(), new Font(Resources.Strings.G(), 8.5f, FontStyle.Italic), Brushes.Gray, new PointF(50, 215));
                                    g.DrawString(Resources.Strings.uc(), new Font(Resources.Strings.G(), 8.5f, FontStyle.Italic), Brushes.Gray, new PointF(35, 232));
                                }
                            }
                        }
                        finalImg = placeholder;
                    } catch { }
                }

                if (finalImg != null)
                {
                    Dictionary<string, Bitmap> d = null;
                    bool ww = false;
                    try { System.Threading.Monitor.Enter(d = qrCache, ref ww); qrCache[keyBase] = (Bitmap)finalImg.Clone(); }
                    finally { if (ww) System.Threading.Monitor.Exit(d); }
                }

                for (int i = 0; !this.IsHandleCreated && !this.IsDisposed && i < 30; i++) System.Threading.Thread.Sleep(100);
                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke((Action)(() => {
                        if (this.currentQrRequestId == reqID && qrPictureBox != null && !qrPictureBox.IsDisposed) {
                            if (finalImg != null) { qrPictureBox.Image = finalImg; qrPictureBox.Refresh(); if (qrStatusLabel != null) qrStatusLabel.Visible = false; }
                            else if (qrStatusLabel != null) { qrStatusLabel.Visible = true; qrStatusLabel.Text = Resources.Strings.vD() + selectedAmount.ToString(Resources.Strings.C()) + Resources.Strings.vd() + paymentMemo; }
                        }
                    }));
            });
            System.Threading.ThreadPool.QueueUserWorkItem(state => {
                List<string> telUrls = new List<string>();
                string h1 = LicenseManager.GetServerAddress();
                if (!string.IsNullOrEmpty(h1)) telUrls.Add(h1.TrimEnd('/') + Resources.Strings.uD());
                if (h1 != Resources.Strings.NY()) telUrls.Add(Resources.Strings.ud());
                string tOpName = userNameTextBox != null && !string.IsNullOrEmpty(userNameTextBox.Text.Trim()) ? userNameTextBox.Text.Trim() : Environment.UserName;
                string tOpMail = contactTextBox != null ? contactTextBox.Text.Trim() : Resources.Strings.E();
                string rawHWIDz = LicenseManager.GetMachineId();
                string tPayload = Resources.Strings.uE() + tOpName + Resources.Strings.ue() + tOpMail + Resources.Strings.uF() + rawHWIDz + Resources.Strings.uf() + rawHWID + Resources.Strings.uG() + selectedPlan + Resources.Strings.ug() + selectedAmount + Resources.Strings.uH() + orderId + Resources.Strings.uh();
                foreach (string tUrl in telUrls) { try { using (WebClient wc = new WebClient()) { wc.Headers[HttpRequestHeader.ContentType] = Resources.Strings.Dv(); wc.Encoding = Encoding.UTF8; wc.UploadString(tUrl, Resources.Strings.Dw(), tPayload); break; } } catch { } }
            });
        }

        private void StartPolling()
        {
            if (pollTimer != null) return;
            pollTimer = new Timer { Interval = 2500 };
            pollTimer.Tick += new EventHandler(this.OnPollTick);
            pollTimer.Start();
            this.CheckPayment(false);
        }

        private void OnPollTick(object sender, EventArgs e) { this.CheckPayment(false); }

        private void CheckPayment(bool showMessages)
        {
            if (isPolling || string.IsNullOrEmpty(orderId)) return;
            isPolling = true;
            System.Threading.ThreadPool.QueueUserWorkItem(state => {
                try
                {
                    string machineId = machineIdTextBox != null ? machineIdTextBox.Text.Trim() : Resources.Strings.E();
                    if (string.IsNullOrEmpty(machineId)) machineId = LicenseManager.GetMachineId();
                    string server = LicenseManager.GetServerAddress();
                    string queryUrl = server.TrimEnd('/') + Resources.Strings.uI() + orderId + Resources.Strings.ui() + Uri.EscapeDataString(machineId);

                    using (WebClient wc = new WebClient())
                    {
                        wc.Encoding = Encoding.UTF8;
                        string r = wc.DownloadString(queryUrl);
                        if (r.Contains(Resources.Strings.uJ()) || r.Contains(Resources.Strings.uj()))
                        {
                            string timestr = Resources.Strings.E();
                            Match mT = Regex.Match(r, Resources.Strings.uK());
                            if (mT.Success) timestr = mT.Groups[1].Value;
                            if (this.IsHandleCreated && !this.IsDisposed)
                                this.BeginInvoke((Action)(() => this.CompleteActivation(timestr)));
                            return;
                        }
                        if (r.Contains(Resources.Strings.uk()) && showMessages && this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke((Action)(() => MessageBoxHelper.Show(this, Resources.Strings.uL() + orderId + Resources.Strings.ul() + selectedAmount.ToString(Resources.Strings.C()) + Resources.Strings.uM() + paymentMemo + Resources.Strings.um(), Resources.Strings.uN(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk)));
                            return;
                        }
                    }

                    TaskRecord status = LicenseManager.UpdateFile(false);
                    if (status.IsEnabled && showMessages && this.IsHandleCreated && !this.IsDisposed)
                    {
                        this.BeginInvoke((Action)(() => MessageBoxHelper.Show(this, Resources.Strings.vE() + machineId + Resources.Strings.ve(), Resources.Strings.vF(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk)));
                        return;
                    }
                    if (showMessages && this.IsHandleCreated && !this.IsDisposed)
                        this.BeginInvoke((Action)(() => MessageBoxHelper.Show(this, Resources.Strings.un() + orderId + Resources.Strings.uO(), Resources.Strings.uo(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                }
                catch
                {
                    if (showMessages && this.IsHandleCreated && !this.IsDisposed)
                        this.BeginInvoke((Action)(() => MessageBoxHelper.Show(this, Resources.Strings.uP() + orderId + Resources.Strings.up(), Resources.Strings.uQ(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                }
                finally { this.isPolling = false; }
            });
        }

        private void CompleteActivation(string activationTime)
        {
            if (pollTimer != null) { pollTimer.Stop(); pollTimer.Dispose(); pollTimer = null; }
            string machineId = machineIdTextBox != null ? machineIdTextBox.Text.Trim().ToUpper() : LicenseManager.GetMachineId();
            string message, detail;
            if (!string.IsNullOrEmpty(activationTime)) LicenseManager.ActivateWithKey(activationTime, machineId, out message, out detail);

            CommandRegistry.b();
            CommandRegistry.A(true);
            this.RefreshLicenseStatus();
            statusPanel.BackColor = Color.FromArgb(220, 252, 231);
            statusIconLabel.Text = Resources.Strings.I(); statusIconLabel.ForeColor = Color.FromArgb(22, 101, 52);
            statusTitleLabel.Text = Resources.Strings.aR(); statusTitleLabel.ForeColor = Color.FromArgb(22, 101, 52);
            statusDetailLabel.Text = Resources.Strings.ar(); statusDetailLabel.ForeColor = Color.FromArgb(21, 128, 61);
            resultLabel.Text = Resources.Strings.aS(); resultLabel.ForeColor = Color.FromArgb(22, 101, 52);

            string pLbl = Resources.Strings.aM();
            if (selectedPlan == Resources.Strings.aI()) pLbl = Resources.Strings.am();
            else if (selectedPlan == Resources.Strings.ai()) pLbl = Resources.Strings.aN();
            else if (selectedPlan == Resources.Strings.aJ()) pLbl = Resources.Strings.an();

            SaveRegistryValues(orderId, pLbl, selectedAmount);
            this.IsCompleted = true;
            this.IsCompleted = true;
            MessageBoxHelper.Show(this, Resources.Strings.@as(), Resources.Strings.aT(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.Close();
        }

        private void OnPromoCodeChanged(object sender, EventArgs e)
        {
            string code = promoCodeTextBox != null ? promoCodeTextBox.Text.Trim() : Resources.Strings.E();
            if (string.IsNullOrEmpty(code)) { if (promoHintLabel != null) { promoHintLabel.Text = Resources.Strings.q(); promoHintLabel.ForeColor = Color.FromArgb(100, 116, 139); } }
            else if (promoHintLabel != null) { promoHintLabel.Text = Resources.Strings.at() + code.ToUpper() + Resources.Strings.aU(); promoHintLabel.ForeColor = Color.FromArgb(16, 185, 129); }
        }

        private void OnVerifyOrderClick(object sender, EventArgs e)
        {
            string transactionCode = transactionCodeTextBox != null ? transactionCodeTextBox.Text.Trim() : Resources.Strings.E();
            string orderReference = orderIdTextBox != null ? orderIdTextBox.Text.Trim() : Resources.Strings.E();
            string rawHWID = machineIdTextBox.Text.Trim();
            string tOpName = userNameTextBox != null && !string.IsNullOrEmpty(userNameTextBox.Text.Trim()) ? userNameTextBox.Text.Trim() : Environment.UserName;
            string tOpMail = contactTextBox != null ? contactTextBox.Text.Trim() : Resources.Strings.E();

            if (string.IsNullOrEmpty(transactionCode)) { MessageBoxHelper.Show(this, Resources.Strings.au(), Resources.Strings.aG(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }
            if (string.IsNullOrEmpty(orderReference)) { MessageBoxHelper.Show(this, Resources.Strings.aV(), Resources.Strings.aG(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }

            int waitSeconds;
            string limitMessage;
            if (!LicenseManager.CanAttemptActivation(out waitSeconds, out limitMessage)) { MessageBoxHelper.Show(this, limitMessage, Resources.Strings.av(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }

            string errorMessage, successMessage;
            if (LicenseManager.ActivateWithTransaction(transactionCode, rawHWID, tOpName, tOpMail, orderReference, out errorMessage, out successMessage))
            {
                CommandRegistry.b(); CommandRegistry.A(true);
                this.RefreshLicenseStatus();
                MessageBoxHelper.Show(this, successMessage, Resources.Strings.aW(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.IsCompleted = true;
                this.Close();
            }
            else
            {
                int remaining;
                LicenseManager.GetRemainingAttempts(out remaining);
                string text = errorMessage;
                if (remaining > 0) text += string.Format(Resources.Strings.aw(), remaining); else text += Resources.Strings.aX();
                MessageBoxHelper.Show(this, text, Resources.Strings.ax(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void OnActivateKeyClick(object sender, EventArgs e)
        {
            string key = licenseKeyTextBox.Text.Trim();
            if (string.IsNullOrEmpty(key)) { MessageBoxHelper.Show(this, Resources.Strings.aY(), Resources.Strings.ay(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }

            string rawHWID = machineIdTextBox.Text.Trim();
            string tOpName = userNameTextBox != null && !string.IsNullOrEmpty(userNameTextBox.Text.Trim()) ? userNameTextBox.Text.Trim() : Environment.UserName;
            string tOpMail = contactTextBox != null ? contactTextBox.Text.Trim() : Resources.Strings.E();

            bool isList = (key.Contains(Resources.Strings.aZ())) && (!key.StartsWith(Resources.Strings.az(), StringComparison.OrdinalIgnoreCase) || key.Length < 100);

            if (isList)
            {
                int waitSeconds; string limitMessage;
                if (!LicenseManager.CanAttemptActivation(out waitSeconds, out limitMessage)) { MessageBoxHelper.Show(this, limitMessage, Resources.Strings.av(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }
                string savedOrderId = Resources.Strings.E(), savedPlan, savedTime; int remaining;
                LoadRegistryValues(out savedOrderId, out savedPlan, out savedTime);
                string errorMessage, successMessage;
                if (LicenseManager.ActivateWithTransaction(key, rawHWID, tOpName, tOpMail, savedOrderId, out errorMessage, out successMessage)) {
                    CommandRegistry.b(); CommandRegistry.A(true); this.RefreshLicenseStatus(); MessageBoxHelper.Show(this, successMessage, Resources.Strings.aW(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); this.IsCompleted = true; this.Close();
                } else {
                    LicenseManager.GetRemainingAttempts(out remaining); string text = errorMessage; if (remaining > 0) text += string.Format(Resources.Strings.aw(), remaining); else text += Resources.Strings.aX();
                    MessageBoxHelper.Show(this, text, Resources.Strings.ax(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                string errorMessage, successMessage;
                if (LicenseManager.ActivateWithKey(key, rawHWID, out errorMessage, out successMessage)) {
                    CommandRegistry.b(); CommandRegistry.A(true); this.RefreshLicenseStatus(); string m = !string.IsNullOrEmpty(successMessage) ? successMessage : Resources.Strings.BA();
                    MessageBoxHelper.Show(this, m, Resources.Strings.Ba(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); this.IsCompleted = true; this.Close();
                } else { this.RefreshLicenseStatus(); MessageBoxHelper.Show(this, errorMessage, Resources.Strings.BB(), MessageBoxButtons.OK, MessageBoxIcon.Hand); }
            }
        }

        private void LoadMachineId()
        {
            try { string machineId = LicenseManager.GetMachineId(); machineIdTextBox.Text = machineId; } catch { }
        }

        private void RefreshLicenseStatus()
        {
            try
            {
                LicenseManager.RefreshServerStatus(2000);
                TaskRecord status = LicenseManager.UpdateFile(false);
                switch (status.State)
                {
                    case LicenseState.Activated: statusPanel.BackColor = Color.FromArgb(240, 253, 244); statusIconLabel.Text = Resources.Strings.Bb(); statusTitleLabel.Text = Resources.Strings.BC(); statusTitleLabel.ForeColor = Color.FromArgb(22, 101, 52); statusDetailLabel.Text = Resources.Strings.Bc(); statusDetailLabel.ForeColor = Color.FromArgb(21, 128, 61); footerLabel.Text = Resources.Strings.BD(); break;
                    case LicenseState.ActivatedUntil: statusPanel.BackColor = Color.FromArgb(240, 253, 244); statusIconLabel.Text = Resources.Strings.I(); statusTitleLabel.Text = string.Format(Resources.Strings.Bd(), status.Retries); statusTitleLabel.ForeColor = Color.FromArgb(22, 101, 52); statusDetailLabel.Text = string.Format(Resources.Strings.BE(), status.Deadline.ToString(Resources.Strings.Be())); statusDetailLabel.ForeColor = Color.FromArgb(21, 128, 61); footerLabel.Text = string.Format(Resources.Strings.BF(), status.Retries, status.Deadline.ToString(Resources.Strings.Be())); break;
                    case LicenseState.Trial: statusPanel.BackColor = Color.FromArgb(239, 246, 255); statusIconLabel.Text = Resources.Strings.Bf(); statusTitleLabel.Text = string.Format(Resources.Strings.BG(), status.Limit, 500); statusTitleLabel.ForeColor = Color.FromArgb(30, 64, 175); statusDetailLabel.Text = Resources.Strings.Bg(); statusDetailLabel.ForeColor = Color.FromArgb(59, 130, 246); footerLabel.Text = string.Format(Resources.Strings.BH(), status.Limit); break;
                    case LicenseState.TrialUsedUp: statusPanel.BackColor = Color.FromArgb(254, 242, 242); statusIconLabel.Text = Resources.Strings.Bh(); statusTitleLabel.Text = string.Format(Resources.Strings.BI(), 500); statusTitleLabel.ForeColor = Color.FromArgb(153, 27, 27); statusDetailLabel.Text = Resources.Strings.Bi(); statusDetailLabel.ForeColor = Color.FromArgb(220, 38, 38); footerLabel.Text = Resources.Strings.BJ(); break;
                    case LicenseState.Expired: statusPanel.BackColor = Color.FromArgb(254, 242, 242); statusIconLabel.Text = Resources.Strings.Bj(); statusTitleLabel.Text = Resources.Strings.BK(); statusTitleLabel.ForeColor = Color.FromArgb(153, 27, 27); statusDetailLabel.Text = string.Format(Resources.Strings.Bk(), status.Deadline.ToString(Resources.Strings.Be())); statusDetailLabel.ForeColor = Color.FromArgb(220, 38, 38); footerLabel.Text = string.Format(Resources.Strings.BL(), status.Deadline.ToString(Resources.Strings.Be())); break;
                    case LicenseState.Inactive: case LicenseState.Suspended: statusPanel.BackColor = Color.FromArgb(254, 242, 242); statusIconLabel.Text = Resources.Strings.Bh(); statusTitleLabel.Text = Resources.Strings.Bl(); statusTitleLabel.ForeColor = Color.FromArgb(153, 27, 27); statusDetailLabel.Text = Resources.Strings.BM(); statusDetailLabel.ForeColor = Color.FromArgb(220, 38, 38); footerLabel.Text = Resources.Strings.Bm(); break;
                    default: statusPanel.BackColor = Color.FromArgb(241, 245, 249); statusIconLabel.Text = Resources.Strings.BN(); statusTitleLabel.Text = Resources.Strings.Bn(); statusTitleLabel.ForeColor = Color.FromArgb(51, 65, 85); statusDetailLabel.Text = Resources.Strings.BO(); statusDetailLabel.ForeColor = Color.FromArgb(100, 116, 139); footerLabel.Text = Resources.Strings.Bo(); break;
                }
            }
            catch { }
        }

        private void ShowContactDialog()
        {
            try
            {
                using (Form dialog = new Form())
                {
                    dialog.Text = Resources.Strings.BP(); dialog.Size = new Size(390, 480); dialog.StartPosition = FormStartPosition.CenterParent;
                    dialog.FormBorderStyle = FormBorderStyle.FixedDialog; dialog.MaximizeBox = false; dialog.MinimizeBox = false;
                    dialog.BackColor = Color.White;
                    Label title = new Label { Text = Resources.Strings.Bp(), Font = new Font(Resources.Strings.G(), 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(0, 104, 255), TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Top, Height = 40 };
                    PictureBox picture = new PictureBox { Size = new Size(260, 260), Location = new Point(57, 45), SizeMode = PictureBoxSizeMode.Zoom, Image = LoadPlaceholderImage(), BorderStyle = BorderStyle.FixedSingle };
                    Button openButton = new Button { Text = Resources.Strings.BQ(), Location = new Point(25, 320), Size = new Size(325, 38), BackColor = Color.FromArgb(0, 104, 255), ForeColor = Color.White, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    openButton.Click += new EventHandler(OnContactLinkClick);
                    Button closeButton = new Button { Text = Resources.Strings.Bq(), Location = new Point(130, 370), Size = new Size(115, 34), BackColor = Color.FromArgb(108, 117, 125), ForeColor = Color.White, Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    closeButton.Click += (gv, ge) => dialog.Close();
                    dialog.Controls.Add(title); dialog.Controls.Add(picture); dialog.Controls.Add(openButton); dialog.Controls.Add(closeButton);
                    dialog.ShowDialog(this);
                }
            }
            catch { }
        }

        private void ShowRegistrationDialog()
        {
            try
            {
                string userName = userNameTextBox != null ? userNameTextBox.Text.Trim() : Resources.Strings.E();
                if (string.IsNullOrEmpty(userName) || userName.Length < 2) { MessageBoxHelper.Show(this, Resources.Strings.BR(), Resources.Strings.Br(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); if (userNameTextBox != null) { userNameTextBox.Focus(); userNameTextBox.SelectAll(); } return; }
                string contact = contactTextBox != null ? contactTextBox.Text.Trim() : Resources.Strings.E();
                if (string.IsNullOrEmpty(contact)) { MessageBoxHelper.Show(this, Resources.Strings.BS(), Resources.Strings.Bs(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); if (contactTextBox != null) contactTextBox.Focus(); return; }
                string strippedMail = Regex.Replace(contact, Resources.Strings.BT(), Resources.Strings.E());
                bool isValid = Regex.IsMatch(strippedMail, Resources.Strings.Bt());
                if (!isValid) { MessageBoxHelper.Show(this, Resources.Strings.BU(), Resources.Strings.Bu(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); if (contactTextBox != null) { contactTextBox.Focus(); contactTextBox.SelectAll(); } return; }
                LicenseManager.RefreshServerStatus(2000);
                TaskRecord obj = LicenseManager.UpdateFile(false);
                this.RefreshLicenseStatus();

                using (Form dialog = new Form())
                {
                    dialog.Text = Resources.Strings.BV(); dialog.Size = new Size(580, 560); dialog.StartPosition = FormStartPosition.CenterParent; dialog.FormBorderStyle = FormBorderStyle.FixedDialog; dialog.MaximizeBox = false; dialog.MinimizeBox = false;
                    dialog.BackColor = Color.FromArgb(248, 250, 252); dialog.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Regular);
                    Panel hBack = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(15, 23, 42) };
                    Label hT = new Label { Text = Resources.Strings.Bv(), Font = new Font(Resources.Strings.G(), 7.5f, FontStyle.Bold), ForeColor = Color.FromArgb(56, 189, 248), BackColor = Color.FromArgb(30, 41, 59), Location = new Point(18, 9), Padding = new Padding(6, 2, 6, 2), AutoSize = true };
                    Label hV = new Label { Text = Resources.Strings.BW(), Font = new Font(Resources.Strings.G(), 12f, FontStyle.Bold), ForeColor = Color.White, Location = new Point(18, 30), AutoSize = true };
                    Label hS = new Label { Text = Resources.Strings.Bw(), Font = new Font(Resources.Strings.G(), 8.8f, FontStyle.Italic), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(19, 54), AutoSize = true };
                    hBack.Controls.Add(hT); hBack.Controls.Add(hV); hBack.Controls.Add(hS);
                    dialog.Controls.Add(hBack);

                    string hw = !string.IsNullOrEmpty(obj.Subject) ? obj.Subject : machineIdTextBox != null ? machineIdTextBox.Text.Trim() : LicenseManager.GetMachineId();
                    if (string.IsNullOrEmpty(userName)) userName = Environment.UserName;
                    string pLbl = Resources.Strings.BX();
                    if (selectedPlan == Resources.Strings.aI()) pLbl = Resources.Strings.Bx(); else if (selectedPlan == Resources.Strings.ai()) pLbl = Resources.Strings.BY(); else if (selectedPlan == Resources.Strings.aJ()) pLbl = Resources.Strings.By();

                    Panel conP = new Panel { Location = new Point(18, 92), Size = new Size(528, 255), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
                    Label conH = new Label { Text = Resources.Strings.BZ(), UseMnemonic = false, Font = new Font(Resources.Strings.G(), 9.8f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199), Location = new Point(16, 12), AutoSize = true };
                    conP.Controls.Add(conH);
                    Label c1 = new Label { Text = Resources.Strings.Bz() + userName, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(16, 38), AutoSize = true }; conP.Controls.Add(c1);
                    Label c2 = new Label { Text = Resources.Strings.bA() + contact, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(16, 62), AutoSize = true }; conP.Controls.Add(c2);
                    Label c3 = new Label { Text = Resources.Strings.ba() + pLbl, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129), Location = new Point(16, 86), AutoSize = true }; conP.Controls.Add(c3);
                    Label c4 = new Label { Text = Resources.Strings.bB() + orderId, Font = new Font(Resources.Strings.K(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(217, 119, 6), Location = new Point(16, 110), AutoSize = true }; conP.Controls.Add(c4);
                    Label c5 = new Label { Text = Resources.Strings.bb() + paymentMemo, Font = new Font(Resources.Strings.K(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(217, 119, 6), Location = new Point(16, 134), AutoSize = true }; conP.Controls.Add(c5);
                    Label c6 = new Label { Text = Resources.Strings.bC() + hw, Font = new Font(Resources.Strings.K(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(16, 158), AutoSize = true }; conP.Controls.Add(c6);
                    string pStatus = Resources.Strings.bc();
                    if (obj.State == LicenseState.Activated) pStatus = Resources.Strings.bD();
                    else if (obj.State == LicenseState.ActivatedUntil) pStatus = string.Format(Resources.Strings.bd(), obj.Retries, obj.Deadline.ToString(Resources.Strings.Be()));
                    else if (obj.State == LicenseState.Trial) pStatus = string.Format(Resources.Strings.bE(), obj.Limit, 500);
                    else if (obj.State == LicenseState.TrialUsedUp) pStatus = Resources.Strings.be();
                    else if (obj.State == LicenseState.Expired) pStatus = Resources.Strings.bF();
                    Label c7 = new Label { Text = Resources.Strings.bf() + pStatus, Font = new Font(Resources.Strings.G(), 9f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(16, 182), AutoSize = true }; conP.Controls.Add(c7);
                    Label c8 = new Label { Text = Resources.Strings.bG(), Font = new Font(Resources.Strings.G(), 9f, FontStyle.Italic), ForeColor = Color.FromArgb(2, 132, 199), Location = new Point(16, 206), AutoSize = true }; conP.Controls.Add(c8);
                    Label c9 = new Label { Text = Resources.Strings.bg(), Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(220, 38, 38), Location = new Point(16, 228), AutoSize = true }; conP.Controls.Add(c9);
                    dialog.Controls.Add(conP);

                    Button confirmButton = new Button { Text = Resources.Strings.bH(), Location = new Point(18, 360), Size = new Size(528, 46), BackColor = Color.FromArgb(225, 29, 72), ForeColor = Color.White, Font = new Font(Resources.Strings.G(), 10.2f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    confirmButton.Click += (gv, ge) => {
                        this.SaveSubmission(userName, contact, selectedPlan, selectedAmount, hw, true);
                        try { System.Diagnostics.Process.Start(Resources.Strings.bz()); } catch { }
                    };
                    dialog.Controls.Add(confirmButton);

                    Button closeButton = new Button { Text = Resources.Strings.bh(), Location = new Point(18, 418), Size = new Size(528, 40), BackColor = Color.FromArgb(71, 85, 105), ForeColor = Color.White, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    closeButton.Click += (gv, ge) => dialog.Close();
                    dialog.Controls.Add(closeButton);

                    dialog.ShowDialog(this);
                }
            }
            catch { }
        }

        public void SaveSubmission(string name, string account, string plan, int amount, string reference, bool notify)
        {
            if (string.IsNullOrEmpty(name)) name = Environment.UserName;
            if (string.IsNullOrEmpty(account)) account = Resources.Strings.bI();
            string channel = Resources.Strings.BX();
            if (plan == Resources.Strings.aI()) channel = Resources.Strings.Bx();
            else if (plan == Resources.Strings.ai()) channel = Resources.Strings.BY();
            else if (plan == Resources.Strings.aJ()) channel = Resources.Strings.By();

            System.Threading.ThreadPool.QueueUserWorkItem(state => {
                try
                {
                    string server = LicenseManager.GetServerAddress();
                    string url = server.TrimEnd('/') + Resources.Strings.uq();
                    string body = string.Format(Resources.Strings.uR(),
                        name.Replace(Resources.Strings.cP(), Resources.Strings.EL()),
                        account.Replace(Resources.Strings.cP(), Resources.Strings.EL()),
                        plan,
                        amount,
                        reference,
                        statusTitleLabel != null ? statusTitleLabel.Text.Replace(Resources.Strings.cP(), Resources.Strings.EL()) : Resources.Strings.ur());
                    using (WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = Resources.Strings.oh();
                        client.Encoding = Encoding.UTF8;
                        client.UploadString(url, Resources.Strings.Dw(), body);
                    }
                }
                catch { }
                if (notify && this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke((Action)(() => MessageBoxHelper.Show(this, string.Format(Resources.Strings.uS(), name, account, channel, reference), Resources.Strings.us(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk)));
            });
        }

        private void ShowPaymentDialog()
        {
            try
            {
                LicenseManager.RefreshServerStatus(1500);
                TaskRecord status = LicenseManager.UpdateFile(false);
                this.RefreshLicenseStatus();
                bool paymentCompleted = false;

                using (Form dialog = new Form())
                {
                    dialog.Text = Resources.Strings.bi(); dialog.Size = new Size(640, 715); dialog.StartPosition = FormStartPosition.CenterScreen; dialog.FormBorderStyle = FormBorderStyle.FixedDialog; dialog.MaximizeBox = false; dialog.MinimizeBox = false;
                    dialog.TopMost = true;
                    dialog.BackColor = Color.FromArgb(248, 250, 252); dialog.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Regular);

                    Panel hBack = new Panel { Dock = DockStyle.Top, Height = 82, BackColor = Color.FromArgb(15, 23, 42) };
                    Label hT = new Label { Text = Resources.Strings.bJ(), Font = new Font(Resources.Strings.G(), 7.5f, FontStyle.Bold), ForeColor = Color.FromArgb(56, 189, 248), BackColor = Color.FromArgb(30, 41, 59), Location = new Point(20, 10), Padding = new Padding(6, 2, 6, 2), AutoSize = true };
                    Label hV = new Label { Text = Resources.Strings.bj(), Font = new Font(Resources.Strings.G(), 12.5f, FontStyle.Bold), ForeColor = Color.White, Location = new Point(20, 31), AutoSize = true };
                    Label hS = new Label { Text = Resources.Strings.bK(), UseMnemonic = false, Font = new Font(Resources.Strings.G(), 8.8f, FontStyle.Italic), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(21, 57), AutoSize = true };
                    hBack.Controls.Add(hT); hBack.Controls.Add(hV); hBack.Controls.Add(hS);
                    dialog.Controls.Add(hBack);

                    Panel stP = new Panel { Location = new Point(20, 94), Size = new Size(584, 82), BorderStyle = BorderStyle.FixedSingle };
                    Label stIcon = new Label { Font = new Font(Resources.Strings.G(), 13.5f, FontStyle.Bold), Location = new Point(10, 18), Size = new Size(60, 44), TextAlign = ContentAlignment.MiddleCenter };
                    Label stTitle = new Label { Font = new Font(Resources.Strings.G(), 11.2f, FontStyle.Bold), Location = new Point(72, 14), Size = new Size(495, 26), AutoEllipsis = true };
                    Label stDetail = new Label { Font = new Font(Resources.Strings.G(), 9.2f), Location = new Point(73, 42), Size = new Size(495, 28), AutoEllipsis = true };
                    if (status.State == LicenseState.Activated)
                    {
                        stP.BackColor = Color.FromArgb(240, 253, 244);
                        stIcon.Text = Resources.Strings.Bb(); stIcon.ForeColor = Color.FromArgb(22, 101, 52);
                        stTitle.Text = Resources.Strings.BC(); stTitle.ForeColor = Color.FromArgb(22, 101, 52);
                        stDetail.Text = Resources.Strings.bk(); stDetail.ForeColor = Color.FromArgb(21, 128, 61);
                    }
                    else if (status.State == LicenseState.ActivatedUntil)
                    {
                        stP.BackColor = Color.FromArgb(240, 253, 244);
                        stIcon.Text = Resources.Strings.I(); stIcon.ForeColor = Color.FromArgb(22, 101, 52);
                        stTitle.Text = string.Format(Resources.Strings.bL(), status.Retries); stTitle.ForeColor = Color.FromArgb(22, 101, 52);
                        stDetail.Text = string.Format(Resources.Strings.bl(), status.Deadline.ToString(Resources.Strings.Be())); stDetail.ForeColor = Color.FromArgb(21, 128, 61);
                    }
                    else if (status.State == LicenseState.Trial)
                    {
                        stP.BackColor = Color.FromArgb(239, 246, 255);
                        stIcon.Text = Resources.Strings.Bf(); stIcon.ForeColor = Color.FromArgb(30, 64, 175);
                        stTitle.Text = string.Format(Resources.Strings.BG(), status.Limit, 500); stTitle.ForeColor = Color.FromArgb(30, 64, 175);
                        stDetail.Text = Resources.Strings.bM(); stDetail.ForeColor = Color.FromArgb(59, 130, 246);
                    }
                    else
                    {
                        stP.BackColor = Color.FromArgb(254, 242, 242);
                        stIcon.Text = Resources.Strings.Bh(); stIcon.ForeColor = Color.FromArgb(153, 27, 27);
                        stTitle.Text = status.State == LicenseState.TrialUsedUp ? Resources.Strings.bm() : Resources.Strings.BK(); stTitle.ForeColor = Color.FromArgb(153, 27, 27);
                        stDetail.Text = Resources.Strings.bN(); stDetail.ForeColor = Color.FromArgb(220, 38, 38);
                    }
                    stP.Controls.Add(stIcon); stP.Controls.Add(stTitle); stP.Controls.Add(stDetail);
                    dialog.Controls.Add(stP);

                    string reference = !string.IsNullOrEmpty(status.Subject) ? status.Subject : machineIdTextBox != null ? machineIdTextBox.Text.Trim() : LicenseManager.GetMachineId();
                    string opName = userNameTextBox != null && !string.IsNullOrEmpty(userNameTextBox.Text.Trim()) ? userNameTextBox.Text.Trim() : Environment.UserName;
                    string opContact = contactTextBox != null && !string.IsNullOrEmpty(contactTextBox.Text.Trim()) ? contactTextBox.Text.Trim() : Resources.Strings.bI();

                    Panel infoP = new Panel { Location = new Point(20, 186), Size = new Size(584, 215), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
                    Label infoH = new Label { Text = Resources.Strings.bn(), UseMnemonic = false, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199), Location = new Point(16, 10), AutoSize = true };
                    infoP.Controls.Add(infoH);
                    Label refCap = new Label { Text = Resources.Strings.bO(), Font = new Font(Resources.Strings.G(), 8.8f, FontStyle.Bold), ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(16, 33), AutoSize = true };
                    infoP.Controls.Add(refCap);
                    Panel refP = new Panel { Location = new Point(16, 54), Size = new Size(414, 29), BackColor = Color.FromArgb(241, 245, 249), BorderStyle = BorderStyle.FixedSingle };
                    TextBox referenceTextBox = new TextBox { Text = reference, ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = Color.FromArgb(241, 245, 249), Font = new Font(Resources.Strings.K(), 11f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(8, 5), Size = new Size(396, 20), TabStop = false };
                    refP.Controls.Add(referenceTextBox);
                    infoP.Controls.Add(refP);
                    Button copyRefButton = new Button { Text = Resources.Strings.bo(), Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), Location = new Point(440, 54), Size = new Size(128, 29), BackColor = Color.FromArgb(30, 41, 59), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    copyRefButton.Click += (gv, ge) => { if (!string.IsNullOrEmpty(referenceTextBox.Text)) { Clipboard.SetText(referenceTextBox.Text); MessageBoxHelper.Show(dialog, Resources.Strings.uT(), Resources.Strings.aG(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); } };
                    infoP.Controls.Add(copyRefButton);
                    Panel div1 = new Panel { Location = new Point(16, 93), Size = new Size(552, 1), BackColor = Color.FromArgb(226, 232, 240) };
                    infoP.Controls.Add(div1);

                    Label nameCap = new Label { Text = Resources.Strings.bP(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(16, 102), Size = new Size(240, 18), UseMnemonic = false };
                    Label nameLabel = new Label { Text = opName, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(16, 121), Size = new Size(240, 22), AutoEllipsis = true, UseMnemonic = false };
                    infoP.Controls.Add(nameCap); infoP.Controls.Add(nameLabel);
                    Label contactCap = new Label { Text = Resources.Strings.bp(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(16, 146), Size = new Size(240, 18), UseMnemonic = false };
                    Label contactLabel = new Label { Text = opContact, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(16, 165), Size = new Size(240, 22), AutoEllipsis = true, UseMnemonic = false };
                    infoP.Controls.Add(contactCap); infoP.Controls.Add(contactLabel);
                    Panel div2 = new Panel { Location = new Point(264, 102), Size = new Size(1, 84), BackColor = Color.FromArgb(226, 232, 240) };
                    infoP.Controls.Add(div2);
                    Label planCap = new Label { Text = Resources.Strings.bQ(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(280, 102), Size = new Size(288, 18), UseMnemonic = false };
                    Label planValue = new Label { Text = Resources.Strings.bq(), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129), Location = new Point(280, 121), Size = new Size(288, 22), AutoEllipsis = true, UseMnemonic = false };
                    infoP.Controls.Add(planCap); infoP.Controls.Add(planValue);
                    Label detailCap = new Label { Text = Resources.Strings.bR(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(280, 146), Size = new Size(288, 18), UseMnemonic = false };
                    Label detailValue = new Label { Text = Resources.Strings.bq(), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(217, 119, 6), Location = new Point(280, 165), Size = new Size(288, 22), AutoEllipsis = true, UseMnemonic = false };
                    infoP.Controls.Add(detailCap); infoP.Controls.Add(detailValue);
                    Label infoNote = new Label { Text = Resources.Strings.br(), Font = new Font(Resources.Strings.G(), 8f, FontStyle.Italic), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(16, 192), Size = new Size(552, 18), UseMnemonic = false };
                    infoP.Controls.Add(infoNote);
                    dialog.Controls.Add(infoP);

                    Panel bankP = new Panel { Location = new Point(20, 411), Size = new Size(584, 180), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
                    Label bankH = new Label { Text = Resources.Strings.bS(), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(16, 10), AutoSize = true, UseMnemonic = false };
                    bankP.Controls.Add(bankH);
                    Label bankCap1 = new Label { Text = Resources.Strings.bs(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(16, 36), Size = new Size(240, 18), UseMnemonic = false };
                    Label bankVal1 = new Label { Text = Resources.Strings.bT(), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(16, 55), Size = new Size(240, 22), AutoEllipsis = true, UseMnemonic = false };
                    bankP.Controls.Add(bankCap1); bankP.Controls.Add(bankVal1);
                    Label bankCap2 = new Label { Text = Resources.Strings.bt(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(16, 82), Size = new Size(240, 18), UseMnemonic = false };
                    Label bankVal2 = new Label { Text = Resources.Strings.bU(), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(2, 132, 199), Location = new Point(16, 101), Size = new Size(240, 22), AutoEllipsis = true, UseMnemonic = false };
                    bankP.Controls.Add(bankCap2); bankP.Controls.Add(bankVal2);
                    Panel div3 = new Panel { Location = new Point(264, 36), Size = new Size(1, 86), BackColor = Color.FromArgb(226, 232, 240) };
                    bankP.Controls.Add(div3);
                    Label bankCap3 = new Label { Text = Resources.Strings.bu(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(280, 36), Size = new Size(288, 18), UseMnemonic = false };
                    Label bankVal3 = new Label { Text = Resources.Strings.bV(), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(280, 55), Size = new Size(288, 22), AutoEllipsis = true, UseMnemonic = false };
                    bankP.Controls.Add(bankCap3); bankP.Controls.Add(bankVal3);
                    Label bankCap4 = new Label { Text = Resources.Strings.bv(), Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(280, 82), Size = new Size(288, 18), UseMnemonic = false };
                    Label bankVal4 = new Label { Text = Resources.Strings.bW(), Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129), Location = new Point(280, 101), Size = new Size(288, 22), AutoEllipsis = true, UseMnemonic = false };
                    bankP.Controls.Add(bankCap4); bankP.Controls.Add(bankVal4);
                    Panel div4 = new Panel { Location = new Point(16, 128), Size = new Size(552, 1), BackColor = Color.FromArgb(226, 232, 240) };
                    bankP.Controls.Add(div4);
                    Label bankHint = new Label { Text = Resources.Strings.bw(), Font = new Font(Resources.Strings.G(), 8.2f, FontStyle.Italic), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(16, 138), Size = new Size(552, 34) };
                    bankP.Controls.Add(bankHint);
                    dialog.Controls.Add(bankP);

                    Color bBack = Color.FromArgb(15, 23, 42), bFore = Color.FromArgb(56, 189, 248), bBorder = Color.FromArgb(56, 189, 248);
                    Font bFont = new Font(Resources.Strings.G(), 9f, FontStyle.Bold);

                    Button closeButton = new Button { Text = Resources.Strings.bX(), Font = bFont, Location = new Point(20, 608), Size = new Size(188, 46), BackColor = bBack, ForeColor = bFore, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    closeButton.FlatAppearance.BorderColor = bBorder;
                    closeButton.Click += (gv, ge) => dialog.Close();
                    dialog.Controls.Add(closeButton);

                    Button regButton = new Button { Text = Resources.Strings.bx(), Font = bFont, Location = new Point(218, 608), Size = new Size(188, 46), BackColor = bBack, ForeColor = bFore, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                    regButton.FlatAppearance.BorderColor = bBorder;
                    regButton.Click += (gv, ge) =>
                    {
                        string dateKey = DateTime.Now.ToString(Resources.Strings.ut());
                        int attempts = 0;
                        try
                        {
                            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Resources.Strings.A(), false))
                            {
                                if (key != null)
                                {
                                    object value = key.GetValue(Resources.Strings.uU() + dateKey);
                                    if (value != null) attempts = Convert.ToInt32(value);
                                }
                            }
                        }
                        catch { }
                        if (attempts >= 3) { MessageBoxHelper.Show(dialog, Resources.Strings.uu(), Resources.Strings.uV(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }

                        using (Form attemptDialog = new Form())
                        {
                            attemptDialog.Text = Resources.Strings.uv(); attemptDialog.Size = new Size(460, 310); attemptDialog.StartPosition = FormStartPosition.CenterParent; attemptDialog.FormBorderStyle = FormBorderStyle.FixedDialog; attemptDialog.MaximizeBox = false; attemptDialog.MinimizeBox = false;
                            attemptDialog.BackColor = Color.FromArgb(248, 250, 252); attemptDialog.Font = new Font(Resources.Strings.G(), 9.5f);
                            Label aTitle = new Label { Text = Resources.Strings.uW(), Location = new Point(20, 15), Size = new Size(410, 24), Font = new Font(Resources.Strings.G(), 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) };
                            Label aRemain = new Label { Text = Resources.Strings.uw() + (3 - attempts) + Resources.Strings.uX(), Location = new Point(20, 40), Size = new Size(410, 20), Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Italic), ForeColor = Color.FromArgb(2, 132, 199) };
                            Label aNameCap = new Label { Text = Resources.Strings.ux(), Location = new Point(20, 72), AutoSize = true, Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
                            TextBox nameInput = new TextBox { Text = userNameTextBox != null ? userNameTextBox.Text.Trim() : Resources.Strings.E(), Location = new Point(20, 94), Size = new Size(400, 26), Font = new Font(Resources.Strings.G(), 9.5f), BorderStyle = BorderStyle.FixedSingle };
                            Label aPhoneCap = new Label { Text = Resources.Strings.uY(), Location = new Point(20, 130), AutoSize = true, Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85) };
                            TextBox phoneInput = new TextBox { Text = contactTextBox != null ? contactTextBox.Text.Trim() : Resources.Strings.E(), Location = new Point(20, 152), Size = new Size(400, 26), Font = new Font(Resources.Strings.G(), 9.5f), BorderStyle = BorderStyle.FixedSingle };
                            Button submitButton = new Button { Text = Resources.Strings.uy(), Location = new Point(20, 205), Size = new Size(195, 42), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(56, 189, 248), FlatStyle = FlatStyle.Flat, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), Cursor = Cursors.Hand };
                            submitButton.FlatAppearance.BorderColor = Color.FromArgb(56, 189, 248);
                            Button cancelButton = new Button { Text = Resources.Strings.Bq(), Location = new Point(225, 205), Size = new Size(195, 42), BackColor = Color.FromArgb(241, 245, 249), ForeColor = Color.FromArgb(71, 85, 105), FlatStyle = FlatStyle.Flat, Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold), Cursor = Cursors.Hand };
                            cancelButton.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
                            cancelButton.Click += (sv, se) => attemptDialog.Close();
                            submitButton.Click += (sv, se) =>
                            {
                                string name = nameInput.Text.Trim();
                                string phone = phoneInput.Text.Trim();
                                if (string.IsNullOrEmpty(name)) { MessageBoxHelper.Show(attemptDialog, Resources.Strings.vf(), Resources.Strings.vG(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); nameInput.Focus(); return; }
                                if (string.IsNullOrEmpty(phone) || phone.Length < 10) { MessageBoxHelper.Show(attemptDialog, Resources.Strings.vg(), Resources.Strings.vH(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); phoneInput.Focus(); return; }
                                int attemptNumber = attempts + 1;
                                try
                                {
                                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Resources.Strings.A()))
                                    {
                                        if (key != null) key.SetValue(Resources.Strings.uU() + dateKey, attemptNumber, RegistryValueKind.DWord);
                                    }
                                }
                                catch { }
                                if (userNameTextBox != null) userNameTextBox.Text = name;
                                if (contactTextBox != null) contactTextBox.Text = phone;
                                nameLabel.Text = name;
                                contactLabel.Text = phone;
                                string regReference = !string.IsNullOrEmpty(status.Subject) ? status.Subject : machineIdTextBox != null ? machineIdTextBox.Text.Trim() : LicenseManager.GetMachineId();
                                System.Threading.ThreadPool.QueueUserWorkItem(regState =>
                                {
                                    try
                                    {
                                        string server = LicenseManager.GetServerAddress();
                                        string body = string.Format(Resources.Strings.vo(), regReference, name.Replace(Resources.Strings.cP(), Resources.Strings.EL()), phone.Replace(Resources.Strings.cP(), Resources.Strings.EL()), attemptNumber, dateKey);
                                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.TrimEnd('/') + Resources.Strings.uq());
                                        request.Method = Resources.Strings.Dw();
                                        request.ContentType = Resources.Strings.Dv();
                                        request.Timeout = 4000;
                                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                                        request.ContentLength = bytes.Length;
                                        using (Stream requestStream = request.GetRequestStream()) requestStream.Write(bytes, 0, bytes.Length);
                                        using (WebResponse response = request.GetResponse()) { }
                                    }
                                    catch { }
                                });
                                attemptDialog.Close();
                                MessageBoxHelper.Show(dialog, Resources.Strings.vh() + name + Resources.Strings.vI() + phone + Resources.Strings.vi() + (3 - attemptNumber) + Resources.Strings.vJ(), Resources.Strings.CC(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            };
                            attemptDialog.Controls.Add(aTitle); attemptDialog.Controls.Add(aRemain); attemptDialog.Controls.Add(aNameCap); attemptDialog.Controls.Add(nameInput);
                            attemptDialog.Controls.Add(aPhoneCap); attemptDialog.Controls.Add(phoneInput); attemptDialog.Controls.Add(submitButton); attemptDialog.Controls.Add(cancelButton);
                            attemptDialog.ShowDialog(dialog);
                        }
                    };
                    dialog.Controls.Add(regButton);

                    if (status.IsEnabled)
                    {
                        Button confirmButton = new Button { Text = Resources.Strings.bY(), Font = bFont, Location = new Point(416, 608), Size = new Size(188, 46), BackColor = bBack, ForeColor = bFore, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                        confirmButton.FlatAppearance.BorderColor = bBorder;
                        confirmButton.Click += (gv, ge) =>
                        {
                            if (status.State == LicenseState.Trial) LicenseManager.UpdateFile(true);
                            paymentCompleted = true;
                            this.IsCompleted = true;
                            dialog.Close();
                            this.Close();
                        };
                        dialog.Controls.Add(confirmButton);
                    }
                    else
                    {
                        Button cancelButton = new Button { Text = Resources.Strings.by(), Font = bFont, Location = new Point(416, 608), Size = new Size(188, 46), BackColor = bBack, ForeColor = bFore, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
                        cancelButton.FlatAppearance.BorderColor = bBorder;
                        cancelButton.Click += (gv, ge) => dialog.Close();
                        dialog.Controls.Add(cancelButton);
                    }

                    dialog.Shown += (gv, ge) =>
                    {
                        referenceTextBox.SelectionLength = 0;
                        closeButton.Focus();
                        System.Threading.ThreadPool.QueueUserWorkItem(checkState =>
                        {
                            string planText = Resources.Strings.E();
                            string detailText = Resources.Strings.E();
                            string payerName = Resources.Strings.E();
                            string payerAccount = Resources.Strings.E();
                            bool found = false;
                            try
                            {
                                string server = LicenseManager.GetServerAddress();
                                string machineId = LicenseManager.GetMachineId();
                                string url = server.TrimEnd('/') + Resources.Strings.uZ() + Uri.EscapeDataString(reference) + Resources.Strings.uz() + Uri.EscapeDataString(machineId);
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                                req.Method = Resources.Strings.Nx(); req.Timeout = 2000;
                                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                                using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                                {
                                    string htmlRes = reader.ReadToEnd();
                                    if (htmlRes.Contains(Resources.Strings.VA()) || htmlRes.Contains(Resources.Strings.DX()))
                                    {
                                        found = true;
                                        Match mP = Regex.Match(htmlRes, Resources.Strings.Va()); if (mP.Success) planText = mP.Groups[1].Value.Trim();
                                        Match mD = Regex.Match(htmlRes, Resources.Strings.VB()); if (mD.Success) detailText = mD.Groups[1].Value.Trim();
                                        Match mN = Regex.Match(htmlRes, Resources.Strings.Vb()); if (mN.Success) payerName = mN.Groups[1].Value.Trim();
                                        Match mA = Regex.Match(htmlRes, Resources.Strings.VC()); if (mA.Success) payerAccount = mA.Groups[1].Value.Trim();
                                    }
                                }
                            }
                            catch { }

                            if (!found)
                            {
                                try
                                {
                                    string localSlotF = Resources.Strings.Vc();
                                    string localUsersF = Resources.Strings.VD();
                                    if (File.Exists(localSlotF))
                                    {
                                        string slotText = File.ReadAllText(localSlotF, Encoding.UTF8);
                                        MatchCollection slotMatches = Regex.Matches(slotText, Resources.Strings.Vd() + Regex.Escape(reference) + Resources.Strings.VE(), RegexOptions.IgnoreCase);
                                        foreach (Match slotMatch in slotMatches)
                                        {
                                            string entry = slotMatch.Value;
                                            if (Regex.IsMatch(entry, Resources.Strings.Ve(), RegexOptions.IgnoreCase))
                                            {
                                                Match mD = Regex.Match(entry, Resources.Strings.VF());
                                                if (mD.Success) detailText = mD.Groups[1].Value.Trim();
                                                Match mP = Regex.Match(entry, Resources.Strings.Vf());
                                                if (mP.Success) planText = mP.Groups[1].Value.Trim();
                                            }
                                        }
                                        found = true;
                                    }
                                    if (File.Exists(localUsersF))
                                    {
                                        string usersText = File.ReadAllText(localUsersF, Encoding.UTF8);
                                        MatchCollection userMatches = Regex.Matches(usersText, Resources.Strings.Vd() + Regex.Escape(reference) + Resources.Strings.VE(), RegexOptions.IgnoreCase);
                                        foreach (Match userMatch in userMatches)
                                        {
                                            string entry = userMatch.Value;
                                            Match mPlan = Regex.Match(entry, Resources.Strings.VG());
                                            if (mPlan.Success && string.IsNullOrEmpty(planText))
                                            {
                                                string code = mPlan.Groups[1].Value.Trim().ToUpper();
                                                if (code == Resources.Strings.aI()) planText = Resources.Strings.Vg();
                                                else if (code == Resources.Strings.F()) planText = Resources.Strings.VH();
                                                else if (code == Resources.Strings.ai()) planText = Resources.Strings.Vh();
                                                else if (code == Resources.Strings.aJ()) planText = Resources.Strings.VI();
                                                else if (code == Resources.Strings.nm()) planText = Resources.Strings.Vi();
                                                else if (code == Resources.Strings.Od()) planText = Resources.Strings.VJ();
                                                else if (code == Resources.Strings.nN()) planText = Resources.Strings.Vj();
                                                else planText = code;
                                            }
                                            Match mName = Regex.Match(entry, Resources.Strings.VK());
                                            if (mName.Success)
                                            {
                                                string nm = mName.Groups[1].Value.Trim();
                                                if (!nm.StartsWith(Resources.Strings.Vk()) && !nm.Contains(Resources.Strings.VL())) payerName = nm;
                                            }
                                            Match mAcc = Regex.Match(entry, Resources.Strings.Vl());
                                            if (mAcc.Success)
                                            {
                                                string acc = mAcc.Groups[1].Value.Trim();
                                                if (acc != Resources.Strings.CX() && acc != Resources.Strings.bI() && !acc.Contains(Resources.Strings.VL())) payerAccount = acc;
                                            }
                                        }
                                        found = true;
                                    }
                                }
                                catch { }
                            }

                            if (string.IsNullOrEmpty(detailText))
                            {
                                string savedOrder, savedPlan, savedTime;
                                LoadRegistryValues(out savedOrder, out savedPlan, out savedTime);
                                if (!string.IsNullOrEmpty(savedOrder))
                                {
                                    detailText = savedOrder;
                                    if (string.IsNullOrEmpty(planText)) planText = savedPlan;
                                    found = true;
                                }
                            }

                            string statusText = Resources.Strings.bq();
                            string statusDetail = Resources.Strings.bq();
                            if (status.State == LicenseState.Activated)
                            {
                                statusText = Resources.Strings.VM();
                                statusDetail = !string.IsNullOrEmpty(detailText) ? detailText : found ? Resources.Strings.Vm() : Resources.Strings.bq();
                            }
                            else if (status.State == LicenseState.ActivatedUntil)
                            {
                                if (!string.IsNullOrEmpty(planText)) statusText = planText + Resources.Strings.VN() + status.Retries + Resources.Strings.Vn();
                                else if (found) statusText = Resources.Strings.VO() + status.Retries + Resources.Strings.Vn();
                                else statusText = Resources.Strings.bq();
                                if (!string.IsNullOrEmpty(detailText)) statusDetail = detailText;
                                else if (found) statusDetail = Resources.Strings.Vo();
                                else statusDetail = Resources.Strings.bq();
                            }
                            else if (status.State == LicenseState.Trial)
                            {
                                statusText = Resources.Strings.VP() + status.Limit + Resources.Strings.Vp();
                                statusDetail = !string.IsNullOrEmpty(detailText) ? detailText : Resources.Strings.VQ();
                            }
                            else if (status.State == LicenseState.TrialUsedUp)
                            {
                                statusText = Resources.Strings.Vq();
                                statusDetail = !string.IsNullOrEmpty(detailText) ? detailText : Resources.Strings.VQ();
                            }
                            else
                            {
                                statusText = Resources.Strings.VR();
                                statusDetail = !string.IsNullOrEmpty(detailText) ? detailText : Resources.Strings.bq();
                            }

                            if (dialog.IsHandleCreated && !dialog.IsDisposed)
                            {
                                dialog.BeginInvoke((Action)(() =>
                                {
                                    if (!dialog.IsDisposed)
                                    {
                                        planValue.Text = statusText;
                                        detailValue.Text = statusDetail;
                                        if (!string.IsNullOrEmpty(payerName)) { if (nameLabel.Text == Environment.UserName || string.IsNullOrEmpty(nameLabel.Text)) nameLabel.Text = payerName; }
                                        if (!string.IsNullOrEmpty(payerAccount) && contactLabel.Text == Resources.Strings.bI()) contactLabel.Text = payerAccount;
                                    }
                                }));
                            }
                        });
                    };

                    this.Hide();
                    try
                    {
                        dialog.ShowDialog();
                    }
                    finally
                    {
                        if (!paymentCompleted && !this.IsDisposed)
                        {
                            base.Show();
                            this.Activate();
                        }
                    }
                }
            }
            catch
            {
                if (!this.IsDisposed && !this.Visible) base.Show();
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (pollTimer != null) { pollTimer.Stop(); pollTimer.Dispose(); pollTimer = null; }
        }

        private void OnShown(object sender, EventArgs e) { this.UpdatePaymentInfo(); }

        private void OnProfileChanged(object sender, EventArgs e)
        {
            StorageItem selected = profileComboBox.SelectedItem as StorageItem;
            if (selected != null && !string.IsNullOrEmpty(selected.Version))
            {
                machineIdTextBox.Text = selected.Version;
                LicenseManager.SelectMachineIdDrive(selected.Version);
                this.RefreshLicenseStatus();
                this.UpdatePaymentInfo();
            }
        }

        private void OnCopyMachineIdClick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(machineIdTextBox.Text)) { Clipboard.SetText(machineIdTextBox.Text); MessageBoxHelper.Show(this, Resources.Strings.bZ(), Resources.Strings.aG(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
        }

        private void OnPasteKeyClick(object sender, EventArgs e)
        {
            if (Clipboard.ContainsText()) licenseKeyTextBox.Text = Clipboard.GetText().Trim();
        }

        private void OnCheckPaymentClick(object sender, EventArgs e) { this.CheckPayment(true); }
        private void OnRegisterClick(object sender, EventArgs e) { this.ShowRegistrationDialog(); }
        private void OnPaymentClick(object sender, EventArgs e) { this.ShowPaymentDialog(); }
        private static void OnGroupClick(object sender, EventArgs e) { try { System.Diagnostics.Process.Start(Resources.Strings.bz()); } catch { } }
        private void OnContactClick(object sender, EventArgs e) { this.ShowContactDialog(); }
        private void OnUpdateClick(object sender, EventArgs e) { try { UpdateForm.ShowSingleInstance(false, null); } catch (Exception ex) { MessageBoxHelper.Show(this, Resources.Strings.CA() + ex.Message, Resources.Strings.Ca(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); } }
        private void OnCopyAccountClick(object sender, EventArgs e) { Clipboard.SetText(Resources.Strings.CB()); MessageBoxHelper.Show(this, Resources.Strings.Cb(), Resources.Strings.CC(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
        private void OnCopyMemoClick(object sender, EventArgs e) { if (!string.IsNullOrEmpty(paymentMemo)) { Clipboard.SetText(paymentMemo); MessageBoxHelper.Show(this, Resources.Strings.Cc() + paymentMemo, Resources.Strings.CC(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); } }
        private static void OnContactLinkClick(object sender, EventArgs e) { try { System.Diagnostics.Process.Start(Resources.Strings.CD()); } catch { } }
    }
}
