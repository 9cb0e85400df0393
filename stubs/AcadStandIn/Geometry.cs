// Stand-in for AutoCAD's geometry and colour types (Autodesk.AutoCAD.Geometry, .Colors): plain value
// types with the few operations the add-in and the stand-in's curves use. Not AutoCAD.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public override string ToString() => $"({X},{Y})";
    }

    public partial struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public partial struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        internal double X { get; }
        internal double Y { get; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;
    }

    /// <summary>
    /// Only the transforms a block reference makes: a rotation about Z followed by a displacement.
    /// default(Matrix3d) is the identity.
    /// </summary>
    public partial struct Matrix3d
    {
        internal Matrix3d(double rotation, double dx, double dy, double dz) { Rotation = rotation; Dx = dx; Dy = dy; Dz = dz; }
        internal double Rotation { get; }
        internal double Dx { get; }
        internal double Dy { get; }
        internal double Dz { get; }

        internal Point3d Apply(Point3d p)
        {
            double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
            return new Point3d(p.X * c - p.Y * s + Dx, p.X * s + p.Y * c + Dy, p.Z + Dz);
        }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public sealed partial class Color
    {
        private Color(short index) { ColorIndex = index; }
        internal short ColorIndex { get; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorIndex < 0 || colorIndex > 257) throw new ArgumentOutOfRangeException(nameof(colorIndex), "eInvalidInput");
            return new Color(colorIndex);
        }
    }

    public enum ColorMethod
    {
        ByAci = 195,
    }
}
