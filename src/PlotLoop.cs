using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace App
{
    public static class PlotLoop
    {
        public static void Run(DrawingDefaults settings, List<ObjectId> frameIds, bool saveOnly) { }
    }
}
