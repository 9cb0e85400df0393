// Stand-in for AutoCAD's user side: the drawing that is open, the lines a user types, the text
// queued to run next and the windows on screen. Used by the host example and by in-process tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DocumentCollection = Autodesk.AutoCAD.ApplicationServices.DocumentCollection;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadStandIn
{
    public static class HostSession
    {
        private static readonly LinkedList<string> answers = new LinkedList<string>();
        private static BlockingCollection<string> input;
        private static bool atLineStart = true, pump = true;
        private static System.Threading.Timer dialogTimer;
        private static readonly HashSet<Form> reported = new HashSet<Form>();

        /// <summary>Where WriteMessage, prompts, queued text and reported windows are printed.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Text queued by SendStringToExecute or SendCommand, oldest first.</summary>
        public static Queue<string> Queued { get; } = new Queue<string>();

        public static Document Open(string path)
        {
            var db = new Database(false, true);
            db.ReadDwgFile(path, FileShare.Read, true, "");
            return Activate(new Document(db));
        }

        public static Document New() => Activate(new Document(new Database(true, true)));

        public static void Close() => Activate(null);

        public static void Save(string path) => DocumentCollection.Instance.MdiActiveDocument.Database.SaveAs(path);

        private static Document Activate(Document document)
        {
            DocumentCollection.Instance.MdiActiveDocument = document;
            Database.Working = document?.Database;
            return document;
        }

        /// <summary>Queues answers for the prompts to come, after those already queued.</summary>
        public static void Answer(params string[] lines)
        {
            foreach (string line in lines) answers.AddLast(line);
        }

        /// <summary>Puts lines ahead of the queued answers (queued command text runs before the user's next line).</summary>
        public static void Insert(params string[] lines)
        {
            for (int i = lines.Length - 1; i >= 0; i--) answers.AddFirst(lines[i]);
        }

        /// <summary>After the queued answers, lines come from this reader, read on a thread of its own.</summary>
        public static void ReadInputFrom(TextReader reader)
        {
            var lines = new BlockingCollection<string>();
            input = lines;
            new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The next queued answer, else the next input line, pumping WinForms messages while it
        /// waits (posted callbacks and modeless windows keep running); null when input is over.
        /// </summary>
        public static string NextLine()
        {
            if (answers.Count > 0)
            {
                string first = answers.First.Value;
                answers.RemoveFirst();
                return first;
            }
            if (input == null) return null;
            // Unattended (CloseDialogs), the windows a command left open are reported and closed
            // before the next line is read, as typed input would wait for them.
            for (int wait = 0; dialogTimer != null && pump && wait < 100 && VisibleForms().Any(); wait++)
            {
                try { Application.DoEvents(); } catch (Exception) { pump = false; }
                Thread.Sleep(20);
            }
            while (!input.IsCompleted)
            {
                if (input.TryTake(out string line, 20)) return line;
                try { if (pump) Application.DoEvents(); }
                catch (Exception) { pump = false; }   // no display: nothing to pump
            }
            return null;
        }

        /// <summary>Prints the prompt, then the answer it gets (or *Cancel* when input is over).</summary>
        internal static string Prompt(string message)
        {
            if (!atLineStart) Output.WriteLine();
            Output.Write(message + " ");
            string answer = NextLine();
            Output.WriteLine(answer ?? "*Cancel*");
            atLineStart = true;
            return answer;
        }

        internal static void Enqueue(string text)
        {
            WriteLine("[queued] " + text.TrimEnd());
            Queued.Enqueue(text);
        }

        internal static void Write(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            Output.Write(text);
            atLineStart = text.EndsWith("\n");
        }

        /// <summary>Writes text on a line of its own.</summary>
        public static void WriteLine(string text)
        {
            if (!atLineStart) Output.WriteLine();
            Output.WriteLine(text);
            atLineStart = true;
        }

        /// <summary>
        /// When true, every window the add-in opens (also with Form.ShowDialog) is reported as
        /// "[window] title" with its label texts and then closed as a user would close it. A timer
        /// watches Application.OpenForms and has each form close itself on its own thread, inside
        /// its modal loop or the host's message pump, whichever thread set this.
        /// </summary>
        public static bool CloseDialogs
        {
            get => dialogTimer != null;
            set
            {
                dialogTimer?.Dispose();
                dialogTimer = value ? new System.Threading.Timer(_ => CloseOpenForms(), null, 100, 100) : null;
            }
        }

        private static List<Form> VisibleForms()
        {
            try { return Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated && !f.IsDisposed && f.Visible).ToList(); }
            catch (InvalidOperationException) { return new List<Form>(); }   // changed while read: next tick
        }

        private static void CloseOpenForms()
        {
            foreach (Form form in VisibleForms())
            {
                try { form.BeginInvoke((Action)(() => CloseForm(form))); }
                catch (Exception) { }   // closed meanwhile
            }
        }

        private static void CloseForm(Form form)
        {
            if (form.IsDisposed || !form.Visible) return;
            lock (reported)
            {
                reported.RemoveWhere(f => f.IsDisposed);
                if (reported.Add(form))
                {
                    WriteLine("[window] " + form.Text);
                    foreach (string text in LabelTexts(form)) WriteLine("  " + text);
                }
            }
            form.Close();
            if (!form.IsDisposed && !form.Visible) lock (reported) reported.Remove(form);   // only hidden: reported again when shown again
        }

        private static IEnumerable<string> LabelTexts(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => (c is Label && !string.IsNullOrWhiteSpace(c.Text) ? new[] { c.Text.Trim() } : new string[0]).Concat(LabelTexts(c)));

        /// <summary>One line telling what the entity is, as the drawing file writes it.</summary>
        public static string Describe(Entity entity) => DrawingFile.Describe(entity);

        /// <summary>The active drawing as the lines of its drawing file.</summary>
        public static IList<string> Snapshot() => DrawingFile.Write(DocumentCollection.Instance.MdiActiveDocument.Database).ToList();

        /// <summary>"- line" for each line lost and "+ line" for each line gained between two snapshots.</summary>
        public static IList<string> Changes(IList<string> before, IList<string> after)
        {
            var left = before.ToList();
            var gained = new List<string>();
            foreach (string line in after)
                if (!left.Remove(line)) gained.Add("+ " + line);
            return left.Select(l => "- " + l).Concat(gained).ToList();
        }
    }
}
