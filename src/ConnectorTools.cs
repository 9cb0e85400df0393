/*
 * Joins block references picked on screen into chains of lines, and draws leaders or polylines
 * from blocks to a picked point, all through the drawing program's COM objects. The two connect
 * commands read a route type, a length and two flags from a registry key under the current user.
 * They then fill a reusable named selection set filtered to block references, optionally reorder
 * the blocks by trying eight axis sorts and keeping the shortest chain, and draw one connection
 * for each neighbouring pair. They count model space entities before drawing, so MoveNewEntities
 * can pass every entity added since then to a layer command. Cancelling or picking nothing opens a
 * settings form instead, and the leader and polyline commands use fixed sizes rather than the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;
using Microsoft.Win32;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

namespace App
{
    public static class ConnectorTools
    {
        /// <summary>
        /// Registry subkey under HKEY_CURRENT_USER that holds the route options. It is only read
        /// here; when it is missing, or a value fails to convert, the commands keep their built-in
        /// defaults.
        /// </summary>
        private const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";

        #region Helpers

        /// <summary>
        /// Casts the managed application's COM object to the interop type, so the commands can use
        /// the COM document, selection set and model space calls.
        /// </summary>
        private static AcadApplication GetAcadApplication()
        {
            return (AcadApplication)Acad.AcadApplication;
        }

        /// <summary>
        /// Fetched on every call, so each command works on whichever drawing is active when it
        /// starts.
        /// </summary>
        private static AcadDocument GetActiveDocument()
        {
            return GetAcadApplication().ActiveDocument;
        }

        #endregion

        #region AutoLeaders Commands

        /// <summary>
        /// Draws routing lines that join the selected blocks one after another
        /// </summary>
        public static void ConnectBlocksOrthogonal()
        {
            // Any failure inside this block ends the command silently; entities already added stay
            // in the drawing and are not moved to the layer, because MoveNewEntities is never
            // reached.
            try
            {
                LicenseManager.RecordToolUse();
                AcadDocument doc = GetActiveDocument();
                AcadUtility utility = doc.Utility;

                // Read the settings
                string routeType = "Sağ";
                double routeLength = 200.0;
                bool dynamicLength = false;
                bool sortBlocks = true;

                try
                {
                    // A missing key leaves all four defaults in place: route type "Sağ", length
                    // 200, offsets off and sorting on.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath))
                    {
                        if (key != null)
                        {
                            routeType = Convert.ToString(key.GetValue("YönlendirmeTipi", "Sağ"));
                            routeLength = Convert.ToDouble(key.GetValue("YönlendirmeUzunluğu", 200.0));
                            // Flags are stored as text and compared in lower case, so "True",
                            // "TRUE" and "true" all count as set, while any other text, such as
                            // "1", counts as unset.
                            dynamicLength = Convert.ToString(key.GetValue("DinamikUzunluk", "False")).ToLower() == "true";
                            sortBlocks = Convert.ToString(key.GetValue("Sıralama", "True")).ToLower() == "true";
                        }
                    }
                }
                catch { }

                // Pick directly, without showing a form
                utility.Prompt("\nAutoLeaders için bloklar seçin: ");

                AcadSelectionSet selectionSet = null;
                try
                {
                    // Reuses the selection set named SS1 and empties it. Item throws when the name
                    // is unknown, and the catch then creates the set, so repeated runs share one
                    // set instead of adding another.
                    selectionSet = doc.SelectionSets.Item("SS1");
                    selectionSet.Clear();
                }
                catch
                {
                    selectionSet = doc.SelectionSets.Add("SS1");
                }

                // Selection filter (block references only)
                short[] filterTypes = new short[] { 0 };
                // Group code 0 paired with "INSERT" limits the on-screen pick to block references.
                object[] filterData = new object[] { "INSERT" };

                // Pick on screen
                try
                {
                    // Cancelling the pick throws, and that is taken as a request to open the
                    // settings form instead of drawing.
                    selectionSet.SelectOnScreen(filterTypes, filterData);
                }
                catch
                {
                    // Show the settings form if the user cancelled
                    var settingsForm = new SettingsForm5();
                    Acad.ShowModalDialog(settingsForm);
                    return;
                }

                // One block cannot form a pair. Zero picks open the settings form and exactly one
                // pick shows a warning; both end the command.
                if (selectionSet.Count < 2)
                {
                    if (selectionSet.Count == 0)
                    {
                        // Show the settings form if nothing was picked
                        var settingsForm = new SettingsForm5();
                        Acad.ShowModalDialog(settingsForm);
                    }
                    else
                    {
                        MessageBoxHelper.Show("En az 2 blok seçilmeli!", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return;
                }

                // Add the blocks to the list
                List<AcadBlockReference> blocks = new List<AcadBlockReference>();
                for (int i = 0; i < selectionSet.Count; i++)
                {
                    // Entries that do not cast to a block reference become null and are skipped,
                    // so the list can be shorter than the selection set.
                    AcadBlockReference block = selectionSet.Item(i) as AcadBlockReference;
                    if (block != null)
                    {
                        blocks.Add(block);
                    }
                }

                if (sortBlocks)
                {
                    // Reorders the chain so that consecutive blocks lie close together. Without
                    // sorting, blocks are joined in selection-set order.
                    blocks = SortByShortestPath(blocks, 2.0);
                }

                // Model space size before drawing. Every entity appended after this index is a new
                // connector, which MoveNewEntities relies on.
                int startCount = doc.ModelSpace.Count;

                doc.SendCommand("_.OSNAP _OFF ");

                // Pairs neighbours only: n blocks give n - 1 connections, each joining block i to
                // block i + 1.
                for (int i = 0; i < blocks.Count - 1; i++)
                {
                    var first = blocks[i];
                    var second = blocks[i + 1];

                    // A route type containing "Dış" anchors at insertion points; any other value
                    // anchors at bounding box centres from GetBlockCenter.
                    double[] startPoint = routeType.Contains("Dış") ? (double[])first.InsertionPoint : GetBlockCenter(first);
                    double[] endPoint = routeType.Contains("Dış") ? (double[])second.InsertionPoint : GetBlockCenter(second);

                    // With dynamic length off all offsets are zero, so lines start and end exactly
                    // at the anchor points.
                    double startHalfWidth = dynamicLength ? GetHalfWidth(first) : 0;
                    double endHalfWidth = dynamicLength ? GetHalfWidth(second) : 0;
                    double startHalfHeight = dynamicLength ? GetHalfHeight(first) : 0;
                    double endHalfHeight = dynamicLength ? GetHalfHeight(second) : 0;

                    // AngleFromXAxis gives radians measured from the X axis; they are turned into
                    // degrees for the remainder test below.
                    double angle = utility.AngleFromXAxis(startPoint, endPoint);
                    double degrees = angle * 180.0 / Math.PI;
                    // Rounds to whole degrees and keeps the remainder modulo 90. Directions of 0,
                    // 90, 180 and 270 degrees give 0 and a single straight line, 45 degrees gives
                    // 45 and an elbow, and 89.6 degrees rounds to 90 and counts as straight.
                    int remainder = (int)Math.Round(degrees) % 90;

                    if (remainder == 0)
                    {
                        DrawDirectLine(doc, startPoint, startHalfWidth, endPoint, endHalfWidth, startHalfHeight, endHalfHeight, first, second);
                    }
                    else
                    {
                        DrawElbowLine(doc, startPoint, startHalfWidth, endPoint, endHalfWidth, startHalfHeight, endHalfHeight, first, second);
                    }
                }

                // Moves everything drawn since startCount, including both legs of each elbow, to
                // the target layer.
                MoveNewEntities(doc, startCount);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Routing lines based on the last block
        /// </summary>
        public static void ConnectBlocksToPoint()
        {
            LicenseManager.RecordToolUse();
            try
            {
                AcadDocument doc = GetActiveDocument();
                AcadUtility utility = doc.Utility;

                string routeType = "Sağ";
                double routeLength = 200.0;
                bool dynamicLength = false;
                bool sortBlocks = true;

                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath))
                    {
                        if (key != null)
                        {
                            routeType = Convert.ToString(key.GetValue("YönlendirmeTipi", "Sağ"));
                            routeLength = Convert.ToDouble(key.GetValue("YönlendirmeUzunluğu", 200.0));
                            dynamicLength = Convert.ToString(key.GetValue("DinamikUzunluk", "False")).ToLower() == "true";
                            sortBlocks = Convert.ToString(key.GetValue("Sıralama", "True")).ToLower() == "true";
                        }
                    }
                }
                catch { }

                // Pick directly, without showing a form
                utility.Prompt("\nAutoLeaders için bloklar seçin: ");

                AcadSelectionSet selectionSet = null;
                try
                {
                    // Uses its own set name, SS2, which is reused or created the same way as SS1.
                    selectionSet = doc.SelectionSets.Item("SS2");
                    selectionSet.Clear();
                }
                catch
                {
                    selectionSet = doc.SelectionSets.Add("SS2");
                }

                short[] filterTypes = new short[] { 0 };
                object[] filterData = new object[] { "INSERT" };

                try
                {
                    selectionSet.SelectOnScreen(filterTypes, filterData);
                }
                catch
                {
                    // Show the settings form if the user cancelled
                    var settingsForm = new SettingsForm5();
                    Acad.ShowModalDialog(settingsForm);
                    return;
                }

                // Same rule as the orthogonal command: at least two blocks, with the settings form
                // on an empty pick.
                if (selectionSet.Count < 2)
                {
                    if (selectionSet.Count == 0)
                    {
                        // Show the settings form if nothing was picked
                        var settingsForm = new SettingsForm5();
                        Acad.ShowModalDialog(settingsForm);
                    }
                    else
                    {
                        MessageBoxHelper.Show("En az 2 blok seçilmeli!", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return;
                }

                List<AcadBlockReference> blocks = new List<AcadBlockReference>();
                for (int i = 0; i < selectionSet.Count; i++)
                {
                    AcadBlockReference block = selectionSet.Item(i) as AcadBlockReference;
                    if (block != null)
                    {
                        blocks.Add(block);
                    }
                }

                if (sortBlocks)
                {
                    blocks = SortByShortestPath(blocks, 2.0);
                }

                // The chain's last block, after any sorting, is the base point for the pick.
                // GetPoint draws its rubber band from there, and the route angle is measured from
                // it.
                double[] basePoint = routeType.Contains("Dış") ? (double[])blocks[blocks.Count - 1].InsertionPoint
                    : GetBlockCenter(blocks[blocks.Count - 1]);

                double[] targetPoint;
                try
                {
                    // Cancelling the point pick throws and ends the command with nothing drawn.
                    targetPoint = (double[])utility.GetPoint(basePoint, "\nYönlendirme noktasını seçin: ");
                }
                catch
                {
                    return;
                }

                // One angle, from the last block to the picked point, is shared by every pair, so
                // all stubs point the same way. For example, a point picked straight above the
                // base gives π/2.
                double angle = utility.AngleFromXAxis(basePoint, targetPoint);
                int startCount = doc.ModelSpace.Count;

                doc.SendCommand("_.OSNAP _OFF ");

                for (int i = 0; i < blocks.Count - 1; i++)
                {
                    var first = blocks[i];
                    var second = blocks[i + 1];

                    // Anchors follow the same "Dış" rule as the orthogonal command, so the pair
                    // geometry matches the base point chosen above.
                    double[] startPoint = routeType.Contains("Dış") ? (double[])first.InsertionPoint
                        : GetBlockCenter(first);
                    double[] endPoint = routeType.Contains("Dış") ? (double[])second.InsertionPoint
                        : GetBlockCenter(second);

                    double startHalfWidth = dynamicLength ? GetHalfWidth(first) : 0;
                    double endHalfWidth = dynamicLength ? GetHalfWidth(second) : 0;

                    // Each pair gets two stubs pushed along the shared angle and a middle line
                    // between their ends; see DrawAngledLine.
                    DrawAngledLine(doc, startPoint, startHalfWidth, endPoint, endHalfWidth, targetPoint, angle);
                }

                MoveNewEntities(doc, startCount);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Straight lines up to the routing point
        /// </summary>
        public static void AddNumberedLeaders()
        {
            LicenseManager.RecordToolUse();
            try
            {
                AcadDocument doc = GetActiveDocument();
                AcadUtility utility = doc.Utility;

                utility.Prompt("\nLeadList için bloklar seçin: ");

                AcadSelectionSet selectionSet = null;
                try
                {
                    // Uses its own set name, LL_SS, reused or created the same way as the other
                    // sets.
                    selectionSet = doc.SelectionSets.Item("LL_SS");
                    selectionSet.Clear();
                }
                catch
                {
                    selectionSet = doc.SelectionSets.Add("LL_SS");
                }

                short[] filterTypes = new short[] { 0 };
                object[] filterData = new object[] { "INSERT" };

                try
                {
                    selectionSet.SelectOnScreen(filterTypes, filterData);
                }
                catch
                {
                    // Show the settings form if the user cancelled
                    var settingsForm = new SettingsForm2();
                    Acad.ShowModalDialog(settingsForm);
                    return;
                }

                // Unlike the connect commands, a single block is enough here; only an empty pick
                // opens the settings form.
                if (selectionSet.Count == 0)
                {
                    // Show the settings form if nothing was picked
                    var settingsForm = new SettingsForm2();
                    Acad.ShowModalDialog(settingsForm);
                    return;
                }

                List<AcadBlockReference> blocks = new List<AcadBlockReference>();
                for (int i = 0; i < selectionSet.Count; i++)
                {
                    AcadBlockReference block = selectionSet.Item(i) as AcadBlockReference;
                    if (block != null)
                    {
                        blocks.Add(block);
                    }
                }

                // Type.Missing gives the pick no base point, so no rubber band is shown.
                // Cancelling throws, and the outer catch ends the command silently.
                double[] endPoint = (double[])utility.GetPoint(Type.Missing, "\nÇİZGİLERİN BİTECEĞİ NOKTAYI SEÇİN: ");

                // Fixed sizes: every leader is 500 units long whatever the distance to the picked
                // point, and labels are 150 units high.
                double leaderLength = 500.0;
                double textHeight = 150.0;
                string prefix = "LIST";

                for (int i = 0; i < blocks.Count; i++)
                {
                    var block = blocks[i];
                    double[] insertion = (double[])block.InsertionPoint;

                    double dx = endPoint[0] - insertion[0];
                    double dy = endPoint[1] - insertion[1];
                    // Direction from the insertion point to the picked point. For example,
                    // insertion (0,0) and a pick at (300,400) give distance 500 and unit vector
                    // (0.6, 0.8).
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    // A block lying exactly on the picked point has no direction and is skipped.
                    // The index still advances, so that block's number is left out of the
                    // sequence.
                    if (distance == 0)
                    {
                        continue;
                    }

                    double unitX = dx / distance;
                    double unitY = dy / distance;

                    // Point leaderLength along the direction. In the example above it lands at
                    // (300,400); with a pick 1000 units away it stops halfway.
                    double[] startPoint = new double[] {
                        insertion[0] + unitX * leaderLength,
                        insertion[1] + unitY * leaderLength,
                        0.0
                    };

                    // Leader vertices run from the outer point back to the insertion point, both
                    // flattened to Z = 0.
                    double[] leaderVertices = new double[]
                    {
                        startPoint[0],
                        startPoint[1],
                        0.0,
                        insertion[0],
                        insertion[1],
                        0.0
                    };

                    var leader = doc.ModelSpace.AddLeader(leaderVertices, null, AcLeaderType.acLineWithArrow);

                    // The label sits 50 units right of and above the insertion point, not at the
                    // leader's outer end.
                    double[] textPosition = new double[] {
                        insertion[0] + 50,
                        insertion[1] + 50,
                        0.0
                    };

                    // Numbers are 1-based and follow selection-set order, since nothing is sorted
                    // here; the third block reads "LIST 3".
                    doc.ModelSpace.AddText(
                        $"{prefix} {i + 1}",
                        textPosition,
                        textHeight);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Folded lines up to the routing point
        /// </summary>
        public static void AddPolylinesToBlocks()
        {
            LicenseManager.RecordToolUse();
            try
            {
                AcadDocument doc = GetActiveDocument();
                AcadUtility utility = doc.Utility;

                utility.Prompt("\nLeadLines için bloklar seçin: ");

                AcadSelectionSet selectionSet = null;
                try
                {
                    // Uses its own set name, LLS_SS, reused or created the same way as the other
                    // sets.
                    selectionSet = doc.SelectionSets.Item("LLS_SS");
                    selectionSet.Clear();
                }
                catch
                {
                    selectionSet = doc.SelectionSets.Add("LLS_SS");
                }

                short[] filterTypes = new short[] { 0 };
                object[] filterData = new object[] { "INSERT" };

                try
                {
                    selectionSet.SelectOnScreen(filterTypes, filterData);
                }
                catch
                {
                    var settingsForm = new MacroSettingsForm();
                    Acad.ShowModalDialog(settingsForm);
                    return;
                }

                if (selectionSet.Count == 0)
                {
                    var settingsForm = new MacroSettingsForm();
                    Acad.ShowModalDialog(settingsForm);
                    return;
                }

                double[] endPoint = (double[])utility.GetPoint(Type.Missing, "\nÇİZGİLERİN BİTECEĞİ NOKTAYI SEÇİN: ");

                object entityObj;
                object pickPoint;
                // The second pick supplies a reference height. Only a text passes the cast;
                // anything else shows the warning and ends the command, and cancelling throws to
                // the outer catch.
                utility.GetEntity(out entityObj, out pickPoint, "\n[TEXT] yazı seçin: ");
                var guide = entityObj as AcadText;
                if (guide == null)
                {
                    MessageBoxHelper.Show("Lütfen bir text seçin!", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The text's insertion point is an X, Y, Z array, so coords[1] is its Y. That Y is
                // the level every horizontal run uses.
                double[] coords = (double[])guide.InsertionPoint;

                for (int i = 0; i < selectionSet.Count; i++)
                {
                    var block = selectionSet.Item(i) as AcadBlockReference;
                    if (block != null)
                    {
                        double[] insertion = (double[])block.InsertionPoint;
                        // Four vertices run from the insertion point vertically to the guide's Y,
                        // then across to the picked point's X, then to the picked point. For
                        // example, insertion (10,0), guide Y 50 and a pick at (100,80) give
                        // (10,0), (10,50), (100,50), (100,80).
                        double[] vertices = new double[] {
                            insertion[0], insertion[1],
                            insertion[0], coords[1],
                            endPoint[0], coords[1],
                            endPoint[0], endPoint[1]
                        };

                        var polyline = doc.ModelSpace.AddLightWeightPolyline(vertices);
                        // Left open, so the last vertex does not link back to the block.
                        polyline.Closed = false;
                    }
                }

                utility.Prompt($"{selectionSet.Count} adet yönlendirme çizgisi oluşturuldu.");
            }
            catch
            {
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Works out the block's centre
        /// </summary>
        private static double[] GetBlockCenter(AcadBlockReference block)
        {
            // Averages the bounding box corners in X and Y and sets Z to 0; for example, min (0,0)
            // and max (10,4) give (5,2,0). If the box cannot be read, the insertion point is
            // returned instead, keeping its own Z.
            try
            {
                object minObj, maxObj;
                block.GetBoundingBox(out minObj, out maxObj);

                double[] minPoint = (double[])minObj;
                double[] maxPoint = (double[])maxObj;

                return new double[]
                {
                    (minPoint[0] + maxPoint[0]) / 2,
                    (minPoint[1] + maxPoint[1]) / 2,
                    0.0
                };
            }
            catch
            {
                return (double[])block.InsertionPoint;
            }
        }

        /// <summary>
        /// Works out half the block's width
        /// </summary>
        private static double GetHalfWidth(AcadBlockReference block)
        {
            // Half the bounding box extent in X; for example, corners at X 2 and X 12 give 5.
            // Returns 0 when the box cannot be read, which leaves that end at its anchor point.
            try
            {
                object minObj, maxObj;
                block.GetBoundingBox(out minObj, out maxObj);

                double[] minPoint = (double[])minObj;
                double[] maxPoint = (double[])maxObj;

                return Math.Abs(maxPoint[0] - minPoint[0]) / 2;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Works out half the block's height
        /// </summary>
        private static double GetHalfHeight(AcadBlockReference block)
        {
            // Half the extent in Y, worked out like the width; for example, Y from -3 to 5 gives
            // 4. Returns 0 on failure.
            try
            {
                object minObj, maxObj;
                block.GetBoundingBox(out minObj, out maxObj);

                double[] minPoint = (double[])minObj;
                double[] maxPoint = (double[])maxObj;

                return Math.Abs(maxPoint[1] - minPoint[1]) / 2;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Draws the line (horizontal or slanted)
        /// </summary>
        private static void DrawDirectLine(AcadDocument doc, double[] startPoint, double startOffset, double[] endPoint, double endOffset,
            double startHeight, double endHeight, AcadBlockReference startBlock, AcadBlockReference endBlock)
        {
            try
            {
                // Pulls each end inward along the line between the anchors: the start moves
                // startOffset toward the end, and the end moves endOffset toward the start. With
                // anchors (0,0) and (100,0) and offsets 5 and 10, the line runs from (5,0) to
                // (90,0).
                double forwardAngle = doc.Utility.AngleFromXAxis(startPoint, endPoint);
                double[] lineStart = (double[])doc.Utility.PolarPoint(startPoint, forwardAngle, startOffset);
                double backwardAngle = doc.Utility.AngleFromXAxis(endPoint, startPoint);
                double[] lineEnd = (double[])doc.Utility.PolarPoint(endPoint, backwardAngle, endOffset);

                // Z is forced to 0 so the line lies in the XY plane even when an anchor has an
                // elevation.
                lineStart[2] = 0.0;
                lineEnd[2] = 0.0;

                doc.ModelSpace.AddLine(lineStart, lineEnd);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws an L-shaped line
        /// </summary>
        private static void DrawElbowLine(AcadDocument doc, double[] startPoint, double startOffset, double[] endPoint, double endOffset,
            double startHeight, double endHeight, AcadBlockReference startBlock, AcadBlockReference endBlock)
        {
            try
            {
                // The corner takes X from the start and Y from the end, so the route leaves the
                // start vertically and reaches the end horizontally. For example, start (0,0) and
                // end (50,30) put the corner at (0,30).
                double[] corner = new double[] { startPoint[0], endPoint[1], 0.0 };

                var firstLine = doc.ModelSpace.AddLine(startPoint, corner);
                var secondLine = doc.ModelSpace.AddLine(endPoint, corner);

                // Both legs are drawn toward the shared corner and then passed to JOIN on the
                // command line, each picked by its handle through handent; the blank answer ends
                // the selection and the command.
                doc.SendCommand($"_.JOIN (handent \"{firstLine.Handle}\") (handent \"{secondLine.Handle}\") \n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws lines at a fixed angle
        /// </summary>
        private static void DrawAngledLine(AcadDocument doc, double[] startPoint, double startOffset, double[] endPoint, double endOffset,
            double[] targetPoint, double angle)
        {
            try
            {
                // Each anchor is pushed along the shared angle by its own offset; angle 0 with
                // start (0,0) and offset 5 gives (5,0). With offsets of 0 the stubs have no
                // length, and the middle line runs straight between the anchors.
                double[] startCorner = (double[])doc.Utility.PolarPoint(startPoint, angle, startOffset);
                double[] endCorner = (double[])doc.Utility.PolarPoint(endPoint, angle, endOffset);

                var startLine = doc.ModelSpace.AddLine(startPoint, startCorner);
                var endLine = doc.ModelSpace.AddLine(endPoint, endCorner);
                var middleLine = doc.ModelSpace.AddLine(startCorner, endCorner);

                // Joined in one step, the start stub, the middle line and the end stub picked by
                // their handles: a first JOIN of two of them would replace the middle line, and a
                // second one could no longer pick it.
                doc.SendCommand($"_.JOIN (handent \"{startLine.Handle}\") (handent \"{middleLine.Handle}\") (handent \"{endLine.Handle}\") \n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves the newly created entities to the readable layer
        /// </summary>
        private static void MoveNewEntities(AcadDocument doc, int startCount)
        {
            try
            {
                // Relies on model space appending new entities at the end, so indices startCount
                // to endCount - 1 are the ones this command created. If the count did not grow,
                // there is nothing to move.
                int endCount = doc.ModelSpace.Count;
                if (endCount <= startCount)
                {
                    return;
                }

                // Makes the layer READABLE with the LAYER command's Make option, then moves the
                // new entities to it with CHPROP, each picked by its handle through handent. For
                // example, startCount 10 and endCount 13 pick items 10, 11 and 12.
                string command = "_.-LAYER _Make READABLE \n_.CHPROP";

                for (int i = startCount; i < endCount; i++)
                {
                    var entity = doc.ModelSpace.Item(i);
                    command += $" (handent \"{entity.Handle}\")";
                }

                // The blank answers end the selection, and after the layer option the command.
                command += " \n_LA READABLE \n";
                doc.SendCommand(command);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sorts the block list - finds the shortest path
        /// </summary>
        private static List<AcadBlockReference> SortByShortestPath(List<AcadBlockReference> blocks, double tolerance)
        {
            // Zero or one block has no path to shorten, so the same list comes back unchanged.
            if (blocks.Count < 2)
            {
                return blocks;
            }

            List<AcadBlockReference> best = new List<AcadBlockReference>(blocks);
            // Starts at MaxValue so the first candidate always wins. Later candidates replace it
            // only when strictly shorter, so ties keep the earlier mode.
            double bestDistance = double.MaxValue;

            // Each of the eight modes sorts a fresh copy through SortByOrder and is scored by
            // GetTotalDistance. Modes 0 and 2 both sort Y descending, 1 and 3 Y ascending, 4 and 6
            // X descending, and 5 and 7 X ascending, so only four distinct orders are compared.
            for (int mode = 0; mode < 8; mode++)
            {
                var candidate = new List<AcadBlockReference>(blocks);
                SortByOrder(candidate, mode, tolerance);
                double distance = GetTotalDistance(candidate);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }
            return best;
        }

        /// <summary>
        /// Sorts the list in the given order
        /// </summary>
        private static void SortByOrder(List<AcadBlockReference> blocks, int mode, double tolerance)
        {
            // Modes 0 to 3 sort on Y and modes 4 to 7 on X; even modes sort descending and odd
            // modes ascending. For example, mode 5 sorts by X ascending.
            bool sortByY = mode < 4;
            bool descending = (mode % 2 == 0);

            // List.Sort is not stable, so blocks with equal coordinates on the chosen axis can
            // come out in any relative order.
            blocks.Sort((first, second) =>
            {
                double[] firstPoint = (double[])first.InsertionPoint;
                double[] secondPoint = (double[])second.InsertionPoint;

                double firstValue = sortByY ? firstPoint[1] : firstPoint[0];
                double secondValue = sortByY ? secondPoint[1] : secondPoint[0];

                if (!descending)
                {
                    return firstValue.CompareTo(secondValue);
                }
                else
                {
                    return secondValue.CompareTo(firstValue);
                }
            });
        }

        /// <summary>
        /// Works out the total distance for the list order
        /// </summary>
        private static double GetTotalDistance(List<AcadBlockReference> blocks)
        {
            // Sums straight XY distances between consecutive insertion points. For example, (0,0),
            // (3,4) and (3,10) give 5 + 6 = 11, and zero or one block gives 0.
            double total = 0.0;
            for (int i = 0; i < blocks.Count - 1; i++)
            {
                double[] current = (double[])blocks[i].InsertionPoint;
                double[] next = (double[])blocks[i + 1].InsertionPoint;
                double dx = next[0] - current[0];
                double dy = next[1] - current[1];
                total += Math.Sqrt(dx * dx + dy * dy);
            }
            return total;
        }

        #endregion
    }
}
