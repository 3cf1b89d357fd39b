// Stand-in for Rhino/Grasshopper: Grasshopper's goo, the wrappers that every value in a data tree
// travels in.
using System;
using Color = System.Drawing.Color;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        string TypeName { get; }
        bool CastTo<Q>(out Q target);
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo(T value) { Value = value; }
        public T Value { get; }
        public string TypeName => GetType().Name.Replace("GH_", "");

        public bool CastTo<Q>(out Q target)
        {
            // CastTo succeeds here only when the value already is a Q. Grasshopper's own number
            // and text goo also convert between types, for example a number to an integer, which
            // this stub never does.
            bool ok = Value is Q;
            target = ok ? (Q)(object)Value : default(Q);
            return ok;
        }

        public override string ToString() => Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Value?.ToString();

        /// <summary>The goo that Grasshopper puts a plain value in.</summary>
        internal static IGH_Goo Wrap(object value)
        {
            switch (value)
            {
                case IGH_Goo goo: return goo;
                case string s: return new GH_String(s);
                case int i: return new GH_Integer(i);
                case double d: return new GH_Number(d);
                case Point3d p: return new GH_Point(p);
                case Point p: return new GH_Point(p.Location);
                case Line l: return new GH_Line(l);
                case Curve c: return new GH_Curve(c);
                case Brep b: return new GH_Brep(b);
                case Mesh m: return new GH_Mesh(m);
                case Box b: return new GH_Box(b);
                case Circle c: return new GH_Circle(c);
                case Arc a: return new GH_Arc(a);
                case Rectangle3d r: return new GH_Rectangle(r);
                case Color c: return new GH_Colour(c);
                default: return new GH_ObjectWrapper(value);
            }
        }
    }

    /// <summary>Geometric goo; its bounding box is that of the shape its value stands for.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        private readonly Func<T, GeometryBase> shape;
        protected GH_GeometricGoo(T value, Func<T, GeometryBase> shape) : base(value) { this.shape = shape; }
        /// <summary>
        /// The box here comes from the stored points. For an arc it spans only the start, middle
        /// and end, so it can be smaller than the box Grasshopper would measure around the whole
        /// arc.
        /// </summary>
        public BoundingBox Boundingbox => shape(Value).Bounds;
    }

    public class GH_Curve : GH_GeometricGoo<Curve> { internal GH_Curve(Curve value) : base(value, v => v) { } }
    public class GH_Brep : GH_GeometricGoo<Brep> { internal GH_Brep(Brep value) : base(value, v => v) { } }
    public class GH_Surface : GH_GeometricGoo<Brep> { internal GH_Surface(Brep value) : base(value, v => v) { } }
    public class GH_Mesh : GH_GeometricGoo<Mesh> { internal GH_Mesh(Mesh value) : base(value, v => v) { } }
    public class GH_Point : GH_GeometricGoo<Point3d> { internal GH_Point(Point3d value) : base(value, v => new Point(v)) { } }
    public class GH_Box : GH_GeometricGoo<Box> { internal GH_Box(Box value) : base(value, v => v.ToBrep()) { } }
    public class GH_Circle : GH_GeometricGoo<Circle> { internal GH_Circle(Circle value) : base(value, v => v.ToNurbsCurve()) { } }
    public class GH_Arc : GH_GeometricGoo<Arc> { internal GH_Arc(Arc value) : base(value, v => v.ToNurbsCurve()) { } }
    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d> { internal GH_Rectangle(Rectangle3d value) : base(value, v => v.ToNurbsCurve()) { } }
    public class GH_Line : GH_GeometricGoo<Line> { internal GH_Line(Line value) : base(value, v => v.ToNurbsCurve()) { } }

    public class GH_Colour : GH_Goo<Color> { internal GH_Colour(Color value) : base(value) { } }
    public class GH_Integer : GH_Goo<int> { internal GH_Integer(int value) : base(value) { } }
    public class GH_String : GH_Goo<string> { internal GH_String(string value) : base(value) { } }
    public class GH_Number : GH_Goo<double> { internal GH_Number(double value) : base(value) { } }

    /// <summary>Any other value, as Grasshopper carries it.</summary>
    internal class GH_ObjectWrapper : GH_Goo<object> { internal GH_ObjectWrapper(object value) : base(value) { } }
}
