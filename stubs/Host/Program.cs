// Stand-in for AutoCAD itself: does AutoCAD's part for the add-in and no more. It opens a drawing,
// loads the add-in and calls Initialize, runs the [CommandMethod] named by each input line with
// the next lines answering its prompts, prints what each command changed in the drawing, runs the
// text a command queued, and calls Terminate at the end of input.
//   mono AcadHost.exe [drawing.txt] [--save out.txt] [--close-dialogs] [--addin path/DrawAutoNet.dll]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AcadStandIn;
using Autodesk.AutoCAD.Runtime;

namespace AcadHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string drawing = null, save = null;
            string addin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DrawAutoNet.dll");
            bool closeDialogs = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
                else if (args[i] == "--addin" && i + 1 < args.Length) addin = args[++i];
                else if (args[i] == "--close-dialogs") closeDialogs = true;
                else if (!args[i].StartsWith("--") && drawing == null) drawing = args[i];
                else { Console.Error.WriteLine("usage: AcadHost.exe [drawing.txt] [--save out.txt] [--close-dialogs] [--addin DrawAutoNet.dll]"); return 2; }
            }

            if (drawing != null) HostSession.Open(drawing); else HostSession.New();
            Console.WriteLine("[drawing] " + (drawing ?? "new") + ", " + HostSession.Snapshot().Count + " records");
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            HostSession.CloseDialogs = closeDialogs;

            // As AutoCAD loads an add-in: every IExtensionApplication is created and initialised,
            // and every [CommandMethod] is registered under its name.
            Assembly assembly = Assembly.LoadFrom(addin);
            Type[] types = assembly.GetTypes();
            var apps = types.Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t)).ToList();
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (MethodInfo method in types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)))
                foreach (CommandMethodAttribute attribute in method.GetCustomAttributes<CommandMethodAttribute>())
                    commands[attribute.GlobalName] = method;
            foreach (IExtensionApplication app in apps) Run(app.Initialize);

            HostSession.ReadInputFrom(Console.In);
            var instances = new Dictionary<Type, object>();   // one per command class, as for one document
            string line;
            while ((line = HostSession.NextLine()) != null)
            {
                string name = line.Trim().TrimStart('_', '.');
                if (name.Length == 0) continue;
                HostSession.WriteLine("Command: " + line.Trim());
                if (!commands.TryGetValue(name, out MethodInfo method))
                {
                    HostSession.WriteLine($"Unknown command \"{name.ToUpperInvariant()}\".");
                    continue;
                }
                IList<string> before = HostSession.Snapshot();
                Run(() =>
                {
                    object target = null;
                    if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
                        instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
                    method.Invoke(target, null);
                });
                foreach (string change in HostSession.Changes(before, HostSession.Snapshot())) HostSession.WriteLine(change);
                // Queued text runs next; each space or line break in it is an Enter.
                while (HostSession.Queued.Count > 0)
                {
                    List<string> typed = HostSession.Queued.Dequeue().Split(' ', '\n').ToList();
                    if (typed.Count > 1 && typed.Last().Length == 0) typed.RemoveAt(typed.Count - 1);
                    HostSession.Insert(typed.ToArray());
                }
            }

            foreach (IExtensionApplication app in apps) Run(app.Terminate);
            if (save != null) HostSession.Save(save);
            return 0;
        }

        /// <summary>Reports an exception that escapes the add-in as AutoCAD's command line does.</summary>
        private static void Run(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                HostSession.WriteLine("; error: " + inner.GetType().FullName + ": " + inner.Message);
            }
        }
    }
}
