/*
 * Acts as the add-in's load and unload entry point. AutoCAD calls Initialize when the assembly
 * loads and Terminate when it unloads. Initialize passes the current synchronization context to
 * App.o and prints a banner if a drawing is open. It then starts an update check that reports back
 * through ReportUpdateStatus, and installs the help-key filter, which Terminate removes.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using App;
using Exception = System.Exception;

namespace DrawAutoNet
{
    public class DrawAutoApp : IExtensionApplication
    {
        /// <summary>
        /// Created on the first Initialize and reused afterwards, so every check is given the same
        /// delegate instance.
        /// </summary>
        private static Action<UpdateInfo> _updateHandler;
        
        public void Initialize()
        {
            try
            {
                // Any exception here is swallowed so the rest of start-up, including the banner
                // and the help hook, still runs.
                App.o.A(System.Threading.SynchronizationContext.Current);
            }
            catch { }
            App.l.C();
            App.l.D();
            
            // Null when no drawing is open at load time, in which case the whole banner is
            // skipped.
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument != null
                ? Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor
                : null;
            if (ed != null)
            {
                ed.WriteMessage(Resources.Strings.Kb());
                ed.WriteMessage(Resources.Strings.KC());
                ed.WriteMessage(string.Format(Resources.Strings.Kc(), Resources.Strings.KD()));
                ed.WriteMessage(Resources.Strings.Kd());
                ed.WriteMessage(Resources.Strings.KE());
                ed.WriteMessage(Resources.Strings.Ke());
            }
            
            if (_updateHandler == null)
            {
                _updateHandler = ReportUpdateStatus;
            }
            UpdateChecker.CheckAsync(_updateHandler, false, false);
            
            App.o.b();
            HelpKeyFilter.Install();
        }
        
        public void Terminate()
        {
            App.l.c();
            App.o.C();
            HelpKeyFilter.Uninstall();
        }
        
        /// <summary>
        /// Prints only for a licensed, non-exempt result. The blocked message receives ExpiryDate
        /// then LatestVersion, while the other receives them in reverse order, so each format
        /// string must keep its own placeholder order. Every exception is swallowed.
        /// </summary>
        private static void ReportUpdateStatus(UpdateInfo info)
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc != null && doc.Editor != null && info != null && info.IsLicensed && !info.IsExempt)
                {
                    if (info.IsBlocked)
                    {
                        doc.Editor.WriteMessage(string.Format(Resources.Strings.KF(), info.ExpiryDate, info.LatestVersion));
                    }
                    else
                    {
                        doc.Editor.WriteMessage(string.Format(Resources.Strings.Kf(), info.LatestVersion, info.ExpiryDate));
                    }
                }
            }
            catch { }
        }
    }
}
