/*
 * Registers the add-in's command-line commands with AutoCAD and passes most of them through
 * EnsureLicensed before handing off to a tool class. EnsureLicensed reads LicenseManager, may show
 * the MainForm activation dialog, and returns true only when the command may go ahead. RunMacro
 * and LOADTOOLBAR find a bundled macro project by probing the add-in folder, then its parent
 * folder, then a default path, and then queue a command string on the active document. The shared
 * state is LicenseManager's, plus a cached WaitCallback that the server command uses to re-check
 * the server on a pool thread. A few commands (reset, help, update, activation, licence info,
 * server setup and library block counts) skip the licence gate.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using App;
using Resources;

namespace DrawAutoNet
{
    /// <summary>
    /// Each command reads the active document afresh when it runs. Commands that can run with no
    /// drawing open pass a null editor to EnsureLicensed, which then skips messages but still shows
    /// its dialogs.
    /// </summary>
    public class DrawAutoCommands
    {
        /// <summary>
        /// Created on the first successful server change and reused for every later background
        /// check. It is static, so all instances share the one delegate.
        /// </summary>
        private static System.Threading.WaitCallback serverCheckCallback;

        /// <summary>
        /// Returns true only when the machine is licensed, and on the normal paths
        /// UpdateChecker.CheckLicense must pass as well. There are three stages: a copy-lock check,
        /// a status check, and an activation dialog as the last resort. When ed is null, nothing is
        /// printed but dialogs still appear.
        /// </summary>
        private static bool EnsureLicensed(Editor ed)
        {
            // When the copy is locked, one live server check (timeout argument 1500) runs first.
            // Exceptions are swallowed, so an unreachable server simply falls through to
            // re-reading the flag.
            if(LicenseManager.IsCopyLocked)
            {
                try
                {
                    LicenseManager.CheckWindowsServerNow(LicenseManager.GetEncryptedServer(), true, 1500);
                }
                catch
                {
                }

                // The flag is read again because the server check above may have cleared it. If it
                // was cleared, control drops into the normal status check below.
                if(LicenseManager.IsCopyLocked)
                {
                    if(ed != null) ed.WriteMessage(Strings.CopyNoticeText);
                    // The notice dialog appears at most once per session. The flag is set before
                    // the dialog opens, so even a dialog closed without completing is not shown
                    // again, and later calls only print the notice and return false.
                    if(!LicenseManager.ShownThisSession)
                    {
                        LicenseManager.ShownThisSession = true;
                        MainForm copyNoticeForm = new MainForm();
                        Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(copyNoticeForm);
                        // Returns the dialog's result directly. On this path the status read and
                        // the UpdateChecker step below are not reached.
                        return copyNoticeForm.IsCompleted;
                    }
                    return false;
                }
            }

            // The status is read once and used both for the message branch and for the decision. A
            // change made while the activation dialog is open is therefore not reflected in
            // firstCheck.
            TaskRecord firstCheck = LicenseManager.GetLicenseStatus();
            // Edition state is refreshed whichever way the status came out, before any message or
            // dialog.
            if(firstCheck.IsEnabled)
            {
                LibraryAccess.RefreshEditionStateFromApi();
            }
            else
            {
                LibraryAccess.RefreshEditionStateFromApi();
            }

            if(firstCheck.IsEnabled)
            {
                // Even an enabled licence must pass UpdateChecker.CheckLicense. If it fails, the
                // method returns false at once without offering activation.
                if(!UpdateChecker.CheckLicense(ed, false))
                {
                    return false;
                }

                if(ed != null)
                    ed.WriteMessage(string.Format(Strings.ActiveLicenseTextTemplate, firstCheck.Remarks));
                return true;
            }

            if(ed != null)
            {
                // The message depends on the state: Expired and ExpiredInGrace share one body,
                // Inactive and Suspended each have their own, and any other state gets the
                // copy-notice template. Every branch includes Remarks, but Suspended prefixes it
                // with a resource label instead of the inline text.
                if(firstCheck.State == LicenseState.Expired || firstCheck.State == LicenseState.ExpiredInGrace)
                {
                    ed.WriteMessage(Strings.ExpiredNoticeTitle);
                    ed.WriteMessage("  Máy: " + firstCheck.Remarks);
                    ed.WriteMessage(Strings.ExpiredNoticeBody);
                    ed.WriteMessage(Strings.ExpiredNoticeFooter);
                }
                else if(firstCheck.State == LicenseState.Inactive)
                {
                    ed.WriteMessage(Strings.ExpiredNoticeTitle);
                    ed.WriteMessage("  Máy: " + firstCheck.Remarks);
                    ed.WriteMessage(Strings.DisabledNoticeBody);
                    ed.WriteMessage(Strings.ExpiredNoticeFooter);
                }
                else if(firstCheck.State == LicenseState.Suspended)
                {
                    ed.WriteMessage(Strings.ExpiredNoticeTitle);
                    ed.WriteMessage(Strings.SuspendedMachineLabel + firstCheck.Remarks);
                    ed.WriteMessage(Strings.SuspendedNoticeBody);
                    ed.WriteMessage(Strings.ExpiredNoticeFooter);
                }
                else
                {
                    ed.WriteMessage(string.Format(Strings.CopyNoticeTextTemplate, firstCheck.Remarks));
                }
            }

            // Every state that is not enabled reaches this dialog, including when ed is null. A
            // completed activation still has to pass UpdateChecker.CheckLicense before the method
            // returns true.
            MainForm activationForm = new MainForm();
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(activationForm);

            if(activationForm.IsCompleted)
            {
                if(!UpdateChecker.CheckLicense(ed, false))
                {
                    return false;
                }

                if(ed != null)
                    ed.WriteMessage(Strings.ActivationSuccessText);
                return true;
            }

            // Reached when the dialog closes without completing, so the command is refused.
            if(ed != null)
                ed.WriteMessage(Strings.ActivationFailedText);
            return false;
        }

        /// <summary>
        /// Probes for Strings.DvbFileName in the add-in's own folder, then in that folder's parent,
        /// then at DefaultAppDvbPath, and returns the first path that exists. If none exists, or
        /// any step throws, it still returns DefaultAppDvbPath, so callers must check that the file
        /// exists themselves.
        /// </summary>
        public static string GetDvbPath()
        {
            try
            {
                string addinDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string dvbInAddin = Path.Combine(addinDir, Strings.DvbFileName);
                if(File.Exists(dvbInAddin)) return dvbInAddin;

                // If the add-in sits at a drive root, GetParent returns null and reading FullName
                // throws. The catch below then sends the result to the default path.
                string acadDir = Directory.GetParent(addinDir).FullName;
                string dvbInAcad = Path.Combine(acadDir, Strings.DvbFileName);
                if(File.Exists(dvbInAcad)) return dvbInAcad;

                string fallbackApp = Strings.DefaultAppDvbPath;
                if(File.Exists(fallbackApp)) return fallbackApp;
            } catch {}

            return Strings.DefaultAppDvbPath;
        }

        /// <summary>
        /// Steps run in a fixed order: active document, licence gate, path lookup, registry
        /// settings, COM load, and finally the queued run command. It returns silently when no
        /// drawing is active, before any licence check.
        /// </summary>
        public static void RunMacro(string macroName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Editor ed = doc.Editor;

            if(!EnsureLicensed(ed)) return;

            string dvbPath = GetDvbPath();
            // GetDvbPath can return a default path that does not exist, so the file is checked
            // here before anything is written or sent.
            if(!File.Exists(dvbPath))
            {
                ed.WriteMessage(string.Format(Strings.DvbNotFoundTemplate, dvbPath));
                return;
            }

            // 0. Make sure AutoCAD's security policy does not block the DVB
            try
            {
                // CreateSubKey opens the current-user key, or creates it if it is missing. Both
                // values are set to Strings.DwordConfirmValue, and any failure is ignored so that
                // the macro run is still attempted.
                using(Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Strings.VbaSecurityRegistryPath))
                {
                    key.SetValue(Strings.LoadDvbsValue, Strings.DwordConfirmValue);
                    key.SetValue(Strings.OverrideDvbsValue, Strings.DwordConfirmValue);
                }
            } catch { }

            // 1. Try loading it silently through the AutoCAD application's COM API
            try {
                // A late-bound call through reflection on the COM application object: the method
                // name comes from resources and the only argument is dvbPath. Failures are ignored
                // because the command-line step below runs anyway.
                object acadObj = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                if(acadObj != null) {
                    Type acadType = acadObj.GetType();
                    acadType.InvokeMember(Strings.LoadDvbsAsyncMethodName, System.Reflection.BindingFlags.InvokeMethod, null, acadObj, new object[] { dvbPath });
                }
            } catch {}

            // 2. Send the macro run command through the command line
            string dvbPathForAutocad = dvbPath.Replace(Strings.ForwardSlash, Strings.DoubleBackslash);
            // Each Strings.ForwardSlash in the path is replaced with Strings.DoubleBackslash
            // before the path goes into the template. The escaped path is argument 0 and macroName
            // is argument 1.
            string vbarunArg = string.Format(Strings.VbaRunArgumentTemplate, dvbPathForAutocad, macroName);
            // SendStringToExecute only queues the text: activate is true, wrapUpInactiveDoc is
            // false and echo is off. The macro runs after the current command ends, so RunMacro
            // returns before the macro has executed.
            doc.SendStringToExecute(Strings.VbaPrefix + vbarunArg, true, false, false);
        }

        /// <summary>
        /// Opens the toolbar panel, but only after EnsureLicensed allows it. An editor is looked up
        /// only when a drawing is active.
        /// </summary>
        [CommandMethod("DA")]
        public void Command_VE()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc != null ? doc.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ToolbarForm.OpenPanel();
        }

        [CommandMethod("TOOLBAR")]
        public void Command_Toolbar()
        {
            // Delegates to Command_VE, so the licence gate runs exactly once and inside that
            // method.
            Command_VE();
        }

        [CommandMethod("DQ")]
        public void Command_DQ()
        {
            // Every gated command below follows this pattern. The editor is null when no drawing
            // is active, EnsureLicensed may still show the activation dialog, and the tool runs
            // only when it returns true.
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            QuickDrawTool.Run();
        }

        [CommandMethod("CB")]
        public void Command_CB()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // Same gate as DQ, but runs the multi-file variant of QuickDrawTool.
            QuickDrawTool.RunMultiFile();
        }

        [CommandMethod("DX")]
        public void RunDxTool()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // Same gate, then the single-wall variant of QuickDrawTool.
            QuickDrawTool.RunSingleWall();
        }

        [CommandMethod("XD")]
        public void Command_XD() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // Each of XD, MP, CT and DB maps one-to-one onto a ConvertTools entry point after the
            // gate.
            ConvertTools.RunXd();
        }

        [CommandMethod("MP")]
        public void Command_M2() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConvertTools.RunMp();
        }

        [CommandMethod("CT")]
        public void Command_CT() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConvertTools.RunCt();
        }

        [CommandMethod("DB")]
        public void Command_DB() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConvertTools.RunDb();
        }

        [CommandMethod("CC")]
        public void Command_CC() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // Opens a ConvertTools dialog instead of drawing directly.
            ConvertTools.ShowLIDialog();
        }

        [CommandMethod("MR")]
        public void Command_MM() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // MR, CV and ZZ each call a different ConvertTools line-drawing routine: automatic,
            // manual and draft-assisted.
            ConvertTools.DrawLines();
        }

        [CommandMethod("CV")]
        public void Command_CV() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConvertTools.DrawLinesManual();
        }

        [CommandMethod("ZZ")]
        public void Command_ZZ() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConvertTools.DrawLinesDraftAssisted();
        }

        [CommandMethod("AD")]
        public void Command_AD() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // Users type the registered command name, such as AD, RF or WS, not the method name.
            // The method names do not always match those commands.
            PipeSymbolTool.DrawElbowsStandard();
        }

        [CommandMethod("RF")]
        public void Command_OD() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // RF is registered on the method named Command_OD and draws metric elbows.
            PipeSymbolTool.DrawElbowsMetric();
        }

        [CommandMethod("WS")]
        public void Command_WS() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            PipeSymbolTool.DrawTeesMetric();
        }

        [CommandMethod("SW")]
        public void Command_SW() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // SW runs the same tee routine as WS, so the two commands behave alike.
            PipeSymbolTool.DrawTeesMetric();
        }

        [CommandMethod("WW")]
        public void Command_WW() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            PipeSymbolTool.DrawReducersStandard();
        }

        [CommandMethod("WF")]
        public void Command_WF() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            PipeSymbolTool.DrawReducersMetric();
        }

        [CommandMethod("CA")]
        public void Command_CA() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // CA draws standard tees, the counterpart of WS and SW.
            PipeSymbolTool.DrawTeesStandard();
        }

        [CommandMethod("BP")]
        public void Command_PR() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // BP opens the batch plot form after the gate.
            BatchPlotForm.ShowForm();
        }

        [CommandMethod("EE")]
        public void Command_EC() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // EE runs the Excel export after the gate.
            ExcelExport.Run();
        }

        [CommandMethod("TT")]
        public void Command_TT() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // TT runs the merge tool after the gate.
            MergeTool.Run();
        }

        [CommandMethod("QD")]
        public void Command_QD() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // QD, VC, VV and CD each call a different ConnectorTools routine after the gate.
            ConnectorTools.AddNumberedLeaders();
        }

        [CommandMethod("VC")]
        public void Command_VC() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConnectorTools.ConnectBlocksToPoint();
        }

        [CommandMethod("VV")]
        public void Command_VV() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConnectorTools.ConnectBlocksOrthogonal();
        }

        [CommandMethod("CD")]
        public void Command_CD() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            ConnectorTools.AddPolylinesToBlocks();
        }

        [CommandMethod("FD")]
        public void Command_NM() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            // FD and FF share PromptAndDrawOffset and differ only in this flag: FD passes false
            // and FF passes true.
            PipeSymbolTool.PromptAndDrawOffset(false);
        }

        [CommandMethod("FF")]
        public void Command_NMCN() {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;

            PipeSymbolTool.PromptAndDrawOffset(true);
        }

        [CommandMethod("RS")]
        public void Command_Reset() {
            // RS runs without a licence check.
            ConvertTools.ResetMergeLayerStyles();
        }

        [CommandMethod("RV")]
        public void Command_ResetView() {
            // RV, like RS, skips the licence gate.
            ConvertTools.ResetLineByLayerView();
        }

        [CommandMethod("LOADTOOLBAR")]
        public void Command_LoadToolbar()
        {
            // The gate runs before the try block, so an exception raised inside EnsureLicensed is
            // not caught by the handler below.
            if(!EnsureLicensed(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null)) return;

            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;

                // Starts from InitialToolbarDvbPath. A copy of ToolbarDvbFileName found in the
                // add-in folder, or failing that in its parent, replaces it. Errors during probing
                // are ignored, which leaves the initial value in place.
                string dvbPath = Strings.InitialToolbarDvbPath;
                try
                {
                    string addinDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    string dvbInAddin = Path.Combine(addinDir, Strings.ToolbarDvbFileName);
                    if (File.Exists(dvbInAddin)) dvbPath = dvbInAddin;
                    else
                    {
                        string acadDir = Directory.GetParent(addinDir).FullName;
                        string dvbInAcad = Path.Combine(acadDir, Strings.ToolbarDvbFileName);
                        if (File.Exists(dvbInAcad)) dvbPath = dvbInAcad;
                    }
                } catch {}

                // An empty or missing path falls back to DefaultToolbarDvbPath. That fallback is
                // checked again before use.
                if (string.IsNullOrEmpty(dvbPath) || !File.Exists(dvbPath)) { dvbPath = Strings.DefaultToolbarDvbPath; }

                if (File.Exists(dvbPath))
                {
                    // The path gets the same slash escaping as in RunMacro and is then put into
                    // the load template as argument 0.
                    string dvbPathForAutocad = dvbPath.Replace(Strings.ForwardSlash, Strings.DoubleBackslash);
                    doc.SendStringToExecute(string.Format(Strings.LoadToolbarTemplate, dvbPathForAutocad), true, false, false);
                    // Written right after the load is queued, before the queued command actually
                    // runs. It reports that the load was queued, not that it finished.
                    doc.Editor.WriteMessage(Strings.LoadCompletedText);
                }
                else
                {
                    doc.Editor.WriteMessage(Strings.FileNotFoundText);
                }
            }
            catch (System.Exception ex)
            {
                // The active document is read again here because doc is scoped to the try block.
                // If no drawing is active, the error is dropped.
                if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null)
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(Strings.LoadErrorPrefix + ex.Message + Strings.LoadErrorSuffix);
            }
        }

        [CommandMethod("HD")]
        public void Command_HuongDan()
        {
            // HD and HELP_DRAWAUTO both open the same command browser without a licence check.
            CommandBrowserForm.ShowWindow();
        }

        [CommandMethod("HELP_DRAWAUTO")]
        public void Command_HelpDrawAuto()
        {
            CommandBrowserForm.ShowWindow();
        }

        [CommandMethod("DA_FLOAT")]
        public void Command_DaFloat()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(!EnsureLicensed(ed)) return;
            ToolbarForm.ShowOrActivate();
        }

        [CommandMethod("ACTIVE")]
        public void Command_Active() {
            // Opens the activation dialog unconditionally. Its result is not read here.
            MainForm f = new MainForm();
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(f);
        }

        [CommandMethod("HL")]
        public void Command_BanQuyen()
        {
            // Shows the machine ID and status without requiring a licence, so the user can copy the ID and send it to the admin.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Editor ed = doc.Editor;

            // UpdateFile(false) supplies Subject and Remarks for the last two template slots. The
            // same summary text is printed and also shown in a message box.
            TaskRecord info = LicenseManager.UpdateFile(false);
            string summary = string.Format(Strings.LicenseSummaryTemplate, Strings.VersionText, Strings.PublisherName, Strings.ContactText, info.Subject, info.Remarks);
            ed.WriteMessage(summary);
            MessageBoxHelper.Show(summary, Strings.SoftwareTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        [CommandMethod("LOCKLIB")]
        public static void CmdLockLib()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            // No licence check; it only reports the count from LibraryAccess.CountLockedBlocks.
            int lockCount = LibraryAccess.CountLockedBlocks();
            if(ed != null) ed.WriteMessage(string.Format(Strings.LockedBlocksCountTextTemplate, lockCount));
        }

        [CommandMethod("UNLOCKLIB")]
        public static void CmdUnlockLib()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            // Requires IsEnabled from UpdateFile(false) instead of calling EnsureLicensed, so this
            // command never opens the activation dialog and only prints a message.
            TaskRecord info = LicenseManager.UpdateFile(false);
            if(!info.IsEnabled)
            {
                if(ed != null) ed.WriteMessage(Strings.UnlockRequiresActiveText);
                return;
            }
            int unlockCount = LibraryAccess.CountUnlockableBlocks();
            if(ed != null) ed.WriteMessage(string.Format(Strings.UnlockableBlocksCountTextTemplate, unlockCount));
        }

        [CommandMethod("LOCKBLOCK")]
        [CommandMethod("DA_LOCKBLOCK")]
        public static void CmdLockBlock()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            // Both command names run this method. The count comes from the current drawing's
            // database, and nothing runs when no drawing is active.
            int lockCount = LibraryAccess.GlobalLockBlockCount(doc.Database);
            if(doc.Editor != null) doc.Editor.WriteMessage(string.Format(Strings.GlobalLockBlockCountTextTemplate, lockCount));
        }

        [CommandMethod("DRAWAUTO_UPDATE")]
        [CommandMethod("CAPNHAT")]
        [CommandMethod("UPDATE")]
        public void Command_Update()
        {
            // Three command names open the same update form. ShowSingleInstance is passed false
            // and null.
            UpdateForm.ShowSingleInstance(false, null);
        }

        [CommandMethod("DRAWAUTO_SERVER")]
        public void Command_ConfigureServer()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            // Requires an editor because the command needs to prompt the user.
            if(ed == null) return;
            
            string currentServer = LicenseManager.GetServerAddress();
            ed.WriteMessage(string.Format(Strings.ServerTextTemplate, currentServer));
            
            PromptStringOptions pso = new PromptStringOptions(Strings.ServerPromptMessage);
            // Spaces are not allowed, so a space ends the input. Pressing Enter with nothing typed
            // still returns OK with an empty string, which is passed on as is after Trim.
            pso.AllowSpaces = false;
            PromptResult pr = ed.GetString(pso);
            
            if(pr.Status == PromptStatus.OK)
            {
                string newAddress = pr.StringResult.Trim();
                LicenseManager.SetEncryptedServer(newAddress);
                // The address is read back through GetServerAddress, so the message shows what
                // LicenseManager actually stored rather than the raw input.
                ed.WriteMessage(string.Format(Strings.ServerSetTextTemplate, LicenseManager.GetServerAddress()));
                ed.WriteMessage(Strings.ServerRestartHint);

                if(serverCheckCallback == null) serverCheckCallback = new System.Threading.WaitCallback(CheckServerInBackground);
                // The check runs on a thread-pool thread so the command returns immediately. Its
                // outcome is not reported on the command line.
                System.Threading.ThreadPool.QueueUserWorkItem(serverCheckCallback);
            }
        }

        [CommandMethod("CF")]
        public void Command_ClashFree()
        {
            // The gate runs first and the editor is looked up again afterwards, because the dialog
            // inside EnsureLicensed may have run in between.
            if(!EnsureLicensed(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null)) return;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(ed != null) ed.WriteMessage(Strings.ClashFreeOpenText);
            // CF opens the block insert form with the Strings.ClashFreeBlockSet set.
            BlockInsertForm.ShowForm(Strings.ClashFreeBlockSet);
        }

        [CommandMethod("AI")]
        public void Command_AiCopilot()
        {
            if(!EnsureLicensed(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null)) return;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor : null;
            if(ed != null) ed.WriteMessage(Strings.AiCopilotOpenText);
            // AI follows the same gate-then-message pattern as CF and then opens the layout
            // assistant palette.
            LayoutAssistantForm.OpenPalette();
        }

        /// <summary>
        /// Runs on a pool thread and ignores its state argument. It only calls LicenseManager with
        /// a 3000 argument and does not touch the editor or the document.
        /// </summary>
        private static void CheckServerInBackground(object state)
        {
            LicenseManager.RefreshServerStatus(3000);
        }
    }
}
