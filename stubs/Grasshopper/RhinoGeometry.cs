// Stand-in for Rhino/Grasshopper: the plain geometry of RhinoCommon's Rhino.Geometry that the plug-in
// uses. Every shape is kept as its points; there is no real NURBS or surface math.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Point3d From { get; }
        public Point3d To { get; }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    /// <summary>A translation; the plug-in places block instances with nothing else.</summary>
    public struct Transform
    {
        internal Vector3d Offset { get; private set; }
        public static Transform Translation(Vector3d motion) => new Transform { Offset = motion };
        internal Point3d Apply(Point3d p) => new Point3d(p.X + Offset.X, p.Y + Offset.Y, p.Z + Offset.Z);
    }

    public struct BoundingBox
    {
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points)
            {
                Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
                Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
            }
        }
        internal Point3d Min { get; private set; }
        internal Point3d Max { get; private set; }
        public static BoundingBox Empty => new BoundingBox
        {
            Min = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue),
            Max = new Point3d(double.MinValue, double.MinValue, double.MinValue)
        };
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        internal IEnumerable<Point3d> Corners => IsValid ? new[] { Min, Max } : new Point3d[0];
        public void Union(BoundingBox other) => this = new BoundingBox(Corners.Concat(other.Corners));
    }

    /// <summary>Every geometry is its type and its points.</summary>
    public abstract class GeometryBase
    {
        protected GeometryBase(IEnumerable<Point3d> points) { Points = points.ToList(); }
        internal List<Point3d> Points { get; }
        internal BoundingBox Bounds => new BoundingBox(Points);
        public override string ToString() => $"{GetType().Name} ({string.Join(" ", Points)})";

        /// <summary>Remakes a geometry from the type name and points that the document file stores.</summary>
        internal static GeometryBase Create(string typeName, List<Point3d> points)
        {
            switch (typeName)
            {
                case nameof(Point): return new Point(points[0]);
                case nameof(PolylineCurve): return new PolylineCurve(new Polyline(points));
                case nameof(Brep): return new Brep(points);
                case nameof(Mesh): return new Mesh(points);
                case nameof(InstanceReferenceGeometry): return new InstanceReferenceGeometry(points);
                default: return new NurbsCurve(points);
            }
        }
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) : base(new[] { location }) { }
        internal Point3d Location => Points[0];
    }

    public abstract class Curve : GeometryBase
    {
        protected Curve(IEnumerable<Point3d> points) : base(points) { }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Points);
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> controlPoints) : base(controlPoints) { }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public bool IsValid => Count >= 2 && this.Zip(this.Skip(1), (a, b) => a != b).All(x => x);
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(Polyline polyline) : base(polyline) { }
    }

    public class Brep : GeometryBase
    {
        internal Brep(IEnumerable<Point3d> vertices) : base(vertices) { }
    }

    public class Mesh : GeometryBase
    {
        internal Mesh(IEnumerable<Point3d> vertices) : base(vertices) { }
    }

    /// <summary>The geometry of a block instance: the definition's points where the instance puts them.</summary>
    public class InstanceReferenceGeometry : GeometryBase
    {
        internal InstanceReferenceGeometry(IEnumerable<Point3d> points) : base(points) { }
    }

    public struct Box
    {
        public Box(BoundingBox box) { Bounds = box; }
        private BoundingBox Bounds { get; }
        /// <summary>
        /// RhinoCommon's Box.ToBrep gives a closed solid with six faces. This stub gives only the
        /// eight corner points, x varying slowest and z fastest, so only their bounds carry over.
        /// </summary>
        public Brep ToBrep()
        {
            var a = Bounds.Min;
            var b = Bounds.Max;
            return new Brep(from x in new[] { a.X, b.X } from y in new[] { a.Y, b.Y } from z in new[] { a.Z, b.Z } select new Point3d(x, y, z));
        }
    }

    public struct Circle
    {
        public Circle(Point3d center, double radius) { Center = center; Radius = radius; }
        private Point3d Center { get; }
        private double Radius { get; }
        /// <summary>
        /// In this stub, At and the ToNurbsCurve methods of Circle and Arc give only points on the
        /// circle: five for a circle, with the first repeated at the end, and three for an arc.
        /// RhinoCommon builds rational degree-2 curves whose control points do not all lie on the
        /// circle.
        /// </summary>
        internal Point3d At(double angle) => new Point3d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle), Center.Z);
        /// <summary>The quadrant points, closed.</summary>
        public NurbsCurve ToNurbsCurve() { var c = this; return new NurbsCurve(Enumerable.Range(0, 5).Select(i => c.At(i * Math.PI / 2))); }
    }

    public struct Arc
    {
        public Arc(Circle circle, double angleRadians) { Circle = circle; Angle = angleRadians; }
        private Circle Circle { get; }
        private double Angle { get; }
        /// <summary>Start, middle and end points.</summary>
        public NurbsCurve ToNurbsCurve() { var a = this; return new NurbsCurve(new[] { 0, 0.5, 1 }.Select(t => a.Circle.At(t * a.Angle))); }
    }

    /// <summary>An axis-aligned rectangle on the XY plane of its first corner.</summary>
    public struct Rectangle3d
    {
        public Rectangle3d(Point3d cornerA, Point3d cornerB) { A = cornerA; B = cornerB; }
        private Point3d A { get; }
        private Point3d B { get; }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { A, new Point3d(B.X, A.Y, A.Z), new Point3d(B.X, B.Y, A.Z), new Point3d(A.X, B.Y, A.Z), A });
    }
}
