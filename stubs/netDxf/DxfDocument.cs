// Stand-in for netDxf, which no registry here serves: a document of lines that Save writes as a real
// ASCII DXF (HEADER with $ACADVER, ENTITIES with one LINE each, EOF). Only what the plug-in calls.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using netDxf.Entities;
using netDxf.Header;

namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        internal double X { get; }
        internal double Y { get; }
    }

    public class DxfDocument
    {
        public List<Line> Entities { get; } = new List<Line>();

        public void Save(Stream stream)
        {
            var text = new StringBuilder();
            void Pair(int code, object value) =>
                text.Append(code.ToString().PadLeft(3)).Append('\n').Append(string.Format(CultureInfo.InvariantCulture, "{0}", value)).Append('\n');
            Pair(0, "SECTION");
            Pair(2, "HEADER");
            Pair(9, "$ACADVER");
            Pair(1, "AC1009"); // AutoCAD R12
            Pair(0, "ENDSEC");
            Pair(0, "SECTION");
            Pair(2, "ENTITIES");
            foreach (var line in Entities)
            {
                Pair(0, "LINE");
                Pair(8, "0");
                Pair(10, line.StartPoint.X);
                Pair(20, line.StartPoint.Y);
                Pair(30, 0.0);
                Pair(11, line.EndPoint.X);
                Pair(21, line.EndPoint.Y);
                Pair(31, 0.0);
            }
            Pair(0, "ENDSEC");
            Pair(0, "EOF");
            var bytes = Encoding.ASCII.GetBytes(text.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace netDxf.Entities
{
    public class Line
    {
        public Line(Vector2 startPoint, Vector2 endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        internal Vector2 StartPoint { get; }
        internal Vector2 EndPoint { get; }
    }
}

namespace netDxf.Header
{
    /// <summary>Empty: the plug-in imports netDxf.Header and uses nothing in it; this class is here
    /// only so that the import resolves.</summary>
    public class HeaderNamespaceAnchor { }
}
