/*
 * Draws pipe runs into the active drawing's model space for a pipe-type key chosen by one of six
 * public commands, and also provides a separate command that draws a looped band along a picked
 * curve. DrawPipeSymbols starts from hard-coded sizes, offsets, labels and layers for the chosen
 * type and overrides them from a per-user registry key. It then gathers runs either from picked
 * points or from selected polylines, copying the settings into one SymbolSpec per run and refining
 * them from each source's layer name. A single transaction then handles each run in a fixed order:
 * bend fittings first, whose helpers pick a rotation, a block name and end trims written into
 * shared offset arrays; then the outline, which reads those trims; then the centre polyline and
 * the labels. Last, it erases the selected source polylines. PromptAndDrawOffset and the banded
 * outline style both build their geometry with CreateOffsetPolyline.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;

namespace App
{
    /// <summary>
    /// All members are static and share no mutable state; every setting travels through locals and
    /// SymbolSpec instances created per command call.
    /// </summary>
    public static class PipeSymbolTool
    {
        private const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";

        /// <summary>
        /// Public command entry. The second argument is the pipe-type key, and it alone selects the
        /// defaults, the registry branch, the fitting rules and the outline style inside
        /// DrawPipeSymbols. This one selects the EV() type, which reads its settings under the
        /// gR()/gS() family of value names.
        /// </summary>
        public static void DrawElbowsStandard()
        {
            DrawPipeSymbols(Resources.Strings.gK(), Resources.Strings.EV(), Resources.Strings.EU(), Resources.Strings.Eu());
        }

        /// <summary>
        /// Selects the gL() type. It places no bend fittings, applies no end trims and draws no
        /// double-line outline. Its two sizes are an outer and inner pair, taken from the registry
        /// or parsed from a source layer name.
        /// </summary>
        public static void DrawElbowsMetric()
        {
            DrawPipeSymbols(Resources.Strings.gk(), Resources.Strings.gL(), Resources.Strings.gl(), Resources.Strings.gl());
        }

        /// <summary>
        /// Selects the Et() type, whose defaults are 200 and 100 and whose fitting and segment
        /// blocks depend on markers found in the style name.
        /// </summary>
        public static void DrawTeesStandard()
        {
            DrawPipeSymbols(Resources.Strings.gM(), Resources.Strings.Et(), Resources.Strings.ET(), Resources.Strings.ET());
        }

        /// <summary>
        /// Selects the EW() type, which looks up its fitting blocks by rounded size and its trims
        /// from the table in ApplySpecFromLayer.
        /// </summary>
        public static void DrawTeesMetric()
        {
            DrawPipeSymbols(Resources.Strings.gm(), Resources.Strings.EW(), Resources.Strings.Ev(), Resources.Strings.Ev());
        }

        /// <summary>
        /// Selects the EX() type, which has fallback sizes for block names and a scan of the block
        /// table when no candidate name exists.
        /// </summary>
        public static void DrawReducersStandard()
        {
            DrawPipeSymbols(Resources.Strings.gN(), Resources.Strings.EX(), Resources.Strings.Ew(), Resources.Strings.Ew());
        }

        /// <summary>
        /// Selects the EY() type, whose block lookup maps sizes through a nominal and
        /// outer-diameter table and uses SymbolSpec.SizeIndex as the table index.
        /// </summary>
        public static void DrawReducersMetric()
        {
            DrawPipeSymbols(Resources.Strings.gn(), Resources.Strings.EY(), Resources.Strings.Ex(), Resources.Strings.Ex());
        }

        /// <summary>
        /// Runs the whole command in three phases: settings, input, drawing. Only title and
        /// pipeType are read; title appears in the prompt and the final message. Settings failures
        /// fall back silently to defaults. An empty or cancelled input ends without drawing. Any
        /// exception during drawing is reported on the command line, and the uncommitted
        /// transaction is discarded.
        /// </summary>
        private static void DrawPipeSymbols(string title, string pipeType, string blockKey, string altBlockKey)
        {
            Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // With no active document, nothing is prompted or drawn.
            if (document == null) return;
            Editor editor = document.Editor;
            Database database = document.Database;
            LicenseManager.RecordToolUse();
            // Default main size per type, checked in order: Et() 200, EV() 300, EW() 20, EX() 90,
            // EY() 60, and anything else, which here means gL(), 6.35. For gL() the value is the
            // outer size.
            double nominalSize = pipeType == Resources.Strings.Et() ? 200 : pipeType == Resources.Strings.EV() ? 300 : pipeType == Resources.Strings.EW() ? 20 : pipeType == Resources.Strings.EX() ? 90 : pipeType == Resources.Strings.EY() ? 60 : 6.35;
            // Second size: Et() 100, EV() 200, and 9.52 for every other type. For gL() this is the
            // inner size; for the rest it only feeds fitting depth and the two-value label.
            double secondarySize = pipeType == Resources.Strings.Et() ? 100 : pipeType == Resources.Strings.EV() ? 200 : 9.52;
            // Trim distances used at bends. EW(), EX() and EY() have fixed values; other types
            // reuse the main size, so an EV() run trims 300 at a right-angle bend by default.
            double primaryOffset = pipeType == Resources.Strings.EW() ? 23.1287 : pipeType == Resources.Strings.EX() ? 88 : pipeType == Resources.Strings.EY() ? 57 : nominalSize;
            double secondaryOffset = pipeType == Resources.Strings.EW() ? 15.4856 : pipeType == Resources.Strings.EX() ? 63 : pipeType == Resources.Strings.EY() ? 29.1894 : nominalSize;
            // Style name, later searched for marker substrings that select band outlines and
            // alternate fitting and segment blocks.
            string styleName = pipeType == Resources.Strings.EV() ? Resources.Strings.eA() : pipeType == Resources.Strings.Et() ? Resources.Strings.EZ() : pipeType == Resources.Strings.EW() ? Resources.Strings.EW() : pipeType == Resources.Strings.EX() ? Resources.Strings.eg() : Resources.Strings.gO();
            // EV() and Et() format both sizes into gp(), EY() uses the fixed gP(), and the rest
            // format only the main size with go(), for example 20 for EW().
            string label = (pipeType == Resources.Strings.EV() || pipeType == Resources.Strings.Et()) ? string.Format(Resources.Strings.gp(), nominalSize, secondarySize) : pipeType == Resources.Strings.EY() ? Resources.Strings.gP() : string.Format(Resources.Strings.go(), nominalSize);
            // Text height and label spacing in drawing units. Label spacing is the perpendicular
            // distance from the run's midpoint to the text.
            double textHeight = 150;
            double spacing = 150;
            double lineWidth = 0;
            bool drawSymbols = true;
            bool drawOutline = true;
            bool drawLabels = true;
            // eR() serves as a marker layer name throughout. EnsureLayer ignores it, and every
            // Layer assignment below is skipped when a layer equals it, so entities stay on the
            // current layer.
            string primaryLayer = Resources.Strings.eR();
            string secondaryLayer = Resources.Strings.eR();
            string labelLayer = Resources.Strings.eR();
            string blockLayer = Resources.Strings.gQ();
            string linetypeName = Resources.Strings.gq();
            // For gL() this short is passed to EnsureLayer as the ACI colour of the primary layer.
            short primaryLayerColor = 6;
            // EY() defaults to 5. The value later serves as the size-table index in the EY()
            // block-name lookup, where 0 means not set.
            int sizeIndex = pipeType == Resources.Strings.EY() ? 5 : 0;
            // Any registry read or conversion error is swallowed, leaving whatever values were
            // already assigned, so a failure part-way through a branch keeps the earlier fields
            // and the defaults for the rest.
            try
            {
                // When the subkey named by GS() is absent under HKEY_CURRENT_USER, OpenSubKey
                // returns null and all defaults stand.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (key != null)
                    {
                        if (pipeType == Resources.Strings.EV())
                        {
                            // Nested GetValue calls give a three-step lookup: value gR(), else
                            // value gr(), else eA(). An empty stored string is reset to eA() on
                            // the next lines.
                            styleName = Convert.ToString(key.GetValue(Resources.Strings.gR(), key.GetValue(Resources.Strings.gr(), Resources.Strings.eA())));
                            if (string.IsNullOrEmpty(styleName))
                            {
                                styleName = Resources.Strings.eA();
                            }
                            // ParsePositive maps a missing, unparsable, zero or negative value to
                            // the default, so a stored 0 or text gives 300.
                            nominalSize = ParsePositive(key.GetValue(Resources.Strings.gS(), key.GetValue(Resources.Strings.gs(), 300)), 300);
                            secondarySize = ParsePositive(key.GetValue(Resources.Strings.gT(), key.GetValue(Resources.Strings.gt(), 200)), 200);
                            // Trim defaults use the main size just read, so changing the stored
                            // size also moves the default trims unless they are stored separately.
                            primaryOffset = ParsePositive(key.GetValue(Resources.Strings.gU(), nominalSize), nominalSize);
                            secondaryOffset = ParsePositive(key.GetValue(Resources.Strings.gu(), nominalSize), nominalSize);
                            // The default label is built from the sizes read above, not from the
                            // hard-coded ones. A stored label replaces it verbatim.
                            label = Convert.ToString(key.GetValue(Resources.Strings.gV(), string.Format(Resources.Strings.gp(), nominalSize, secondarySize)));
                            textHeight = ParsePositive(key.GetValue(Resources.Strings.gv(), 150), 150);
                            spacing = ParsePositive(key.GetValue(Resources.Strings.gW(), 150), 150);
                            // A toggle is off only when its stored text, lowercased with the
                            // current culture, equals gx(). A missing value defaults to gX(), and
                            // any other text leaves it on.
                            drawSymbols = Convert.ToString(key.GetValue(Resources.Strings.gw(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawOutline = Convert.ToString(key.GetValue(Resources.Strings.gY(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawLabels = Convert.ToString(key.GetValue(Resources.Strings.gy(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            // ParsePositive rejects 0, so both a stored 0 and a missing value
                            // leave the width at 0, which the centre-line step treats as no
                            // constant width.
                            lineWidth = ParsePositive(key.GetValue(Resources.Strings.gZ(), 0), 0);
                            // Layer names are taken as stored with no validation; EnsureLayer
                            // creates them later if absent.
                            primaryLayer = Convert.ToString(key.GetValue(Resources.Strings.gz(), Resources.Strings.eR()));
                            secondaryLayer = Convert.ToString(key.GetValue(Resources.Strings.HA(), Resources.Strings.eR()));
                            labelLayer = Convert.ToString(key.GetValue(Resources.Strings.Ha(), Resources.Strings.eR()));
                            blockLayer = Convert.ToString(key.GetValue(Resources.Strings.HB(), Resources.Strings.gQ()));
                        }
                        else if (pipeType == Resources.Strings.Et())
                        {
                            // Mirrors the EV() branch with its own value names and the Et()
                            // defaults of 200 and 100.
                            styleName = Convert.ToString(key.GetValue(Resources.Strings.Hb(), key.GetValue(Resources.Strings.HC(), Resources.Strings.EZ())));
                            if (string.IsNullOrEmpty(styleName))
                            {
                                styleName = Resources.Strings.EZ();
                            }
                            nominalSize = ParsePositive(key.GetValue(Resources.Strings.Hc(), key.GetValue(Resources.Strings.HD(), 200)), 200);
                            secondarySize = ParsePositive(key.GetValue(Resources.Strings.Hd(), key.GetValue(Resources.Strings.HE(), 100)), 100);
                            primaryOffset = ParsePositive(key.GetValue(Resources.Strings.He(), nominalSize), nominalSize);
                            secondaryOffset = ParsePositive(key.GetValue(Resources.Strings.HF(), nominalSize), nominalSize);
                            label = Convert.ToString(key.GetValue(Resources.Strings.Hf(), string.Format(Resources.Strings.gp(), nominalSize, secondarySize)));
                            textHeight = ParsePositive(key.GetValue(Resources.Strings.HG(), 150), 150);
                            spacing = ParsePositive(key.GetValue(Resources.Strings.Hg(), 150), 150);
                            drawSymbols = Convert.ToString(key.GetValue(Resources.Strings.HH(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawOutline = Convert.ToString(key.GetValue(Resources.Strings.Hh(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawLabels = Convert.ToString(key.GetValue(Resources.Strings.HI(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            lineWidth = ParsePositive(key.GetValue(Resources.Strings.Hi(), 0), 0);
                            primaryLayer = Convert.ToString(key.GetValue(Resources.Strings.HJ(), Resources.Strings.eR()));
                            secondaryLayer = Convert.ToString(key.GetValue(Resources.Strings.Hj(), Resources.Strings.eR()));
                            labelLayer = Convert.ToString(key.GetValue(Resources.Strings.HK(), Resources.Strings.eR()));
                            blockLayer = Convert.ToString(key.GetValue(Resources.Strings.Hk(), Resources.Strings.gQ()));
                        }
                        else if (pipeType == Resources.Strings.gL())
                        {
                            // The gL() branch reads no trims and no secondary layer, so those keep
                            // their defaults. It is the only branch that changes linetypeName and
                            // primaryLayerColor.
                            double outerSize = ParsePositive(key.GetValue(Resources.Strings.HL(), 6.35), 6.35);
                            double innerSize = ParsePositive(key.GetValue(Resources.Strings.Hl(), 9.52), 9.52);
                            nominalSize = outerSize;
                            secondarySize = innerSize;
                            // Spacing uses a two-step lookup, HM() then Hm(), before the default
                            // 150.
                            spacing = ParsePositive(key.GetValue(Resources.Strings.HM(), key.GetValue(Resources.Strings.Hm(), 150)), 150);
                            label = Convert.ToString(key.GetValue(Resources.Strings.HN(), string.Format(Resources.Strings.ER(), outerSize, innerSize)));
                            textHeight = ParsePositive(key.GetValue(Resources.Strings.Hn(), 150), 150);
                            drawSymbols = Convert.ToString(key.GetValue(Resources.Strings.HO(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawOutline = Convert.ToString(key.GetValue(Resources.Strings.Ho(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawLabels = Convert.ToString(key.GetValue(Resources.Strings.HP(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            lineWidth = ParsePositive(key.GetValue(Resources.Strings.Hp(), 0), 0);
                            // The default primary layer name is built from both sizes with Hq(),
                            // so each size pair gets its own layer unless one is stored.
                            primaryLayer = Convert.ToString(key.GetValue(Resources.Strings.HQ(), string.Format(Resources.Strings.Hq(), outerSize, innerSize)));
                            labelLayer = Convert.ToString(key.GetValue(Resources.Strings.HR(), Resources.Strings.eR()));
                            blockLayer = Convert.ToString(key.GetValue(Resources.Strings.Hr(), Resources.Strings.gQ()));
                            linetypeName = Convert.ToString(key.GetValue(Resources.Strings.HS(), Resources.Strings.gq()));
                            string colorText = Convert.ToString(key.GetValue(Resources.Strings.Hs(), Resources.Strings.HT()));
                            // ParseColorIndex keeps the text before the first hyphen and accepts 0
                            // to 256, so a stored 3 followed by a hyphen and a name gives 3.
                            // Out-of-range or unparsable text gives 6.
                            primaryLayerColor = ParseColorIndex(colorText, 6);
                        }
                        else if (pipeType == Resources.Strings.EW())
                        {
                            // Three-step lookup Ht(), HU(), Hu(), then 20. Trims below are read
                            // independently, so a stored size does not move them.
                            nominalSize = ParsePositive(key.GetValue(Resources.Strings.Ht(), key.GetValue(Resources.Strings.HU(), key.GetValue(Resources.Strings.Hu(), 20))), 20);
                            primaryOffset = ParsePositive(key.GetValue(Resources.Strings.HV(), 23.1287), 23.1287);
                            secondaryOffset = ParsePositive(key.GetValue(Resources.Strings.Hv(), 15.4856), 15.4856);
                            label = Convert.ToString(key.GetValue(Resources.Strings.HW(), string.Format(Resources.Strings.go(), nominalSize)));
                            // Text height defaults to 300 for EW() and EX(), against 150 for the
                            // other types.
                            textHeight = ParsePositive(key.GetValue(Resources.Strings.Hw(), 300), 300);
                            spacing = ParsePositive(key.GetValue(Resources.Strings.HX(), 150), 150);
                            drawSymbols = Convert.ToString(key.GetValue(Resources.Strings.Hx(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawOutline = Convert.ToString(key.GetValue(Resources.Strings.HY(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawLabels = Convert.ToString(key.GetValue(Resources.Strings.Hy(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            lineWidth = ParsePositive(key.GetValue(Resources.Strings.HZ(), 0), 0);
                            primaryLayer = Convert.ToString(key.GetValue(Resources.Strings.Hz(), Resources.Strings.eR()));
                            secondaryLayer = Convert.ToString(key.GetValue(Resources.Strings.hA(), Resources.Strings.eR()));
                            labelLayer = Convert.ToString(key.GetValue(Resources.Strings.ha(), Resources.Strings.eR()));
                            blockLayer = Convert.ToString(key.GetValue(Resources.Strings.hB(), Resources.Strings.gQ()));
                        }
                        else if (pipeType == Resources.Strings.EX())
                        {
                            // Same structure as the EW() branch with the EX() defaults 90, 88 and
                            // 63.
                            nominalSize = ParsePositive(key.GetValue(Resources.Strings.hb(), key.GetValue(Resources.Strings.hC(), key.GetValue(Resources.Strings.hc(), 90))), 90);
                            primaryOffset = ParsePositive(key.GetValue(Resources.Strings.hD(), 88), 88);
                            secondaryOffset = ParsePositive(key.GetValue(Resources.Strings.hd(), 63), 63);
                            label = Convert.ToString(key.GetValue(Resources.Strings.hE(), string.Format(Resources.Strings.go(), nominalSize)));
                            textHeight = ParsePositive(key.GetValue(Resources.Strings.he(), 300), 300);
                            spacing = ParsePositive(key.GetValue(Resources.Strings.hF(), 150), 150);
                            drawSymbols = Convert.ToString(key.GetValue(Resources.Strings.hf(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawOutline = Convert.ToString(key.GetValue(Resources.Strings.hG(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawLabels = Convert.ToString(key.GetValue(Resources.Strings.hg(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            lineWidth = ParsePositive(key.GetValue(Resources.Strings.hH(), 0), 0);
                            primaryLayer = Convert.ToString(key.GetValue(Resources.Strings.hh(), Resources.Strings.eR()));
                            secondaryLayer = Convert.ToString(key.GetValue(Resources.Strings.hI(), Resources.Strings.eR()));
                            labelLayer = Convert.ToString(key.GetValue(Resources.Strings.hi(), Resources.Strings.eR()));
                            blockLayer = Convert.ToString(key.GetValue(Resources.Strings.hJ(), Resources.Strings.gQ()));
                        }
                        else if (pipeType == Resources.Strings.EY())
                        {
                            // Same structure again for EY(), defaulting to 60 with trims 57 and
                            // 29.1894.
                            nominalSize = ParsePositive(key.GetValue(Resources.Strings.hj(), key.GetValue(Resources.Strings.hK(), key.GetValue(Resources.Strings.hk(), 60))), 60);
                            primaryOffset = ParsePositive(key.GetValue(Resources.Strings.hL(), 57), 57);
                            secondaryOffset = ParsePositive(key.GetValue(Resources.Strings.hl(), 29.1894), 29.1894);
                            // The default label formats the raw hN() value, falling back to hk()
                            // and then 50, without ParsePositive, so whatever object is stored
                            // there is formatted into hm() as is.
                            label = Convert.ToString(key.GetValue(Resources.Strings.hM(), string.Format(Resources.Strings.hm(), key.GetValue(Resources.Strings.hN(), key.GetValue(Resources.Strings.hk(), 50)))));
                            textHeight = ParsePositive(key.GetValue(Resources.Strings.hn(), 150), 150);
                            spacing = ParsePositive(key.GetValue(Resources.Strings.hO(), 150), 150);
                            drawSymbols = Convert.ToString(key.GetValue(Resources.Strings.ho(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawOutline = Convert.ToString(key.GetValue(Resources.Strings.hP(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            drawLabels = Convert.ToString(key.GetValue(Resources.Strings.hp(), Resources.Strings.gX())).ToLower() != Resources.Strings.gx();
                            lineWidth = ParsePositive(key.GetValue(Resources.Strings.hQ(), 0), 0);
                            primaryLayer = Convert.ToString(key.GetValue(Resources.Strings.hq(), Resources.Strings.eR()));
                            secondaryLayer = Convert.ToString(key.GetValue(Resources.Strings.hR(), Resources.Strings.eR()));
                            labelLayer = Convert.ToString(key.GetValue(Resources.Strings.hr(), Resources.Strings.eR()));
                            blockLayer = Convert.ToString(key.GetValue(Resources.Strings.hS(), Resources.Strings.gQ()));
                            // Value hs(), then hT(), then 5. The int cast truncates, so 7.9
                            // becomes 7. For this type the value acts as the size-table index in
                            // the block-name lookup.
                            sizeIndex = (int)ParsePositive(key.GetValue(Resources.Strings.hs(), key.GetValue(Resources.Strings.hT(), 5)), 5);
                        }
                    }
                }
            }
            catch
            {
            }
            // One entry per run to draw. It stays empty if every selected object yields fewer than
            // two vertices.
            List<SymbolSpec> list = new List<SymbolSpec>();
            // The first prompt offers two keywords. AllowNone makes a bare Enter return
            // PromptStatus.None, which is treated like the CU() keyword.
            PromptPointOptions promptPointOptions = new PromptPointOptions(string.Format(Resources.Strings.ht(), title, label));
            promptPointOptions.Keywords.Add(Resources.Strings.CU(), Resources.Strings.hU(), Resources.Strings.CU());
            promptPointOptions.Keywords.Add(Resources.Strings.hu(), Resources.Strings.hV(), Resources.Strings.hu());
            promptPointOptions.AppendKeywordsToMessage = true;
            promptPointOptions.AllowNone = true;
            PromptPointResult point = editor.GetPoint(promptPointOptions);
            // The hu() keyword hands off to BlockInsertForm for this pipe type and ends the
            // command without drawing.
            if (point.Status == PromptStatus.Keyword && point.StringResult == Resources.Strings.hu())
            {
                BlockInsertForm.ShowForm(pipeType);
                return;
            }
            // Enter or the CU() keyword switches to selecting existing objects instead of picking
            // points.
            if (point.Status == PromptStatus.None || (point.Status == PromptStatus.Keyword && point.StringResult == Resources.Strings.CU()))
            {
                PromptSelectionOptions promptSelectionOptions = new PromptSelectionOptions();
                promptSelectionOptions.MessageForAdding = Resources.Strings.hv();
                promptSelectionOptions.AllowDuplicates = false;
                // Group code -4 brackets a conditional group around two entity-type entries with
                // group code 0, so the selection accepts only the entity types named by fA() and
                // hw().
                TypedValue[] filterList = new TypedValue[4]
                {
                    new TypedValue(-4, Resources.Strings.hW()),
                    new TypedValue(0, Resources.Strings.fA()),
                    new TypedValue(0, Resources.Strings.hw()),
                    new TypedValue(-4, Resources.Strings.hX())
                };
                SelectionFilter selectionFilter = new SelectionFilter(filterList);
                PromptSelectionResult selection = editor.GetSelection(promptSelectionOptions, selectionFilter);
                // Cancel ends quietly, while any other non-OK status or an empty selection opens
                // the form instead.
                if (selection.Status == PromptStatus.Cancel)
                {
                    return;
                }
                if (selection.Status != PromptStatus.OK || selection.Value == null || selection.Value.Count == 0)
                {
                    BlockInsertForm.ShowForm(pipeType);
                    return;
                }
                // Reads the selected objects under a document lock in its own short transaction.
                // This is separate from the later drawing transaction.
                using (document.LockDocument())
                {
                    using (Transaction transaction = database.TransactionManager.StartTransaction())
                    {
                        foreach (SelectedObject item in selection.Value)
                        {
                            if (item == null) continue;
                            // Only Polyline and Polyline2d give vertices. Any other object keeps
                            // an empty list and is skipped by the count check.
                            DBObject dBObject = transaction.GetObject(item.ObjectId, OpenMode.ForRead);
                            List<Point2d> vertices = new List<Point2d>();
                            // Default layer name used when the object is neither polyline type;
                            // such objects are skipped anyway.
                            string layerName = Resources.Strings.E();
                            Polyline polyline = dBObject as Polyline;
                            if (polyline != null)
                            {
                                layerName = polyline.Layer;
                                // Only vertex positions are copied. Bulges and the closed flag are
                                // dropped, so arc segments become straight chords and a closed
                                // polyline stays open.
                                for (int i = 0; i < polyline.NumberOfVertices; i++)
                                {
                                    vertices.Add(polyline.GetPoint2dAt(i));
                                }
                            }
                            else
                            {
                                Polyline2d polyline2d = dBObject as Polyline2d;
                                if (polyline2d != null)
                                {
                                    layerName = polyline2d.Layer;
                                    // Iterates the vertex ids of the 2D polyline and keeps the X
                                    // and Y of each Vertex2d. Elevation is discarded.
                                    foreach (ObjectId vertexId in polyline2d)
                                    {
                                        Vertex2d vertex2d = transaction.GetObject(vertexId, OpenMode.ForRead) as Vertex2d;
                                        if (vertex2d != null)
                                        {
                                            vertices.Add(new Point2d(vertex2d.Position.X, vertex2d.Position.Y));
                                        }
                                    }
                                }
                            }
                            // A run needs at least two vertices to form one segment.
                            if (vertices.Count < 2) continue;
                            // Each run gets its own copy of the command-wide settings, so the
                            // layer-based refinement below changes only this run.
                            SymbolSpec spec = new SymbolSpec();
                            spec.Vertices = vertices;
                            spec.NominalSize = nominalSize;
                            spec.SecondarySize = secondarySize;
                            spec.PrimaryOffset = primaryOffset;
                            spec.SecondaryOffset = secondaryOffset;
                            spec.Label = label;
                            spec.PrimaryLayer = primaryLayer;
                            spec.SecondaryLayer = secondaryLayer;
                            spec.LabelLayer = labelLayer;
                            spec.BlockLayer = blockLayer;
                            spec.StyleName = styleName;
                            spec.LineWidth = lineWidth;
                            spec.DrawSymbols = drawSymbols;
                            spec.DrawOutline = drawOutline;
                            spec.DrawLabels = drawLabels;
                            spec.TextHeight = textHeight;
                            spec.Spacing = spacing;
                            spec.LinetypeName = linetypeName;
                            spec.PrimaryLayerColor = primaryLayerColor;
                            spec.SizeIndex = sizeIndex;
                            // Recording the source id makes the run eligible for erasure after
                            // drawing.
                            spec.SourceId = dBObject.ObjectId;
                            // Fields of a class instance can be passed by ref, so
                            // ApplySpecFromLayer overwrites this run's sizes, trims, label,
                            // primary layer and, for EY(), its size index in place. SizeIndex is
                            // the ref that receives the size index.
                            ApplySpecFromLayer(layerName, pipeType, ref spec.NominalSize, ref spec.SecondarySize, ref spec.PrimaryOffset, ref spec.SecondaryOffset, ref spec.Label, ref spec.PrimaryLayer, ref spec.SizeIndex);
                            list.Add(spec);
                        }
                        // Commits the read-only transaction before any drawing starts.
                        transaction.Commit();
                    }
                }
            }
            else if (point.Status == PromptStatus.OK)
            {
                // Picked-point mode. The first point is the one already returned by the keyword
                // prompt.
                List<Point2d> points = new List<Point2d>();
                points.Add(new Point2d(point.Value.X, point.Value.Y));

                // Caps a run at 200 points. Reaching the cap ends input as if Enter were pressed.
                while (points.Count < 200)
                {
                    // The prompt is formatted with the next point's ordinal; after one pick it
                    // asks for point 2.
                    PromptPointOptions nextPointOptions = new PromptPointOptions(string.Format(Resources.Strings.hx(), points.Count + 1));
                    // Rubber-bands from the last accepted point.
                    nextPointOptions.UseBasePoint = true;
                    nextPointOptions.BasePoint = new Point3d(points[points.Count - 1].X, points[points.Count - 1].Y, 0.0);
                    nextPointOptions.AllowNone = true;
                    PromptPointResult nextPoint = editor.GetPoint(nextPointOptions);

                    // Cancel discards every point picked so far, whereas Enter or any other non-OK
                    // status ends input and keeps them.
                    if (nextPoint.Status == PromptStatus.Cancel)
                    {
                        return;
                    }

                    if (nextPoint.Status != PromptStatus.OK) break;

                    points.Add(new Point2d(nextPoint.Value.X, nextPoint.Value.Y));
                }

                // A single pick yields no run, and the command then ends at the empty-list check.
                if (points.Count >= 2)
                {
                    // Picked runs keep SourceId as ObjectId.Null and skip ApplySpecFromLayer, so
                    // they use the registry and default settings unchanged and nothing is erased
                    // for them.
                    SymbolSpec spec = new SymbolSpec();
                    spec.Vertices = points;
                    spec.NominalSize = nominalSize;
                    spec.SecondarySize = secondarySize;
                    spec.PrimaryOffset = primaryOffset;
                    spec.SecondaryOffset = secondaryOffset;
                    spec.Label = label;
                    spec.PrimaryLayer = primaryLayer;
                    spec.SecondaryLayer = secondaryLayer;
                    spec.LabelLayer = labelLayer;
                    spec.BlockLayer = blockLayer;
                    spec.StyleName = styleName;
                    spec.LineWidth = lineWidth;
                    spec.DrawSymbols = drawSymbols;
                    spec.DrawOutline = drawOutline;
                    spec.DrawLabels = drawLabels;
                    spec.TextHeight = textHeight;
                    spec.Spacing = spacing;
                    spec.LinetypeName = linetypeName;
                    spec.PrimaryLayerColor = primaryLayerColor;
                    spec.SizeIndex = sizeIndex;
                    list.Add(spec);
                }
            }
            else
            {
                // Any other status from the first prompt, such as an error, ends the command.
                return;
            }
            if (list.Count == 0) return;
            try
            {
                using (document.LockDocument())
                {
                    // Runs once per command with the pipe-type key, before the drawing transaction
                    // starts and before the block table is opened below.
                    BlockImporter.ImportBlockFromLibrary(database, pipeType);
                    using (Transaction transaction = database.TransactionManager.StartTransaction())
                    {
                        BlockTable blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
                        // Model space is opened for write once and shared by every run, fitting,
                        // outline and label.
                        BlockTableRecord modelSpace = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        foreach (SymbolSpec spec in list)
                        {
                            // Rechecks each spec; entries built above always pass, so this only
                            // guards the loop itself.
                            if (spec == null || spec.Vertices == null || spec.Vertices.Count < 2)
                                continue;
                            // For gL() the primary layer takes spec.PrimaryLayerColor as its colour and
                            // spec.LinetypeName as its linetype; other types use colour 8 and
                            // linetype hY(). Secondary and label layers use colours 4 and 2. These
                            // settings apply only when the layer does not yet exist.
                            EnsureLayer(database, transaction, spec.PrimaryLayer, pipeType == Resources.Strings.gL() ? spec.PrimaryLayerColor : (short)8, pipeType == Resources.Strings.gL() ? spec.LinetypeName : Resources.Strings.hY());
                            EnsureLayer(database, transaction, spec.SecondaryLayer, 4, Resources.Strings.E());
                            EnsureLayer(database, transaction, spec.LabelLayer, 2, Resources.Strings.E());
                            int count = spec.Vertices.Count;
                            // Per-run end trims. Slot 2m shifts the start of segment m and slot
                            // 2m+1 its end, so the bend at vertex j+1 writes slots 2j+1 and 2j+2.
                            // For 3 vertices the arrays have 8 slots and the single bend uses 1
                            // and 2. Unwritten slots stay 0, meaning no shift.
                            double[] offsetsX = new double[count * 2 + 2];
                            double[] offsetsY = new double[count * 2 + 2];
                            // Non-positive trims fall back to the main size for right angles and
                            // 0.7 times it for diagonals, so a size of 100 with no diagonal trim
                            // gives 70.
                            double rightOffset = spec.PrimaryOffset > 0 ? spec.PrimaryOffset : spec.NominalSize;
                            double diagonalOffset = spec.SecondaryOffset > 0 ? spec.SecondaryOffset : spec.NominalSize * 0.7;
                            // gL() runs get no fittings, so their offsets stay zero.
                            if (pipeType != Resources.Strings.gL())
                            {
                                // Visits each interior vertex as the corner of three consecutive
                                // points. With two vertices the loop does not run.
                                for (int j = 0; j <= count - 3; j++)
                                {
                                    Point2d previous = spec.Vertices[j];
                                    Point2d corner = spec.Vertices[j + 1];
                                    Point2d next = spec.Vertices[j + 2];
                                    // Direction from the corner back to the previous point, in
                                    // degrees folded into 0 to 360. With previous (0,0) and corner
                                    // (10,0), atan2(0,-10) gives 180.
                                    double inAngle = Math.Atan2(previous.Y - corner.Y, previous.X - corner.X) * 180.0 / Math.PI;
                                    if (inAngle < 0.0)
                                    {
                                        inAngle += 360.0;
                                    }
                                    // Rounding before the modulo maps 359.6 to 360 and then to 0,
                                    // so both arms stay within 0 to 359.
                                    double inDegrees = Math.Round(inAngle, 0) % 360.0;
                                    // Direction from the corner to the next point. Continuing the
                                    // example with next (10,10), atan2(10,0) gives 90.
                                    double outAngle = Math.Atan2(next.Y - corner.Y, next.X - corner.X) * 180.0 / Math.PI;
                                    if (outAngle < 0.0)
                                    {
                                        outAngle += 360.0;
                                    }
                                    double outDegrees = Math.Round(outAngle, 0) % 360.0;
                                    // Folds the difference into 0 to 180. In the example |180-90|
                                    // gives 90, while arms at 350 and 10 give 340 and fold to 20.
                                    double between = Math.Abs(inDegrees - outDegrees);
                                    if (between > 180.0)
                                    {
                                        between = 360.0 - between;
                                    }
                                    // A 3.5 degree tolerance either side. A right angle takes
                                    // precedence; a 45 degree turn leaves its arms 135 degrees
                                    // apart. Any other bend, including a straight continuation or
                                    // a hairpin, gets no fitting and no trims.
                                    bool isRightAngle = Math.Abs(between - 90.0) <= 3.5;
                                    bool isDiagonal = !isRightAngle && Math.Abs(between - 135.0) <= 3.5;
                                    if (isRightAngle)
                                    {
                                        // Snaps the incoming arm to the nearest multiple of 45,
                                        // for example 88 to 90 and 358 to 0, and puts the outgoing
                                        // arm 90 degrees from it on its own side, so arms at 45
                                        // and 135 stay a diagonal right angle.
                                        double inSnapped = Math.Round(inDegrees / 45.0) * 45.0 % 360.0;
                                        double outSnapped = (inSnapped + ((outDegrees - inDegrees + 360.0) % 360.0 < 180.0 ? 90.0 : 270.0)) % 360.0;
                                        double rotationDegrees = GetRightAngleRotation(inSnapped, outSnapped);
                                        // spec.SizeIndex is passed for the size table that only
                                        // the EY() lookup uses.
                                        string blockName = GetRightAngleBlockName(blockTable, database, pipeType, spec.StyleName, spec.NominalSize, spec.SizeIndex);
                                        // A name counts only if it is non-empty and either already
                                        // in the block table or loadable. The short-circuit avoids
                                        // a load attempt for defined blocks.
                                        bool blockAvailable = !string.IsNullOrEmpty(blockName) && (blockTable.Has(blockName) || BlockImporter.EnsureBlockLoaded(database, blockName));
                                        if (blockAvailable)
                                        {
                                            // Trims are written only when a fitting is placed,
                                            // except for EY(), which trims its outline at bends
                                            // even when no block could be found.
                                            ApplyRightAngleOffsets(inSnapped, outSnapped, rightOffset, j, offsetsX, offsetsY);
                                            Point3d position = new Point3d(corner.X, corner.Y, 0.0);
                                            double rotation = rotationDegrees * Math.PI / 180.0;
                                            // The fitting sits on the corner point. Width and
                                            // height both receive the main size, depth the second
                                            // size and length 0, so length properties are left
                                            // alone, and the label fills matching attributes.
                                            InsertSymbolBlock(database, modelSpace, transaction, blockName, position, rotation, spec.NominalSize, spec.NominalSize, spec.SecondarySize, 0.0, spec.Label, spec.SecondaryLayer);
                                        }
                                        else if (pipeType == Resources.Strings.EY())
                                        {
                                            ApplyRightAngleOffsets(inSnapped, outSnapped, rightOffset, j, offsetsX, offsetsY);
                                        }
                                    }
                                    else if (isDiagonal)
                                    {
                                        // Diagonal bends snap each arm to the nearest multiple of
                                        // 45 before choosing rotation, block and trims.
                                        double inSnapped = Math.Round(inDegrees / 45.0) * 45.0 % 360.0;
                                        double outSnapped = Math.Round(outDegrees / 45.0) * 45.0 % 360.0;
                                        double rotationDegrees = GetDiagonalRotation(inSnapped, outSnapped);
                                        string blockName = GetDiagonalBlockName(blockTable, database, pipeType, spec.StyleName, spec.NominalSize, spec.SizeIndex);
                                        bool blockAvailable = !string.IsNullOrEmpty(blockName) && (blockTable.Has(blockName) || BlockImporter.EnsureBlockLoaded(database, blockName));
                                        if (blockAvailable)
                                        {
                                            ApplyDiagonalOffsets(inSnapped, outSnapped, diagonalOffset, j, offsetsX, offsetsY);
                                            Point3d position = new Point3d(corner.X, corner.Y, 0.0);
                                            double rotation = rotationDegrees * Math.PI / 180.0;
                                            InsertSymbolBlock(database, modelSpace, transaction, blockName, position, rotation, spec.NominalSize, spec.NominalSize, spec.SecondarySize, 0.0, spec.Label, spec.SecondaryLayer);
                                        }
                                        else if (pipeType == Resources.Strings.EY())
                                        {
                                            ApplyDiagonalOffsets(inSnapped, outSnapped, diagonalOffset, j, offsetsX, offsetsY);
                                        }
                                    }
                                }
                            }

                            // Outline style is chosen in order: a band for EV() styles with the
                            // hy() marker, segment blocks or double lines for EV() and Et(),
                            // double lines for the remaining non-gL() types, and nothing for gL().
                            if (spec.DrawOutline)
                            {
                                // The marker test runs on the lowercased style name, so the band
                                // style is recognised regardless of case.
                                bool useBand = pipeType == Resources.Strings.EV() && spec.StyleName.ToLower().Contains(Resources.Strings.hy());

                                if (useBand)
                                {
                                    // The band follows the original vertices, not the trimmed
                                    // segments, so bend trims do not affect it.
                                    Polyline path = new Polyline();
                                    for (int k = 0; k < spec.Vertices.Count; k++)
                                    {
                                        path.AddVertexAt(k, spec.Vertices[k], 0.0, 0.0, 0.0);
                                    }

                                    // The hZ() marker flips the sign of the loop bulges inside
                                    // CreateOffsetPolyline.
                                    bool reverseBulge = spec.StyleName.ToLower().Contains(Resources.Strings.hZ());
                                    // No picked point is passed, so the band always starts at the
                                    // first vertex. The band width equals the main size, and a run
                                    // shorter than 1 or a size of 1 or less yields null and
                                    // nothing is drawn.
                                    Polyline band = CreateOffsetPolyline(path, spec.NominalSize, reverseBulge);
                                    if (band != null)
                                    {
                                        if (!string.IsNullOrEmpty(spec.SecondaryLayer) && spec.SecondaryLayer != Resources.Strings.eR()) band.Layer = spec.SecondaryLayer;
                                        modelSpace.AppendEntity(band);
                                        transaction.AddNewlyCreatedDBObject(band, true);
                                        DrawingUtilities.MoveToBottom(transaction, database, band);
                                    }
                                    path.Dispose();
                                }
                                else if (pipeType != Resources.Strings.gL())
                                {
                                    if (pipeType == Resources.Strings.EV() || pipeType == Resources.Strings.Et())
                                    {
                                        string styleLower = (spec.StyleName ?? Resources.Strings.E()).ToLowerInvariant();
                                        // EV() uses the normalised style name, or eA() when empty,
                                        // as the segment block. Et() picks EZ() when the style
                                        // contains any of the four markers that also select its
                                        // alternate fittings, and Fj() otherwise.
                                        string segmentBlockName = pipeType == Resources.Strings.EV() ? BlockImporter.NormalizeBlockName(string.IsNullOrEmpty(spec.StyleName) ? Resources.Strings.eA() : spec.StyleName)
                                            : (styleLower.Contains(Resources.Strings.eQ()) || styleLower.Contains(Resources.Strings.hz()) || styleLower.Contains(Resources.Strings.IA()) || styleLower.Contains(Resources.Strings.Ia()) ? Resources.Strings.EZ()
                                            : Resources.Strings.Fj());
                                        // Resolved once per run; when no segment block is
                                        // available every segment falls back to two parallel
                                        // lines.
                                        bool segmentBlockAvailable = !string.IsNullOrEmpty(segmentBlockName) && (blockTable.Has(segmentBlockName) || BlockImporter.EnsureBlockLoaded(database, segmentBlockName));

                                        for (int m = 0; m <= count - 2; m++)
                                        {
                                            // Applies the bend trims to both ends of segment m.
                                            // Start uses slot 2m and end uses slot 2m+1.
                                            Point3d start = new Point3d(spec.Vertices[m].X + offsetsX[m * 2], spec.Vertices[m].Y + offsetsY[m * 2], 0.0);
                                            Point3d end = new Point3d(spec.Vertices[m + 1].X + offsetsX[m * 2 + 1], spec.Vertices[m + 1].Y + offsetsY[m * 2 + 1], 0.0);
                                            // If the trims reverse the segment, it is drawn
                                            // untrimmed, as in the double-line branch below.
                                            if (new Vector2d(end.X - start.X, end.Y - start.Y).DotProduct(spec.Vertices[m + 1] - spec.Vertices[m]) <= 0.0)
                                            {
                                                start = new Point3d(spec.Vertices[m].X, spec.Vertices[m].Y, 0.0);
                                                end = new Point3d(spec.Vertices[m + 1].X, spec.Vertices[m + 1].Y, 0.0);
                                            }
                                            double dx = end.X - start.X;
                                            double dy = end.Y - start.Y;
                                            double segmentLength = Math.Sqrt(dx * dx + dy * dy);
                                            // A trimmed segment under one unit gets no outline at
                                            // all.
                                            if (segmentLength < 1.0) continue;
                                            if (segmentBlockAvailable)
                                            {
                                                // Rotation follows the trimmed segment, and its
                                                // length stretches the block's length properties
                                                // through InsertSymbolBlock.
                                                double rotation = Math.Atan2(dy, dx);
                                                BlockReference segmentReference = InsertSymbolBlock(database, modelSpace, transaction, segmentBlockName, start, rotation, spec.NominalSize, spec.NominalSize, spec.SecondarySize, segmentLength, spec.Label, spec.SecondaryLayer);
                                                // A null reference means insertion failed, so two
                                                // parallel lines are drawn instead for this segment
                                                // only.
                                                if (segmentReference == null)
                                                {
                                                    DrawDoubleLine(modelSpace, transaction, database, start, end, spec.NominalSize, spec.SecondaryLayer);
                                                }
                                            }
                                            else
                                            {
                                                DrawDoubleLine(modelSpace, transaction, database, start, end, spec.NominalSize, spec.SecondaryLayer);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // EW(), EX() and EY() always draw two parallel lines per
                                        // segment, one main-size apart.
                                        for (int n = 0; n <= count - 2; n++)
                                        {
                                            Point2d from = spec.Vertices[n];
                                            Point2d to = spec.Vertices[n + 1];
                                            Vector2d direction = to - from;
                                            double length = direction.Length;
                                            // Segments under half a unit before trimming are
                                            // skipped.
                                            if (length < 0.5) continue;
                                            Point3d start = new Point3d(from.X + offsetsX[n * 2], from.Y + offsetsY[n * 2], 0.0);
                                            Point3d end = new Point3d(to.X + offsetsX[n * 2 + 1], to.Y + offsetsY[n * 2 + 1], 0.0);
                                            Vector2d shifted = new Vector2d(end.X - start.X, end.Y - start.Y);
                                            // If trimming reverses or nearly erases a segment, it
                                            // is drawn untrimmed. From (0,0) to (40,0) with
                                            // 23.1287 trimmed at both ends, the shifted vector is
                                            // about (-6.26,0), its dot product with (40,0) is
                                            // negative, so the full 40 is drawn.
                                            if (shifted.DotProduct(direction) <= 0.0 || shifted.Length < 0.5)
                                            {
                                                start = new Point3d(from.X, from.Y, 0.0);
                                                end = new Point3d(to.X, to.Y, 0.0);
                                            }

                                            DrawDoubleLine(modelSpace, transaction, database, start, end, spec.NominalSize, spec.SecondaryLayer);
                                        }
                                    }
                                }
                            }

                            // DrawSymbols controls both the centre polyline and, further down,
                            // erasure of the selected source objects.
                            if (spec.DrawSymbols)
                            {
                                // The centre line joins the untrimmed vertices with straight
                                // segments.
                                Polyline centerLine = new Polyline();
                                for (int k = 0; k < spec.Vertices.Count; k++)
                                {
                                    centerLine.AddVertexAt(k, spec.Vertices[k], 0.0, 0.0, 0.0);
                                }
                                // The centre line goes on the primary layer unless that is the
                                // eR() marker, in which case it keeps the current layer.
                                if (!string.IsNullOrEmpty(spec.PrimaryLayer) && spec.PrimaryLayer != Resources.Strings.eR())
                                {
                                    centerLine.Layer = spec.PrimaryLayer;
                                }

                                if (spec.LineWidth > 0.0)
                                {
                                    centerLine.ConstantWidth = spec.LineWidth;
                                }

                                // A linetype scale of 1 keeps the layer's linetype at its defined
                                // size.
                                centerLine.LinetypeScale = 1.0;
                                modelSpace.AppendEntity(centerLine);
                                transaction.AddNewlyCreatedDBObject(centerLine, true);
                                DrawingUtilities.MoveToBottom(transaction, database, centerLine);
                            }

                            // Labels go on every segment long enough to hold the text, at its
                            // midpoint.
                            if (spec.DrawLabels && !string.IsNullOrEmpty(spec.Label))
                            {
                                // Rough text length: character count times height. A 6-character
                                // label at height 150 needs 900, so an 800-long segment gets no
                                // label.
                                double textWidth = spec.Label.Length * spec.TextHeight;

                                for (int t = 0; t <= count - 2; t++)
                                {
                                    Point2d from = spec.Vertices[t];
                                    Point2d to = spec.Vertices[t + 1];
                                    double dx = to.X - from.X;
                                    double dy = to.Y - from.Y;
                                    double segmentLength = Math.Sqrt(dx * dx + dy * dy);
                                    if (segmentLength < textWidth) continue;

                                    double angle;
                                    // The direction is measured from the endpoint with the smaller
                                    // X, so non-vertical segments give an angle strictly between
                                    // -π/2 and π/2 and text never reads upside down. For a
                                    // vertical segment dx is 0 and atan2 returns π/2 or -π/2
                                    // depending on which end is higher.
                                    if (from.X < to.X)
                                    {
                                        angle = Math.Atan2(to.Y - from.Y, to.X - from.X);
                                    }
                                    else
                                    {
                                        angle = Math.Atan2(from.Y - to.Y, from.X - to.X);
                                    }

                                    // Each branch sets the final angle and the side the text sits
                                    // on; angles outside these windows keep the computed angle and
                                    // +Spacing.
                                    double offset = spec.Spacing;
                                    if (Math.Abs(angle - Math.PI) < 0.01)
                                    {
                                        angle = 0.0;
                                        offset = spec.Spacing;
                                    }
                                    else if (Math.Abs(angle) < 0.01)
                                    {
                                        angle = 0.0;
                                        offset = -spec.Spacing;
                                    }
                                    else if (Math.Abs(angle - Math.PI / 2.0) < 0.01)
                                    {
                                        angle = Math.PI / 2.0;
                                        offset = spec.Spacing;
                                    }
                                    else if (Math.Abs(angle - 3.0 * Math.PI / 2.0) < 0.01)
                                    {
                                        angle = Math.PI / 2.0;
                                        offset = -spec.Spacing;
                                    }

                                    double midX = (from.X + to.X) / 2.0;
                                    double midY = (from.Y + to.Y) / 2.0;
                                    // Moves the midpoint along the left normal (-sin, cos) by the
                                    // offset. From (0,0) to (1000,0) with spacing 150, the angle
                                    // is 0 and the offset -150, giving (500,-150).
                                    Point3d position = new Point3d(midX - offset * Math.Sin(angle), midY + offset * Math.Cos(angle), 0.0);
                                    DBText dBText = new DBText();
                                    dBText.TextString = spec.Label;
                                    dBText.Height = spec.TextHeight;
                                    dBText.Rotation = angle;
                                    // Centre and middle justification make AlignmentPoint the
                                    // anchor. AdjustAlignment then recomputes Position from it,
                                    // which is why both are set before the call.
                                    dBText.HorizontalMode = TextHorizontalMode.TextCenter;
                                    dBText.VerticalMode = TextVerticalMode.TextVerticalMid;
                                    dBText.AlignmentPoint = position;
                                    dBText.Position = position;
                                    dBText.AdjustAlignment(database);
                                    // Text keeps the current layer when the label layer is the
                                    // eR() marker.
                                    if (!string.IsNullOrEmpty(spec.LabelLayer) && spec.LabelLayer != Resources.Strings.eR())
                                    {
                                        dBText.Layer = spec.LabelLayer;
                                    }
                                    modelSpace.AppendEntity(dBText);
                                    transaction.AddNewlyCreatedDBObject(dBText, true);
                                }
                            }
                        }

                        // Sources are erased only after every run is drawn, and inside the same
                        // transaction, so an exception before Commit leaves them untouched because
                        // the uncommitted transaction is discarded.
                        foreach (SymbolSpec spec in list)
                        {
                            // Picked runs have a null SourceId, and with DrawSymbols off the
                            // source polyline is kept as the only centre line.
                            if (spec.SourceId != ObjectId.Null && spec.DrawSymbols)
                            {
                                // An object that cannot be opened for write or erased is skipped
                                // without stopping the others.
                                try
                                {
                                    DBObject source = transaction.GetObject(spec.SourceId, OpenMode.ForWrite);
                                    if (source != null)
                                    {
                                        source.Erase(true);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        transaction.Commit();
                    }
                }
                // Reports the title and the command-wide label. Per-run labels from
                // ApplySpecFromLayer are not reflected here.
                editor.WriteMessage(string.Format(Resources.Strings.IB(), title, label));
            }
            catch (System.Exception ex)
            {
                // Any exception from import, layer or drawing work lands here, after the
                // transaction has been disposed without a commit.
                editor.WriteMessage(string.Format(Resources.Strings.Ib(), ex.Message));
            }
        }

        /// <summary>
        /// Takes two arm angles 90 degrees apart, snapped to multiples of 45, and returns the arm
        /// from which the other lies 90 degrees counter-clockwise. (0,90) gives 0, (180,90) gives 90, and across the
        /// wrap (0,270) gives 270.
        /// </summary>
        private static double GetRightAngleRotation(double inAngle, double outAngle)
        {
            if (inAngle > outAngle)
            {
                if (inAngle >= 270.0 && outAngle <= 90.0) return inAngle;
                return outAngle;
            }
            else
            {
                if (outAngle >= 270.0 && inAngle <= 90.0) return outAngle;
                return inAngle;
            }
        }

        /// <summary>
        /// Takes the snapped incoming arm, the outgoing arm, the trim distance, the index of the
        /// segment ending at the corner, and the X and Y offset arrays. It pulls the end of that
        /// segment and the start of the next back by distance along their own directions, leaving
        /// a gap at the corner for the fitting. Example: corner (10,0), previous (0,0), next
        /// (10,10), distance 3 gives arms 180 and 90, the first segment ending at (7,0) and the
        /// second starting at (10,3). Only the eight exact perpendicular axis pairs and the
        /// perpendicular diagonal pairs are handled; anything else writes nothing.
        /// </summary>
        private static void ApplyRightAngleOffsets(double inAngle, double outAngle, double distance, int segmentIndex, double[] offsetsX, double[] offsetsY)
        {
            int endSlot = segmentIndex * 2 + 1;
            int startSlot = segmentIndex * 2 + 2;
            if (inAngle == 0.0 && outAngle == 90.0)
            {
                offsetsX[endSlot] = distance;
                offsetsY[startSlot] = distance;
            }
            else if (inAngle == 0.0 && outAngle == 270.0)
            {
                offsetsX[endSlot] = distance;
                offsetsY[startSlot] = 0.0 - distance;
            }
            else if (inAngle == 180.0 && outAngle == 90.0)
            {
                offsetsX[endSlot] = 0.0 - distance;
                offsetsY[startSlot] = distance;
            }
            else if (inAngle == 180.0 && outAngle == 270.0)
            {
                offsetsX[endSlot] = 0.0 - distance;
                offsetsY[startSlot] = 0.0 - distance;
            }
            else if (inAngle == 90.0 && outAngle == 0.0)
            {
                offsetsY[endSlot] = distance;
                offsetsX[startSlot] = distance;
            }
            else if (inAngle == 90.0 && outAngle == 180.0)
            {
                offsetsY[endSlot] = distance;
                offsetsX[startSlot] = 0.0 - distance;
            }
            else if (inAngle == 270.0 && outAngle == 0.0)
            {
                offsetsY[endSlot] = 0.0 - distance;
                offsetsX[startSlot] = distance;
            }
            else if (inAngle == 270.0 && outAngle == 180.0)
            {
                offsetsY[endSlot] = 0.0 - distance;
                offsetsX[startSlot] = 0.0 - distance;
            }
            else if (inAngle % 90.0 == 45.0 && outAngle % 90.0 == 45.0)
            {
                // Diagonal arms: each end moves distance along its own arm, distance/√2 per axis.
                double shift = distance / Math.Sqrt(2.0);
                offsetsX[endSlot] = inAngle == 45.0 || inAngle == 315.0 ? shift : 0.0 - shift;
                offsetsY[endSlot] = inAngle < 180.0 ? shift : 0.0 - shift;
                offsetsX[startSlot] = outAngle == 45.0 || outAngle == 315.0 ? shift : 0.0 - shift;
                offsetsY[startSlot] = outAngle < 180.0 ? shift : 0.0 - shift;
            }
        }

        /// <summary>
        /// Returns one of two arm angles snapped to multiples of 45. Each of the first eight tests
        /// matches outAngle lying 135 degrees clockwise of inAngle and returns outAngle, and the
        /// next eight match the mirrored case and return inAngle. Any other pair falls back to the
        /// smaller angle, so (135,0) gives 0 and (0,45) also gives 0.
        /// </summary>
        private static double GetDiagonalRotation(double inAngle, double outAngle)
        {
            if (inAngle >= 135.0 && inAngle < 180.0 && outAngle >= 0.0 && outAngle < 45.0) return outAngle;
            if (inAngle >= 180.0 && inAngle < 225.0 && outAngle >= 45.0 && outAngle < 90.0) return outAngle;
            if (inAngle >= 225.0 && inAngle < 270.0 && outAngle >= 90.0 && outAngle < 135.0) return outAngle;
            if (inAngle >= 270.0 && inAngle < 315.0 && outAngle >= 135.0 && outAngle < 180.0) return outAngle;
            if (inAngle >= 315.0 && inAngle < 360.0 && outAngle >= 180.0 && outAngle < 225.0) return outAngle;
            if (inAngle >= 0.0 && inAngle < 45.0 && outAngle >= 225.0 && outAngle < 270.0) return outAngle;
            if (inAngle >= 45.0 && inAngle < 90.0 && outAngle >= 270.0 && outAngle < 315.0) return outAngle;
            if (inAngle >= 90.0 && inAngle < 135.0 && outAngle >= 315.0 && outAngle < 360.0) return outAngle;
            if (outAngle >= 135.0 && outAngle < 180.0 && inAngle >= 0.0 && inAngle < 45.0) return inAngle;
            if (outAngle >= 180.0 && outAngle < 225.0 && inAngle >= 45.0 && inAngle < 90.0) return inAngle;
            if (outAngle >= 225.0 && outAngle < 270.0 && inAngle >= 90.0 && inAngle < 135.0) return inAngle;
            if (outAngle >= 270.0 && outAngle < 315.0 && inAngle >= 135.0 && inAngle < 180.0) return inAngle;
            if (outAngle >= 315.0 && outAngle < 360.0 && inAngle >= 180.0 && inAngle < 225.0) return inAngle;
            if (outAngle >= 0.0 && outAngle < 45.0 && inAngle >= 225.0 && inAngle < 270.0) return inAngle;
            if (outAngle >= 45.0 && outAngle < 90.0 && inAngle >= 270.0 && inAngle < 315.0) return inAngle;
            if (outAngle >= 90.0 && outAngle < 135.0 && inAngle >= 315.0 && inAngle < 360.0) return inAngle;
            return Math.Min(inAngle, outAngle);
        }

        /// <summary>
        /// Same contract as ApplyRightAngleOffsets for pairs whose arms are 135 degrees apart. An
        /// axis-aligned arm shifts by distance on one axis, and a diagonal arm by distance/√2 on
        /// both axes, so each end moves exactly distance along its segment. Example: arms 0 and
        /// 135 with distance 10 move the incoming end +10 in X and the outgoing start by
        /// (-7.07,+7.07). Unlisted pairs write nothing.
        /// </summary>
        private static void ApplyDiagonalOffsets(double inAngle, double outAngle, double distance, int segmentIndex, double[] offsetsX, double[] offsetsY)
        {
            double sqrt2 = Math.Sqrt(2.0);
            int endSlot = segmentIndex * 2 + 1;
            int startSlot = segmentIndex * 2 + 2;
            if (inAngle == 0.0 && outAngle == 135.0)
            {
                offsetsX[endSlot] = distance;
                offsetsX[startSlot] = 0.0 - distance / sqrt2;
                offsetsY[startSlot] = distance / sqrt2;
            }
            else if (outAngle == 0.0 && inAngle == 135.0)
            {
                offsetsX[startSlot] = distance;
                offsetsX[endSlot] = 0.0 - distance / sqrt2;
                offsetsY[endSlot] = distance / sqrt2;
            }
            else if (inAngle == 45.0 && outAngle == 180.0)
            {
                offsetsX[startSlot] = 0.0 - distance;
                offsetsX[endSlot] = distance / sqrt2;
                offsetsY[endSlot] = distance / sqrt2;
            }
            else if (outAngle == 45.0 && inAngle == 180.0)
            {
                offsetsX[endSlot] = 0.0 - distance;
                offsetsX[startSlot] = distance / sqrt2;
                offsetsY[startSlot] = distance / sqrt2;
            }
            else if (inAngle == 90.0 && outAngle == 225.0)
            {
                offsetsY[endSlot] = distance;
                offsetsX[startSlot] = 0.0 - distance / sqrt2;
                offsetsY[startSlot] = 0.0 - distance / sqrt2;
            }
            else if (outAngle == 90.0 && inAngle == 225.0)
            {
                offsetsY[startSlot] = distance;
                offsetsX[endSlot] = 0.0 - distance / sqrt2;
                offsetsY[endSlot] = 0.0 - distance / sqrt2;
            }
            else if (inAngle == 135.0 && outAngle == 270.0)
            {
                offsetsY[startSlot] = 0.0 - distance;
                offsetsX[endSlot] = 0.0 - distance / sqrt2;
                offsetsY[endSlot] = distance / sqrt2;
            }
            else if (outAngle == 135.0 && inAngle == 270.0)
            {
                offsetsY[endSlot] = 0.0 - distance;
                offsetsX[startSlot] = 0.0 - distance / sqrt2;
                offsetsY[startSlot] = distance / sqrt2;
            }
            else if (inAngle == 180.0 && outAngle == 315.0)
            {
                offsetsX[endSlot] = 0.0 - distance;
                offsetsX[startSlot] = distance / sqrt2;
                offsetsY[startSlot] = 0.0 - distance / sqrt2;
            }
            else if (outAngle == 180.0 && inAngle == 315.0)
            {
                offsetsX[startSlot] = 0.0 - distance;
                offsetsX[endSlot] = distance / sqrt2;
                offsetsY[endSlot] = 0.0 - distance / sqrt2;
            }
            else if (inAngle == 225.0 && outAngle == 0.0)
            {
                offsetsX[startSlot] = distance;
                offsetsX[endSlot] = 0.0 - distance / sqrt2;
                offsetsY[endSlot] = 0.0 - distance / sqrt2;
            }
            else if (outAngle == 225.0 && inAngle == 0.0)
            {
                offsetsX[endSlot] = distance;
                offsetsX[startSlot] = 0.0 - distance / sqrt2;
                offsetsY[startSlot] = 0.0 - distance / sqrt2;
            }
            else if (inAngle == 270.0 && outAngle == 45.0)
            {
                offsetsY[endSlot] = 0.0 - distance;
                offsetsX[startSlot] = distance / sqrt2;
                offsetsY[startSlot] = distance / sqrt2;
            }
            else if (outAngle == 270.0 && inAngle == 45.0)
            {
                offsetsY[startSlot] = 0.0 - distance;
                offsetsX[endSlot] = distance / sqrt2;
                offsetsY[endSlot] = distance / sqrt2;
            }
            else if (inAngle == 315.0 && outAngle == 90.0)
            {
                offsetsY[startSlot] = distance;
                offsetsX[endSlot] = distance / sqrt2;
                offsetsY[endSlot] = 0.0 - distance / sqrt2;
            }
            else if (outAngle == 315.0 && inAngle == 90.0)
            {
                offsetsY[endSlot] = distance;
                offsetsX[startSlot] = distance / sqrt2;
                offsetsY[startSlot] = 0.0 - distance / sqrt2;
            }
        }

        /// <summary>
        /// Chooses the right-angle fitting block for a type, and may load candidates while
        /// searching. The returned name is not guaranteed to exist, so the caller checks again
        /// before inserting. Unknown types get dz().
        /// </summary>
        private static string GetRightAngleBlockName(BlockTable blockTable, Database database, string pipeType, string styleName, double size, int sizeIndex)
        {
            // EV() and Et() have a single candidate chosen by style markers. It is loaded once and
            // returned whether or not the load succeeded.
            if (pipeType == Resources.Strings.EV())
            {
                string styleLower = (styleName ?? Resources.Strings.E()).ToLowerInvariant();
                string candidate = styleLower.Contains(Resources.Strings.IC()) ? Resources.Strings.Ic() : Resources.Strings.dz();
                if (database != null) BlockImporter.EnsureBlockLoaded(database, candidate);
                return candidate;
            }
            if (pipeType == Resources.Strings.Et())
            {
                string styleLower = (styleName ?? Resources.Strings.E()).ToLowerInvariant();
                bool isAlternate = styleLower.Contains(Resources.Strings.eQ()) || styleLower.Contains(Resources.Strings.hz()) || styleLower.Contains(Resources.Strings.IA()) || styleLower.Contains(Resources.Strings.Ia());
                string candidate = isAlternate ? Resources.Strings.Id() : Resources.Strings.ID();
                if (database != null) BlockImporter.EnsureBlockLoaded(database, candidate);
                return candidate;
            }
            if (pipeType == Resources.Strings.EW())
            {
                // Block names embed the rounded size, so 20.4 and 19.6 both look for size 20.
                int roundedSize = (int)Math.Round(size);
                string[] names = new string[5]
                {
                    Resources.Strings.IE() + roundedSize + Resources.Strings.Ie(),
                    Resources.Strings.IE() + roundedSize,
                    Resources.Strings.IF() + roundedSize + Resources.Strings.Ie(),
                    Resources.Strings.If(),
                    Resources.Strings.dz()
                };
                if (blockTable != null)
                {
                    // Candidates are tried in order, and the first one already defined or
                    // successfully loaded wins, so a loadable earlier name beats a defined later
                    // one.
                    foreach (string name in names)
                    {
                        if (blockTable.Has(name))
                        {
                            return name;
                        }
                        if (database != null && BlockImporter.EnsureBlockLoaded(database, name))
                        {
                            return name;
                        }
                    }
                }
                // With no match, or no block table, the first candidate is returned even though it
                // is absent.
                return names[0];
            }
            if (pipeType == Resources.Strings.EX())
            {
                int roundedSize = (int)Math.Round(size);
                int fallbackSize = roundedSize;
                // Rounded sizes 114, 168 and 220 also try 110, 160 and 160. Size 168 tries
                // IE()+168, IE()+160, IF()+168, then IG()+168.
                switch (roundedSize)
                {
                    case 114:
                        fallbackSize = 110;
                        break;
                    case 168:
                        fallbackSize = 160;
                        break;
                    case 220:
                        fallbackSize = 160;
                        break;
                }
                List<string> names = new List<string>();
                names.Add(Resources.Strings.IE() + roundedSize);
                if (fallbackSize != roundedSize)
                {
                    names.Add(Resources.Strings.IE() + fallbackSize);
                }
                names.Add(Resources.Strings.IF() + roundedSize);
                names.Add(Resources.Strings.IG() + roundedSize);
                if (blockTable != null)
                {
                    foreach (string name in names)
                    {
                        if (blockTable.Has(name))
                        {
                            return name;
                        }
                        if (database != null && BlockImporter.EnsureBlockLoaded(database, name))
                        {
                            return name;
                        }
                    }
                    // Last resort: scans every named, non-layout block record in table order.
                    // id.GetObject relies on the caller's open transaction, and records that fail
                    // to open are skipped.
                    foreach (ObjectId id in blockTable)
                    {
                        try
                        {
                            BlockTableRecord record = id.GetObject(OpenMode.ForRead) as BlockTableRecord;
                            if (record != null && !record.IsAnonymous && !record.IsLayout)
                            {
                                string name = record.Name;
                                if (name.IndexOf(Resources.Strings.Ig(), StringComparison.OrdinalIgnoreCase) < 0) continue;
                                // A record matches when its name contains Ig() in any case and
                                // holds the rounded or fallback size as a whole number, so 90
                                // does not match a name containing 190.
                                if (!System.Text.RegularExpressions.Regex.IsMatch(name, "(?<!\\d)(" + roundedSize + "|" + fallbackSize + ")(?!\\d)")) continue;
                                return name;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return names[0];
            }
            if (pipeType == Resources.Strings.EY())
            {
                // Parallel tables: index i pairs a nominal size with its outer diameter, for
                // example index 5 pairs 50 with 60.
                double[] nominalSizes = new double[11]
                {
                    15, 20, 25, 32, 40, 50, 65, 80, 100, 125,
                    150
                };
                double[] outerDiameters = new double[11]
                {
                    21, 27, 34, 42, 49, 60, 76, 89, 114, 141,
                    168
                };
                int nominal = (int)size;
                for (int i = 0; i < outerDiameters.Length; i++)
                {
                    // The size may be either a nominal size or an outer diameter within 0.5. The
                    // first matching index is adopted only when sizeIndex is 0, which counts as
                    // unset.
                    if (Math.Abs(outerDiameters[i] - size) < 0.5 || Math.Abs(nominalSizes[i] - size) < 0.5)
                    {
                        nominal = (int)nominalSizes[i];
                        if (sizeIndex == 0) sizeIndex = i;
                        break;
                    }
                }
                // An in-range index always wins over the size. With the EY() default size 60 and
                // SizeIndex 5, nominal becomes 50, and a layer-set index of 7 gives 80 whatever
                // the size.
                if (sizeIndex >= 0 && sizeIndex < nominalSizes.Length)
                {
                    nominal = (int)nominalSizes[sizeIndex];
                }

                // Small sizes, below index 6 and below 65, try the IH() family first; larger ones
                // try Ii(), IJ() and Ij() first. Both lists hold the same eleven names.
                bool isSmall = sizeIndex < 6 && nominal < 65;
                string[] names;
                if (isSmall)
                {
                    names = new string[11]
                    {
                        Resources.Strings.IH() + nominal,
                        Resources.Strings.Ih() + nominal,
                        Resources.Strings.II() + nominal,
                        Resources.Strings.Ii() + nominal,
                        Resources.Strings.IJ() + nominal,
                        Resources.Strings.Ij() + nominal,
                        Resources.Strings.IK() + nominal,
                        Resources.Strings.Ik() + nominal,
                        Resources.Strings.IE() + nominal,
                        Resources.Strings.dz(),
                        Resources.Strings.IL()
                    };
                }
                else
                {
                    names = new string[11]
                    {
                        Resources.Strings.Ii() + nominal,
                        Resources.Strings.IJ() + nominal,
                        Resources.Strings.Ij() + nominal,
                        Resources.Strings.IH() + nominal,
                        Resources.Strings.Ih() + nominal,
                        Resources.Strings.II() + nominal,
                        Resources.Strings.IK() + nominal,
                        Resources.Strings.Ik() + nominal,
                        Resources.Strings.IE() + nominal,
                        Resources.Strings.dz(),
                        Resources.Strings.IL()
                    };
                }
                if (blockTable != null)
                {
                    foreach (string name in names)
                    {
                        if (blockTable.Has(name))
                        {
                            return name;
                        }
                        if (database != null && BlockImporter.EnsureBlockLoaded(database, name))
                        {
                            return name;
                        }
                    }
                    // Scan fallback for EY() matches Ig() and the nominal size as a substring and
                    // returns the first record found.
                    foreach (ObjectId id in blockTable)
                    {
                        try
                        {
                            BlockTableRecord record = id.GetObject(OpenMode.ForRead) as BlockTableRecord;
                            if (record != null && !record.IsAnonymous && !record.IsLayout)
                            {
                                string name = record.Name;
                                if (name.IndexOf(Resources.Strings.Ig(), StringComparison.OrdinalIgnoreCase) < 0 || !name.Contains(nominal.ToString()))
                                {
                                    continue;
                                }
                                return name;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return names[0];
            }
            return Resources.Strings.dz();
        }

        /// <summary>
        /// Diagonal counterpart of GetRightAngleBlockName with its own name sources and the same
        /// search order: candidate list, then the EX() and EY() block-table scan on Ip(), then the
        /// first candidate. Unknown types get Fm().
        /// </summary>
        private static string GetDiagonalBlockName(BlockTable blockTable, Database database, string pipeType, string styleName, double size, int sizeIndex)
        {
            if (pipeType == Resources.Strings.EV())
            {
                string styleLower = (styleName ?? Resources.Strings.E()).ToLowerInvariant();
                // EV() switches on the same IC() marker as its right-angle fitting and returns
                // Il() or Fm().
                string candidate = styleLower.Contains(Resources.Strings.IC()) ? Resources.Strings.Il() : Resources.Strings.Fm();
                if (database != null) BlockImporter.EnsureBlockLoaded(database, candidate);
                return candidate;
            }
            if (pipeType == Resources.Strings.Et())
            {
                string styleLower = (styleName ?? Resources.Strings.E()).ToLowerInvariant();
                bool isAlternate = styleLower.Contains(Resources.Strings.eQ()) || styleLower.Contains(Resources.Strings.hz()) || styleLower.Contains(Resources.Strings.IA()) || styleLower.Contains(Resources.Strings.Ia());
                string candidate = isAlternate ? Resources.Strings.Im() : Resources.Strings.IM();
                if (database != null) BlockImporter.EnsureBlockLoaded(database, candidate);
                return candidate;
            }
            if (pipeType == Resources.Strings.EW())
            {
                int roundedSize = (int)Math.Round(size);
                // EW() tries six names, three built from the rounded size and three fixed ones.
                string[] names = new string[6]
                {
                    Resources.Strings.IN() + roundedSize + Resources.Strings.Ie(),
                    Resources.Strings.IN() + roundedSize,
                    Resources.Strings.In() + roundedSize + Resources.Strings.Ie(),
                    Resources.Strings.IO(),
                    Resources.Strings.Fm(),
                    Resources.Strings.Io()
                };
                if (blockTable != null)
                {
                    foreach (string name in names)
                    {
                        if (blockTable.Has(name))
                        {
                            return name;
                        }
                        if (database != null && BlockImporter.EnsureBlockLoaded(database, name))
                        {
                            return name;
                        }
                    }
                }
                return names[0];
            }
            if (pipeType == Resources.Strings.EX())
            {
                int roundedSize = (int)Math.Round(size);
                int fallbackSize = roundedSize;
                // Same fallback sizes as the right-angle EX() lookup: 114 to 110, 168 and 220 to
                // 160.
                switch (roundedSize)
                {
                    case 114:
                        fallbackSize = 110;
                        break;
                    case 168:
                        fallbackSize = 160;
                        break;
                    case 220:
                        fallbackSize = 160;
                        break;
                }
                List<string> names = new List<string>();
                names.Add(Resources.Strings.IN() + roundedSize);
                if (fallbackSize != roundedSize)
                {
                    names.Add(Resources.Strings.IN() + fallbackSize);
                }
                names.Add(Resources.Strings.In() + roundedSize);
                names.Add(Resources.Strings.IP() + roundedSize);
                if (blockTable != null)
                {
                    foreach (string name in names)
                    {
                        if (blockTable.Has(name))
                        {
                            return name;
                        }
                        if (database != null && BlockImporter.EnsureBlockLoaded(database, name))
                        {
                            return name;
                        }
                    }
                    foreach (ObjectId id in blockTable)
                    {
                        try
                        {
                            BlockTableRecord record = id.GetObject(OpenMode.ForRead) as BlockTableRecord;
                            if (record != null && !record.IsAnonymous && !record.IsLayout)
                            {
                                string name = record.Name;
                                if (name.IndexOf(Resources.Strings.Ip(), StringComparison.OrdinalIgnoreCase) < 0) continue;
                                if (!name.Contains(roundedSize.ToString()) && (fallbackSize == roundedSize || !name.Contains(fallbackSize.ToString()))) continue;
                                return name;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return names[0];
            }
            if (pipeType == Resources.Strings.EY())
            {
                double[] nominalSizes = new double[11]
                {
                    15, 20, 25, 32, 40, 50, 65, 80, 100, 125,
                    150
                };
                double[] outerDiameters = new double[11]
                {
                    21, 27, 34, 42, 49, 60, 76, 89, 114, 141,
                    168
                };
                // Same size-to-index resolution as the right-angle EY() lookup; 0 in sizeIndex
                // counts as unset.
                int nominal = (int)size;
                for (int i = 0; i < outerDiameters.Length; i++)
                {
                    if (Math.Abs(outerDiameters[i] - size) < 0.5 || Math.Abs(nominalSizes[i] - size) < 0.5)
                    {
                        nominal = (int)nominalSizes[i];
                        if (sizeIndex == 0) sizeIndex = i;
                        break;
                    }
                }
                if (sizeIndex >= 0 && sizeIndex < nominalSizes.Length)
                {
                    nominal = (int)nominalSizes[sizeIndex];
                }
                // The small and large lists hold the same thirteen names, and only the first six
                // are reordered.
                bool isSmall = sizeIndex < 6 && nominal < 65;
                string[] names;
                if (isSmall)
                {
                    names = new string[13]
                    {
                        Resources.Strings.IQ() + nominal,
                        Resources.Strings.Iq() + nominal,
                        Resources.Strings.IR() + nominal,
                        Resources.Strings.Ir() + nominal,
                        Resources.Strings.IS() + nominal,
                        Resources.Strings.Is() + nominal,
                        Resources.Strings.IT() + nominal,
                        Resources.Strings.It() + nominal,
                        Resources.Strings.IN() + nominal,
                        Resources.Strings.Fm(),
                        Resources.Strings.IU(),
                        Resources.Strings.Io(),
                        Resources.Strings.Iu()
                    };
                }
                else
                {
                    names = new string[13]
                    {
                        Resources.Strings.Ir() + nominal,
                        Resources.Strings.IS() + nominal,
                        Resources.Strings.Is() + nominal,
                        Resources.Strings.IQ() + nominal,
                        Resources.Strings.Iq() + nominal,
                        Resources.Strings.IR() + nominal,
                        Resources.Strings.IT() + nominal,
                        Resources.Strings.It() + nominal,
                        Resources.Strings.IN() + nominal,
                        Resources.Strings.Fm(),
                        Resources.Strings.IU(),
                        Resources.Strings.Io(),
                        Resources.Strings.Iu()
                    };
                }
                if (blockTable != null)
                {
                    foreach (string name in names)
                    {
                        if (blockTable.Has(name))
                        {
                            return name;
                        }
                        if (database != null && BlockImporter.EnsureBlockLoaded(database, name))
                        {
                            return name;
                        }
                    }
                    foreach (ObjectId id in blockTable)
                    {
                        try
                        {
                            BlockTableRecord record = id.GetObject(OpenMode.ForRead) as BlockTableRecord;
                            if (record != null && !record.IsAnonymous && !record.IsLayout)
                            {
                                string name = record.Name;
                                if (name.IndexOf(Resources.Strings.Ip(), StringComparison.OrdinalIgnoreCase) < 0 || !name.Contains(nominal.ToString()))
                                {
                                    continue;
                                }
                                return name;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return names[0];
            }
            return Resources.Strings.Fm();
        }

        /// <summary>
        /// Draws two lines parallel to start-end, half the width either side along the left normal.
        /// From (0,0) to (100,0) with width 20 the lines run at y 10 and y -10. Segments under
        /// 0.001 are skipped to avoid dividing by zero.
        /// </summary>
        private static void DrawDoubleLine(BlockTableRecord space, Transaction transaction, Database database, Point3d start, Point3d end, double width, string layerName)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length < 0.001) return;
            double halfWidth = width / 2.0;
            double normalX = -dy / length;
            double normalY = dx / length;
            double offsetX = normalX * halfWidth;
            double offsetY = normalY * halfWidth;
            Line line = new Line(new Point3d(start.X + offsetX, start.Y + offsetY, 0.0), new Point3d(end.X + offsetX, end.Y + offsetY, 0.0));
            Line line2 = new Line(new Point3d(start.X - offsetX, start.Y - offsetY, 0.0), new Point3d(end.X - offsetX, end.Y - offsetY, 0.0));
            // The layer is ensured with colour 4 and assigned only when it is not the eR() marker;
            // otherwise the lines stay on the current layer.
            if (!string.IsNullOrEmpty(layerName) && layerName != Resources.Strings.eR())
            {
                EnsureLayer(database, transaction, layerName, 4, Resources.Strings.E());
                line.Layer = layerName;
                line2.Layer = layerName;
            }
            space.AppendEntity(line);
            transaction.AddNewlyCreatedDBObject(line, true);
            DrawingUtilities.MoveToBottom(transaction, database, line);
            space.AppendEntity(line2);
            transaction.AddNewlyCreatedDBObject(line2, true);
            DrawingUtilities.MoveToBottom(transaction, database, line2);
        }

        /// <summary>
        /// Refines one run from its source layer name. The first matching table entry overwrites
        /// the size, trims, primary layer and label, and for EY() the size index too. An empty name
        /// or no match leaves every value unchanged. The comparison appends each table size with
        /// double's default formatting, so 20 becomes "20".
        /// </summary>
        private static void ApplySpecFromLayer(string layerName, string pipeType, ref double nominalSize, ref double secondarySize, ref double primaryOffset, ref double secondaryOffset, ref string label, ref string primaryLayer, ref int sizeIndex)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return;
            }
            if (pipeType == Resources.Strings.EW())
            {
                double[] sizes = new double[10]
                {
                    20, 25, 32, 40, 50, 63, 75, 90, 110, 125
                };
                double[] primaryOffsets = new double[10]
                {
                    23.1287, 27.9471, 34.693, 42.4026, 52.0395, 65.5312, 81.9141, 97.3332, 78.7073, 109.0525
                };
                double[] secondaryOffsets = new double[10]
                {
                    15.4856, 21.0099, 25.5636, 29.4955, 34.8427, 36.9448, 43.4289, 67.0509, 82.0623, 90.0684
                };
                // For EW() a layer equal to IV() or Iv() plus a size, in any case, selects that
                // index. IV() plus 63 gives size 63, trims 65.5312 and 36.9448, and label eX()
                // plus 63.
                for (int i = 0; i < sizes.Length; i++)
                {
                    if (layerName.Equals(Resources.Strings.IV() + sizes[i], StringComparison.OrdinalIgnoreCase) || layerName.Equals(Resources.Strings.Iv() + sizes[i], StringComparison.OrdinalIgnoreCase))
                    {
                        nominalSize = sizes[i];
                        primaryOffset = primaryOffsets[i];
                        secondaryOffset = secondaryOffsets[i];
                        primaryLayer = layerName;
                        label = Resources.Strings.eX() + nominalSize;
                        return;
                    }
                }
                return;
            }
            if (pipeType == Resources.Strings.EX())
            {
                // EX() tables are indexed together, and only IW() plus a size matches.
                double[] sizes = new double[12]
                {
                    21, 27, 34, 42, 49, 60, 75, 90, 114, 140,
                    168, 220
                };
                double[] primaryOffsets = new double[12]
                {
                    27.1304, 33.913, 41.6, 52, 48, 48, 75.1446, 88, 112, 140,
                    168, 215
                };
                double[] secondaryOffsets = new double[12]
                {
                    15.8376, 19.797, 24.284, 30.3553, 34, 40, 53, 63, 78, 103,
                    120, 157.5
                };
                for (int i = 0; i < sizes.Length; i++)
                {
                    if (layerName.Equals(Resources.Strings.IW() + sizes[i], StringComparison.OrdinalIgnoreCase))
                    {
                        nominalSize = sizes[i];
                        primaryOffset = primaryOffsets[i];
                        secondaryOffset = secondaryOffsets[i];
                        primaryLayer = layerName;
                        label = Resources.Strings.eX() + nominalSize;
                        return;
                    }
                }
                return;
            }
            if (pipeType == Resources.Strings.EY())
            {
                double[] nominalSizes = new double[11]
                {
                    15, 20, 25, 32, 40, 50, 65, 80, 100, 125,
                    150
                };
                double[] primaryOffsets = new double[11]
                {
                    21.393, 30.2559, 38.1, 44.2182, 53.1136, 57, 101.3333, 118.6666, 151.9999, 187.9999,
                    223.9999
                };
                double[] secondaryOffsets = new double[11]
                {
                    11.7913, 16.6762, 22.0384, 24.4035, 29.3128, 29.1894, 40.3576, 47.2609, 60.5365, 74.8741,
                    89.2116
                };
                double[] outerDiameters = new double[11]
                {
                    21, 27, 34, 42, 49, 60, 76, 89, 114, 141,
                    168
                };
                for (int i = 0; i < nominalSizes.Length; i++)
                {
                    if (layerName.Equals(Resources.Strings.Iw() + nominalSizes[i], StringComparison.OrdinalIgnoreCase) || layerName.Equals(Resources.Strings.IX() + nominalSizes[i], StringComparison.OrdinalIgnoreCase))
                    {
                        // EY() layers are named by nominal size, but the run's main size becomes
                        // the outer diameter at the same index. IX() plus 50 sets size 60, label
                        // Ix() plus 50 and size index 5.
                        nominalSize = outerDiameters[i];
                        primaryOffset = primaryOffsets[i];
                        secondaryOffset = secondaryOffsets[i];
                        primaryLayer = layerName;
                        label = Resources.Strings.Ix() + nominalSizes[i];
                        sizeIndex = i;
                        return;
                    }
                }
                return;
            }
            // For gL() both sizes are parsed from the layer name. The outer size is the text
            // starting five characters after the IZ() marker up to the first Iy(), and the inner
            // size is everything after that separator.
            if (pipeType == Resources.Strings.gL() && layerName.Contains(Resources.Strings.IY()) && layerName.Contains(Resources.Strings.Iy()))
            {
                int start = layerName.IndexOf(Resources.Strings.IZ());
                int separator = layerName.IndexOf(Resources.Strings.Iy());
                if (start >= 0 && separator > start)
                {
                    string outerText = layerName.Substring(start + 5, separator - start - 5).Trim();
                    string innerText = layerName.Substring(separator + 1).Trim();
                    // A failed TryParse writes 0 into the ref field, so an unreadable size becomes
                    // 0 instead of keeping the earlier value.
                    double.TryParse(outerText, out nominalSize);
                    double.TryParse(innerText, out secondarySize);
                    primaryLayer = layerName;
                    // The label joins the two parsed sizes with the Iy() separator, using default
                    // number formatting.
                    label = nominalSize + Resources.Strings.Iy() + secondarySize;
                }
            }
        }

        /// <summary>
        /// Inserts one block reference and returns it, or null when the block cannot be resolved or
        /// any step throws. Resolution order: existing name, then a load attempt, then the
        /// NormalizeBlockName form. The block table is reopened after loading so the check sees the
        /// updated table.
        /// </summary>
        private static BlockReference InsertSymbolBlock(Database database, BlockTableRecord space, Transaction transaction, string blockName, Point3d position, double rotation, double width, double height, double depth, double length, string label, string layerName)
        {
            try
            {
                BlockTable blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
                string name = blockName;
                if (!blockTable.Has(name))
                {
                    BlockImporter.EnsureBlockLoaded(database, name);
                    blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
                    if (!blockTable.Has(name))
                    {
                        name = BlockImporter.NormalizeBlockName(blockName);
                        if (!blockTable.Has(name))
                        {
                            return null;
                        }
                    }
                }
                ObjectId blockId = blockTable[name];

                BlockReference blockReference = new BlockReference(position, blockId);
                blockReference.Rotation = rotation;

                // The layer is created with colour 7 if missing; the eR() marker keeps the current
                // layer.
                if (!string.IsNullOrEmpty(layerName) && layerName != Resources.Strings.eR())
                {
                    EnsureLayer(database, transaction, layerName, 7, Resources.Strings.E());
                    blockReference.Layer = layerName;
                }

                // The reference is added to model space and the transaction before attributes and
                // dynamic properties are set, because both need a database-resident reference.
                space.AppendEntity(blockReference);
                transaction.AddNewlyCreatedDBObject(blockReference, true);
                DrawingUtilities.MoveToBottom(transaction, database, blockReference);
                BlockTableRecord blockTableRecord = (BlockTableRecord)transaction.GetObject(blockId, OpenMode.ForRead);
                if (blockTableRecord.HasAttributeDefinitions)
                {
                    foreach (ObjectId entityId in blockTableRecord)
                    {
                        AttributeDefinition attributeDefinition = transaction.GetObject(entityId, OpenMode.ForRead) as AttributeDefinition;
                        // Constant attributes are skipped because they have no per-reference
                        // value.
                        if (attributeDefinition == null || attributeDefinition.Constant) continue;
                        AttributeReference attributeReference = new AttributeReference();
                        // The attribute is positioned from its definition transformed by the
                        // reference's position and rotation.
                        attributeReference.SetAttributeFromBlock(attributeDefinition, blockReference.BlockTransform);
                        // Tags are compared trimmed and uppercased. Any of the eight listed tags
                        // receives the label, and a null or empty label keeps the definition's
                        // default text.
                        string tag = attributeDefinition.Tag.Trim().ToUpper();
                        if (tag == Resources.Strings.EV() || tag == Resources.Strings.er() || tag == Resources.Strings.eS() || tag == Resources.Strings.eT() || tag == Resources.Strings.Ix() || tag == Resources.Strings.eX() || tag == Resources.Strings.Iz() || tag == Resources.Strings.iA())
                        {
                            if (!string.IsNullOrEmpty(label))
                            {
                                attributeReference.TextString = label;
                            }
                        }
                        blockReference.AttributeCollection.AppendAttribute(attributeReference);
                        transaction.AddNewlyCreatedDBObject(attributeReference, true);
                    }
                }
                if (blockReference.IsDynamicBlock)
                {
                    DynamicBlockReferencePropertyCollection properties = blockReference.DynamicBlockReferencePropertyCollection;
                    int count = properties.Count;

                    // Each property is handled inside its own try, so one rejected value does not
                    // stop the rest.
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            DynamicBlockReferenceProperty property = blockReference.DynamicBlockReferencePropertyCollection[i];
                            // Property names are matched trimmed and uppercased against fixed
                            // groups. Widths get width, heights get height, depths get depth,
                            // lengths get the segment length, and Fe() gets half the width.
                            string propertyName = property.PropertyName.Trim().ToUpper();
                            if (propertyName == Resources.Strings.eU() || propertyName == Resources.Strings.eu() || propertyName == Resources.Strings.eV() || propertyName == Resources.Strings.ev() || propertyName == Resources.Strings.eW() || propertyName == Resources.Strings.ew() || propertyName == Resources.Strings.eX() || propertyName == Resources.Strings.ex())
                            {
                                // Zero or negative inputs leave the property at the block's own
                                // value, which is how fittings, passed a length of 0, keep their
                                // length untouched.
                                if (width > 0.0)
                                {
                                    SetPropertyValue(property, width);
                                }
                            }
                            else if (propertyName == Resources.Strings.eY() || propertyName == Resources.Strings.ey() || propertyName == Resources.Strings.eZ() || propertyName == Resources.Strings.ez())
                            {
                                if (height > 0.0)
                                {
                                    SetPropertyValue(property, height);
                                }
                            }
                            else if (propertyName == Resources.Strings.FA() || propertyName == Resources.Strings.Fa() || propertyName == Resources.Strings.FB() || propertyName == Resources.Strings.Fb())
                            {
                                if (depth > 0.0)
                                {
                                    SetPropertyValue(property, depth);
                                }
                            }
                            else
                            {
                                bool isLengthProperty = propertyName == Resources.Strings.FC() || propertyName == Resources.Strings.Fc() || propertyName == Resources.Strings.FD() || propertyName == Resources.Strings.Fd() || propertyName == Resources.Strings.FE();
                                if (isLengthProperty && length > 0.0)
                                {
                                    SetPropertyValue(property, Math.Abs(length));
                                }
                                else if (propertyName == Resources.Strings.Fe() && width > 0.0)
                                {
                                    SetPropertyValue(property, width / 2.0);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return blockReference;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a value in the property's current runtime type. Short and int are rounded, so
        /// 9.52 becomes 10; float is cast; string gets ToString. Read-only properties and rejected
        /// values are ignored silently.
        /// </summary>
        private static void SetPropertyValue(DynamicBlockReferenceProperty property, double value)
        {
            try
            {
                if (property.ReadOnly) return;

                if (property.Value is double)
                {
                    property.Value = value;
                }
                else if (property.Value is short)
                {
                    property.Value = (short)Math.Round(value);
                }
                else if (property.Value is int)
                {
                    property.Value = (int)Math.Round(value);
                }
                else if (property.Value is float)
                {
                    property.Value = (float)value;
                }
                else if (property.Value is string)
                {
                    property.Value = value.ToString();
                }
                else
                {
                    property.Value = value;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the layer only when it is missing, so colour and linetype apply to new layers
        /// only and existing ones are never altered. A colour of 0 or less leaves the default
        /// colour. Failures are swallowed and the layer simply may not exist.
        /// </summary>
        private static void EnsureLayer(Database database, Transaction transaction, string layerName, short colorIndex, string linetype)
        {
            if (string.IsNullOrEmpty(layerName) || layerName == Resources.Strings.eR())
            {
                return;
            }
            try
            {
                LayerTable layerTable = (LayerTable)transaction.GetObject(database.LayerTableId, OpenMode.ForRead);
                if (!layerTable.Has(layerName))
                {
                    layerTable.UpgradeOpen();
                    LayerTableRecord layerTableRecord = new LayerTableRecord();
                    layerTableRecord.Name = layerName;
                    if (colorIndex > 0)
                    {
                        layerTableRecord.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, colorIndex);
                    }

                    // Linetypes are skipped when empty or equal to ia(). A missing linetype is
                    // loaded from the file iB(), and if that throws, from ib(). If it is still
                    // absent after loading, the layer keeps its default linetype.
                    if (!string.IsNullOrEmpty(linetype) && linetype != Resources.Strings.ia())
                    {
                        LinetypeTable linetypeTable = (LinetypeTable)transaction.GetObject(database.LinetypeTableId, OpenMode.ForRead);
                        if (linetypeTable.Has(linetype))
                        {
                            layerTableRecord.LinetypeObjectId = linetypeTable[linetype];
                        }
                        else
                        {
                            try
                            {
                                database.LoadLineTypeFile(linetype, Resources.Strings.iB());
                                if (linetypeTable.Has(linetype))
                                {
                                    layerTableRecord.LinetypeObjectId = linetypeTable[linetype];
                                }
                            }
                            catch
                            {
                                try
                                {
                                    database.LoadLineTypeFile(linetype, Resources.Strings.ib());
                                    if (linetypeTable.Has(linetype))
                                    {
                                        layerTableRecord.LinetypeObjectId = linetypeTable[linetype];
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    layerTable.Add(layerTableRecord);
                    transaction.AddNewlyCreatedDBObject(layerTableRecord, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Strips the eX() and Ix() text, which are the prefixes ApplySpecFromLayer puts on labels,
        /// after uppercasing. A stored label such as eX() plus 90 thus parses to 90. Parsing uses
        /// the current culture, and non-positive results give the default.
        /// </summary>
        private static double ParsePositive(object value, double defaultValue)
        {
            if (value == null) return defaultValue;
            string text = value.ToString().ToUpper().Replace(Resources.Strings.eX(), Resources.Strings.E())
                .Replace(Resources.Strings.Ix(), Resources.Strings.E()).Trim();
            double result;
            if (double.TryParse(text, out result) && result > 0)
            {
                return result;
            }
            return defaultValue;
        }

        private static short ParseColorIndex(string value, short defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            try
            {
                // Split always returns at least one element, so parts[0] exists. Text "3-x" gives
                // 3, while "300" is out of range and returns the default.
                string[] parts = value.Split('-');
                short result;
                if (short.TryParse(parts[0].Trim(), out result) && result >= 0 && result <= 256)
                {
                    return result;
                }
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Point at the given distance along an angle in radians from the origin, keeping the
        /// origin's Z.
        /// </summary>
        private static Point3d Polar(Point3d origin, double angle, double distance)
        {
            return new Point3d(origin.X + distance * Math.Cos(angle), origin.Y + distance * Math.Sin(angle), origin.Z);
        }

        /// <summary>
        /// The flag selects the bulge side, the prompt wording, the layer-name format and the
        /// layer colour, 3 or 2. The default width comes from the same registry value names as the
        /// EV() main size, falling back to 100.
        /// </summary>
        public static void PromptAndDrawOffset(bool positiveBulge)
        {
            LicenseManager.RecordToolUse();

            Document mdiActiveDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (mdiActiveDocument == null) return;
            Database database = mdiActiveDocument.Database;
            Editor editor = mdiActiveDocument.Editor;
            double defaultWidth = 100.0;
            try
            {
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (registryKey != null)
                    {
                        defaultWidth = ParsePositive(registryKey.GetValue(Resources.Strings.gS(), registryKey.GetValue(Resources.Strings.gs(), 100)), 100.0);
                    }
                }
            }
            catch
            {
            }

            string bandName = positiveBulge ? Resources.Strings.ic() : Resources.Strings.iC();
            PromptDoubleOptions promptDoubleOptions = new PromptDoubleOptions(string.Format(Resources.Strings.iD(), bandName, defaultWidth));
            // Only positive non-zero widths are accepted, and Enter takes the default.
            promptDoubleOptions.AllowNegative = false;
            promptDoubleOptions.AllowZero = false;
            promptDoubleOptions.DefaultValue = defaultWidth;
            promptDoubleOptions.UseDefaultValue = true;
            PromptDoubleResult promptDoubleResult = editor.GetDouble(promptDoubleOptions);
            if (promptDoubleResult.Status != PromptStatus.OK) return;
            double width = promptDoubleResult.Value;
            PromptEntityOptions promptEntityOptions = new PromptEntityOptions(Resources.Strings.id());
            promptEntityOptions.SetRejectMessage(Resources.Strings.iE());
            // Any Curve subclass, including derived types, is accepted.
            promptEntityOptions.AddAllowedClass(typeof(Curve), false);
            PromptEntityResult promptEntityResult = editor.GetEntity(promptEntityOptions);
            if (promptEntityResult.Status != PromptStatus.OK) return;

            using (mdiActiveDocument.LockDocument())
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    Curve curve = transaction.GetObject(promptEntityResult.ObjectId, OpenMode.ForRead) as Curve;
                    // Returning inside the using disposes the transaction without a commit, so
                    // nothing is changed.
                    if (curve == null) return;

                    BlockTable blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord blockTableRecord = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                    // The pick point decides which end the band starts from.
                    Polyline polyline = CreateOffsetPolyline(curve, width, positiveBulge, promptEntityResult.PickedPoint);
                    if (polyline != null)
                    {
                        // The layer name embeds the width, so each width gets its own layer,
                        // created if missing.
                        string layerName = positiveBulge ? string.Format(Resources.Strings.iF(), width) : string.Format(Resources.Strings.ie(), width);
                        EnsureLayer(database, transaction, layerName, (short)(positiveBulge ? 3 : 2), Resources.Strings.E());
                        polyline.Layer = layerName;

                        blockTableRecord.AppendEntity(polyline);
                        transaction.AddNewlyCreatedDBObject(polyline, true);
                        DrawingUtilities.MoveToBottom(transaction, database, polyline);
                        // The commit happens only when a polyline was built; otherwise the
                        // transaction is discarded and a failure message is shown.
                        transaction.Commit();

                        editor.WriteMessage(string.Format(Resources.Strings.@if(), bandName, width));
                    }
                    else
                    {
                        editor.WriteMessage(Resources.Strings.iG());
                    }
                }
            }
        }

        /// <summary>
        /// Builds one open lightweight polyline that weaves across a band width wide centred on the
        /// curve, in cells about width/4 long, joined by arcs bulging to the side positiveBulge
        /// sets. When pickPoint is given and its closest curve point lies past halfway, building
        /// starts at the far end and runs backwards. Z is dropped. Lengths or widths of 1 or less,
        /// and any exception, return null.
        /// </summary>
        public static Polyline CreateOffsetPolyline(Curve curve, double width, bool positiveBulge, Point3d? pickPoint = null)
        {
            try
            {
                double totalLength = curve.GetDistanceAtParameter(curve.EndParam);
                if (totalLength <= 1.0 || width <= 1.0) return null;
                // About four cells per band width. Length 1000 with width 100 gives 40 cells of
                // 25. Short curves still get at least 2 cells.
                int count = (int)Math.Floor(4.0 * totalLength / width);

                if (count < 2) count = 2;

                double step = totalLength / count;
                double startDistance = 0;
                int direction = 1;
                if (pickPoint.HasValue)
                {
                    Point3d closest = curve.GetClosestPointTo(pickPoint.Value, false);
                    double pickedDistance = curve.GetDistAtPoint(closest);

                    if (pickedDistance > totalLength / 2.0)
                    {
                        startDistance = totalLength;
                        direction = -1;
                    }
                }

                // The first chord, from the start to one step along, sets the initial direction.
                Point3d p0 = curve.GetPointAtDist(startDistance);
                Point3d p1 = curve.GetPointAtDist(startDistance + step * direction);

                double angle = Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);
                // end1 and end2 sit width/2 either side of the start point. start1 and start2 are
                // the same pair advanced one step along the first chord.
                Point3d end1 = Polar(p0, angle - Math.PI / 2.0, width / 2.0);
                Point3d end2 = Polar(end1, angle + Math.PI / 2.0, width);
                Point3d start1 = Polar(end1, angle, step);
                Point3d start2 = Polar(end2, angle, step);

                Polyline polyline = new Polyline();
                int i = 0;
                polyline.AddVertexAt(i++, new Point2d(start1.X, start1.Y), 0.0, 0.0, 0.0);
                polyline.AddVertexAt(i++, new Point2d(start2.X, start2.Y), 0.0, 0.0, 0.0);
                polyline.AddVertexAt(i++, new Point2d(end2.X, end2.Y), 0.0, 0.0, 0.0);
                polyline.AddVertexAt(i++, new Point2d(end1.X, end1.Y), 0.0, 0.0, 0.0);

                // A bulge of √2-1 is the tangent of 22.5 degrees, which draws a quarter-circle arc
                // between its vertex and the next; the negative value curves the other way.
                double bulge = positiveBulge ? Math.Sqrt(2.0) - 1.0 : -(Math.Sqrt(2.0) - 1.0);
                for (int n = 2; n <= count; n++)
                {
                    // Each new cell uses the local chord from the previous sample to this one, so
                    // on a curve the side points follow the chord directions.
                    Point3d p2 = curve.GetPointAtDist(startDistance + n * step * direction);
                    angle = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
                    Point3d nextStart1 = Polar(p2, angle - Math.PI / 2.0, width / 2.0);
                    Point3d nextStart2 = Polar(nextStart1, angle + Math.PI / 2.0, width);

                    // Each iteration adds five vertices that link the previous side points to the
                    // new ones with bulged joins, then advances start1, start2 and p1 to this
                    // sample.
                    polyline.AddVertexAt(i++, new Point2d(start1.X, start1.Y), bulge, 0.0, 0.0);
                    polyline.AddVertexAt(i++, new Point2d(nextStart1.X, nextStart1.Y), 0.0, 0.0, 0.0);
                    polyline.AddVertexAt(i++, new Point2d(nextStart2.X, nextStart2.Y), bulge, 0.0, 0.0);
                    polyline.AddVertexAt(i++, new Point2d(start2.X, start2.Y), 0.0, 0.0, 0.0);
                    polyline.AddVertexAt(i++, new Point2d(start1.X, start1.Y), bulge, 0.0, 0.0);
                    p1 = p2;
                    start1 = nextStart1;
                    start2 = nextStart2;
                }

                // The closing vertices add a quarter arc and two half circles, bulge 1, between
                // the final side points to finish the last cell.
                polyline.AddVertexAt(i++, new Point2d(start1.X, start1.Y), Math.Sqrt(2.0) - 1.0, 0.0, 0.0);
                polyline.AddVertexAt(i++, new Point2d(start2.X, start2.Y), 1.0, 0.0, 0.0);
                polyline.AddVertexAt(i++, new Point2d(start1.X, start1.Y), 1.0, 0.0, 0.0);
                polyline.AddVertexAt(i++, new Point2d(start2.X, start2.Y), 0.0, 0.0, 0.0);
                return polyline;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Settings for one run, copied from the command-wide values and then possibly refined from
        /// its source layer. The fields are public so they can be passed by ref.
        /// </summary>
        private class SymbolSpec
        {
            public double NominalSize;
            public double SecondarySize;
            public double PrimaryOffset;
            public double SecondaryOffset;
            public string Label;
            public string PrimaryLayer;
            public string SecondaryLayer;
            public string LabelLayer;
            public string BlockLayer;
            public string StyleName;
            public double LineWidth;
            public bool DrawSymbols;
            public bool DrawOutline;
            public bool DrawLabels;
            public double TextHeight;
            public double Spacing;
            public string LinetypeName;
            /// <summary>
            /// Used only for gL(), as the ACI colour of a newly created primary layer.
            /// </summary>
            public short PrimaryLayerColor;
            /// <summary>
            /// The EY() size-table index in block lookup,
            /// where 0 means not set.
            /// </summary>
            public int SizeIndex;
            /// <summary>
            /// Polyline vertices of the run in order; at least two are needed before anything is
            /// drawn.
            /// </summary>
            public List<Point2d> Vertices = new List<Point2d>();
            /// <summary>
            /// ObjectId.Null marks a picked run with no source to erase; otherwise it is the
            /// selected polyline erased after drawing when DrawSymbols is on.
            /// </summary>
            public ObjectId SourceId = ObjectId.Null;
        }
    }
}
