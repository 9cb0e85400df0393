// Stand-in for AutoCAD's command line (Autodesk.AutoCAD.EditorInput): prompts print on
// HostSession.Output and take their answers from HostSession's input lines. Not AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadStandIn;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Answers: a point "x,y" or "x,y,z"; a number; a keyword (any of its names, any case); a
    /// string; an entity "handle" or "handle x,y"; a selection as handles separated by spaces.
    /// An empty line is Enter, "*cancel*" is Esc, and the end of input cancels. Input the prompt
    /// cannot take is refused and asked again, as AutoCAD does.
    /// </summary>
    public sealed partial class Editor
    {
        private readonly Document document;
        internal Editor(Document document) { this.document = document; }

        public void WriteMessage(string message, params object[] parameter) =>
            HostSession.Write(parameter.Length > 0 ? string.Format(message, parameter) : message);

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            return Ask<PromptPointResult>(options, (result, answer) =>
            {
                if (answer.Length == 0) return options.AllowNone ? Done(result, PromptStatus.None) : false;
                if (!TryParsePoint(answer, out Point3d point)) return false;
                result.Value = point;
                return Done(result, PromptStatus.OK);
            });
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            return Ask<PromptDoubleResult>(options, (result, answer) =>
            {
                if (answer.Length == 0 && options.UseDefaultValue) { result.Value = options.DefaultValue; return Done(result, PromptStatus.OK); }
                if (!double.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)) return false;
                if (value < 0 && !options.AllowNegative) { HostSession.WriteLine("Value must be positive."); return false; }
                if (value == 0 && !options.AllowZero) { HostSession.WriteLine("Value must be nonzero."); return false; }
                result.Value = value;
                return Done(result, PromptStatus.OK);
            });
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            return Ask<PromptResult>(options, (result, answer) =>
            {
                result.StringResult = options.AllowSpaces ? answer : answer.Split(' ')[0];
                return Done(result, PromptStatus.OK);
            });
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            return Ask<PromptEntityResult>(options, (result, answer) =>
            {
                string[] parts = answer.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || !(InModelSpace(parts[0]) is Entity entity)) { HostSession.WriteLine("Nothing selected."); return false; }
                if (!options.Allows(entity)) { HostSession.WriteLine(options.RejectMessage); return false; }
                Point3d pick = parts.Length > 1 && TryParsePoint(parts[1], out Point3d p) ? p : entity.ExtentPoints().DefaultIfEmpty().First();
                result.ObjectId = entity.ObjectId;
                // For a curve, PickedPoint is moved to the closest point on it; when the answer
                // gives no point, the first extent point is used instead. AutoCAD's PickedPoint is
                // the point the user clicked, which need not lie on the entity.
                result.PickedPoint = entity is Curve curve ? curve.GetClosestPointTo(pick, false) : pick;
                return Done(result, PromptStatus.OK);
            });
        }

        /// <summary>Takes the named model-space entities that pass the filter; none is an error, as in AutoCAD.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            return Ask<PromptSelectionResult>(null, (result, answer) =>
            {
                var ids = new List<ObjectId>();
                try
                {
                    foreach (string handle in answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        if (InModelSpace(handle) is Entity e && (filter == null || filter.Matches(e)) && (options.AllowDuplicates || !ids.Contains(e.ObjectId)))
                            ids.Add(e.ObjectId);
                }
                catch (ArgumentException)
                {
                    ids.Clear();
                }
                HostSession.WriteLine(ids.Count + " found");
                result.Value = ids.Count > 0 ? new IdSelectionSet(ids) : null;
                return Done(result, ids.Count > 0 ? PromptStatus.OK : PromptStatus.Error);
            }, options.MessageForAdding ?? "Select objects:");
        }

        private Entity InModelSpace(string handle) =>
            document.Database.ByHandle(handle) is Entity e && e.Owner == document.Database.ModelSpace ? e : null;

        /// <summary>
        /// The hwnd argument is ignored and the returned object's Dispose does nothing, so no
        /// window is hidden or restored; AutoCAD hides the given modal window until the returned
        /// object is disposed, so that the user can pick in the drawing.
        /// </summary>
        public EditorUserInteraction StartUserInteraction(IntPtr hwnd) => new EditorUserInteraction();

        private static bool Done(PromptResult result, PromptStatus status)
        {
            result.Status = status;
            return true;
        }

        /// <summary>Reads answers until accept takes one; keywords, Esc and the end of input are handled here.</summary>
        private static T Ask<T>(PromptOptions options, Func<T, string, bool> accept, string message = null) where T : PromptResult, new()
        {
            var result = new T();
            message = message ?? options.FullMessage;
            while (true)
            {
                string answer = HostSession.Prompt(message);
                if (answer == null || answer.Trim().Equals("*cancel*", StringComparison.OrdinalIgnoreCase)) { Done(result, PromptStatus.Cancel); return result; }
                answer = answer.Trim();
                string keyword = options?.Keywords.Match(answer);
                if (keyword != null) { result.StringResult = keyword; Done(result, PromptStatus.Keyword); return result; }
                if (accept(result, answer)) return result;
                HostSession.WriteLine("Invalid input.");
            }
        }

        private static bool TryParsePoint(string text, out Point3d point)
        {
            double[] xyz = new double[3];
            string[] parts = text.Split(',');
            point = default;
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i])) return false;
            point = new Point3d(xyz[0], xyz[1], xyz[2]);
            return true;
        }
    }

    public sealed partial class EditorUserInteraction : IDisposable { public void Dispose() { } }

    public enum PromptStatus
    {
        None = 5000,
        OK = 5100,
        Keyword = -5005,
        Cancel = -5002,
        Error = -5001,
    }

    public partial class KeywordCollection
    {
        private readonly List<string[]> names = new List<string[]>();
        /// <summary>
        /// Match takes an answer only when it equals one of the three names in full; AutoCAD also
        /// takes an abbreviation of a keyword.
        /// </summary>
        public void Add(string globalName, string localName, string displayName) => names.Add(new[] { globalName, localName, displayName });

        internal string Display => names.Count == 0 ? "" : " [" + string.Join("/", names.Select(n => n[2])) + "]";

        /// <summary>The global name of the keyword the answer names, or null.</summary>
        internal string Match(string answer) =>
            answer.Length == 0 ? null : names.FirstOrDefault(n => n.Any(x => string.Equals(x, answer, StringComparison.OrdinalIgnoreCase)))?[0];
    }

    public abstract partial class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        internal string Message { get; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }
        internal string FullMessage => Message + (AppendKeywordsToMessage ? Keywords.Display : "");
    }

    public partial class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        /// <summary>
        /// GetPoint never reads UseBasePoint or BasePoint, so no rubber-band line is drawn from the
        /// base point, as AutoCAD draws one while the user picks.
        /// </summary>
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
    }

    public partial class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public string StringResult { get; internal set; }
    }

    public partial class PromptPointResult : PromptResult
    {
        public Point3d Value { get; internal set; }
    }

    public partial class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public bool AllowDuplicates { get; set; }
    }

    public partial class PromptSelectionResult : PromptResult
    {
        public SelectionSet Value { get; internal set; }
    }

    public abstract partial class SelectionSet : IEnumerable
    {
        public abstract int Count { get; }
        public abstract ObjectId[] GetObjectIds();
        public IEnumerator GetEnumerator() => GetObjectIds().Select(id => new SelectedObject(id)).ToList().GetEnumerator();
    }

    internal sealed class IdSelectionSet : SelectionSet
    {
        private readonly ObjectId[] ids;
        public IdSelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToArray(); }
        public override int Count => ids.Length;
        public override ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    /// <summary>
    /// Group code 0 names entity types (DXF names, comma-separated, "*" for any); -4 brackets
    /// "&lt;OR" … "OR&gt;" and "&lt;AND" … "AND&gt;". Other codes or operators make the filter invalid.
    /// </summary>
    public partial class SelectionFilter
    {
        private readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value ?? new TypedValue[0]; }

        internal bool Matches(Entity entity)
        {
            int i = 0;
            return Group(entity, ref i, null);
        }

        private bool Group(Entity entity, ref int i, string close)
        {
            bool any = close == "OR>", result = !any;
            while (i < values.Length)
            {
                TypedValue v = values[i++];
                string text = Convert.ToString(v.Value, CultureInfo.InvariantCulture) ?? "";
                bool item;
                if (v.TypeCode == -4 && text.Equals(close, StringComparison.OrdinalIgnoreCase)) return result;
                if (v.TypeCode == -4 && text.Equals("<OR", StringComparison.OrdinalIgnoreCase)) item = Group(entity, ref i, "OR>");
                else if (v.TypeCode == -4 && text.Equals("<AND", StringComparison.OrdinalIgnoreCase)) item = Group(entity, ref i, "AND>");
                else if (v.TypeCode == 0) item = text.Split(',').Any(n => n.Trim() == "*" || n.Trim().Equals(entity.DxfName, StringComparison.OrdinalIgnoreCase));
                else throw new ArgumentException("eInvalidInput: selection filter " + v.TypeCode + " " + text);
                result = any ? result || item : result && item;
            }
            if (close != null) throw new ArgumentException("eInvalidInput: selection filter lacks " + close);
            return result;
        }
    }

    public partial class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public partial class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public bool AllowNegative { get; set; } = true;
        public bool AllowZero { get; set; } = true;
        public double DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public partial class PromptDoubleResult : PromptResult
    {
        public double Value { get; internal set; }
    }

    public partial class PromptEntityOptions : PromptOptions
    {
        private readonly List<(Type Type, bool Exact)> allowed = new List<(Type, bool)>();
        public PromptEntityOptions(string message) : base(message) { }
        internal string RejectMessage { get; private set; } = "Invalid selection.";
        public void SetRejectMessage(string message) => RejectMessage = message;
        public void AddAllowedClass(Type type, bool exactMatch) => allowed.Add((type, exactMatch));

        internal bool Allows(Entity entity) =>
            allowed.Count == 0 || allowed.Any(a => a.Exact ? entity.GetType() == a.Type : a.Type.IsInstanceOfType(entity));
    }

    public partial class PromptEntityResult : PromptResult
    {
        public ObjectId ObjectId { get; internal set; }
        public Point3d PickedPoint { get; internal set; }
    }

    public partial class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
    }
}
