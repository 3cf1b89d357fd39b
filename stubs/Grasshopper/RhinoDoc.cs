// Stand-in for Rhino/Grasshopper: a headless Rhino document with its tables. It writes no real DWG:
// WriteFile stores the document (line types, layers, block definitions, objects) in a plain binary
// file of its own, whatever the extension, and Import reads such a file back into a document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc : IDisposable
    {
        private const string FileMark = "Rhino stand-in document 1";

        private RhinoDoc() { Objects = new ObjectTable(this); }

        /// <summary>
        /// The template name is ignored and the document starts with empty tables, while Rhino
        /// loads the named template into the new document.
        /// </summary>
        public static RhinoDoc CreateHeadless(string templateFileName) => new RhinoDoc();

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; } = new LayerTable();
        public LinetypeTable Linetypes { get; } = new LinetypeTable();
        public InstanceDefinitionTable InstanceDefinitions { get; } = new InstanceDefinitionTable();

        /// <summary>
        /// Only WriteSelectedObjectsOnly is read here. SuppressDialogBoxes and WriteGeometryOnly
        /// have no effect, unlike in Rhino.
        /// </summary>
        public bool WriteFile(string path, FileWriteOptions options)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(FileMark);
                w.Write(Linetypes.Count);
                foreach (var (name, pattern) in Linetypes.Items)
                {
                    w.Write(name);
                    WriteDoubles(w, pattern);
                }
                w.Write(Layers.Count);
                foreach (var layer in Layers.Items)
                {
                    w.Write(layer.Name ?? "");
                    w.Write(layer.Color.ToArgb());
                    w.Write(layer.LinetypeIndex);
                    w.Write(layer.PlotWeight);
                    w.Write(layer.IsVisible);
                    w.Write(layer.IsLocked);
                }
                w.Write(InstanceDefinitions.Count);
                foreach (var def in InstanceDefinitions.Items)
                {
                    w.Write(def.Name);
                    w.Write(def.Description ?? "");
                    WritePoints(w, new[] { def.BasePoint });
                    w.Write(def.Geometries.Count);
                    for (int i = 0; i < def.Geometries.Count; i++)
                    {
                        WriteAttributes(w, def.Attributes[i]);
                        WriteGeometry(w, def.Geometries[i]);
                    }
                }
                var objects = Objects.Where(o => !options.WriteSelectedObjectsOnly || o.IsSelected).ToList();
                w.Write(objects.Count);
                foreach (var obj in objects)
                {
                    WriteAttributes(w, obj.Attributes);
                    w.Write(obj.InstanceDefinitionIndex);
                    var offset = obj.InstanceTransform.Offset;
                    WriteDoubles(w, new[] { offset.X, offset.Y, offset.Z });
                    if (obj.InstanceDefinitionIndex < 0) WriteGeometry(w, obj.Geometry);
                }
            }
            return true;
        }

        /// <summary>Appends the layers, line types, block definitions and objects of a file that
        /// WriteFile made; indices into the tables are remapped. False for any other file.</summary>
        public bool Import(string path)
        {
            try
            {
                using (var r = new BinaryReader(File.OpenRead(path)))
                {
                    if (r.ReadString() != FileMark) return false;
                    int linetypeBase = Linetypes.Count, layerBase = Layers.Count, defBase = InstanceDefinitions.Count;
                    var linetypes = Repeat(r, () => (r.ReadString(), ReadDoubles(r)));
                    var layers = Repeat(r, () => new Layer
                    {
                        Name = r.ReadString(),
                        Color = Color.FromArgb(r.ReadInt32()),
                        LinetypeIndex = Remap(r.ReadInt32(), linetypeBase),
                        PlotWeight = r.ReadDouble(),
                        IsVisible = r.ReadBoolean(),
                        IsLocked = r.ReadBoolean()
                    });
                    var defs = Repeat(r, () =>
                    {
                        string name = r.ReadString(), description = r.ReadString();
                        var basePoint = ReadPoints(r)[0];
                        var parts = Repeat(r, () => (attributes: ReadAttributes(r, layerBase), geometry: ReadGeometry(r)));
                        return new InstanceDefinition(name, description, basePoint, parts.Select(p => p.geometry).ToList(), parts.Select(p => p.attributes).ToList());
                    });
                    var objects = Repeat(r, () =>
                    {
                        var attributes = ReadAttributes(r, layerBase);
                        int defIndex = Remap(r.ReadInt32(), defBase);
                        var offset = ReadDoubles(r);
                        var transform = Transform.Translation(new Vector3d(offset[0], offset[1], offset[2]));
                        return (attributes, defIndex, transform, geometry: defIndex < 0 ? ReadGeometry(r) : null);
                    });
                    linetypes.ForEach(l => Linetypes.Add(l.Item1, l.Item2));
                    layers.ForEach(l => Layers.Add(l));
                    defs.ForEach(d => InstanceDefinitions.Items.Add(d));
                    foreach (var o in objects)
                    {
                        if (o.defIndex < 0) Objects.Add(o.geometry, o.attributes);
                        else Objects.AddInstanceObject(o.defIndex, o.transform, o.attributes);
                    }
                    return true;
                }
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// This frees nothing in the stub, whereas Rhino's headless document releases its native
        /// document on Dispose.
        /// </summary>
        public void Dispose() { }

        private static int Remap(int index, int offset) => index < 0 ? index : index + offset;

        private static void WriteAttributes(BinaryWriter w, ObjectAttributes a)
        {
            w.Write(a.LayerIndex);
            w.Write((int)a.ColorSource);
            w.Write((int)a.LinetypeSource);
            w.Write((int)a.PlotWeightSource);
            w.Write(a.PlotWeight);
        }

        private static ObjectAttributes ReadAttributes(BinaryReader r, int layerBase) => new ObjectAttributes
        {
            LayerIndex = Remap(r.ReadInt32(), layerBase),
            ColorSource = (ObjectColorSource)r.ReadInt32(),
            LinetypeSource = (ObjectLinetypeSource)r.ReadInt32(),
            PlotWeightSource = (ObjectPlotWeightSource)r.ReadInt32(),
            PlotWeight = r.ReadDouble()
        };

        private static List<T> Repeat<T>(BinaryReader r, Func<T> read)
        {
            int count = r.ReadInt32();
            if (count < 0 || count > r.BaseStream.Length) throw new IOException("Bad count");
            var items = new List<T>();
            for (int i = 0; i < count; i++) items.Add(read());
            return items;
        }

        private static void WriteDoubles(BinaryWriter w, IEnumerable<double> values)
        {
            var list = values.ToList();
            w.Write(list.Count);
            list.ForEach(w.Write);
        }

        private static double[] ReadDoubles(BinaryReader r) => Repeat(r, r.ReadDouble).ToArray();

        private static void WritePoints(BinaryWriter w, IEnumerable<Point3d> points) =>
            WriteDoubles(w, points.SelectMany(p => new[] { p.X, p.Y, p.Z }));

        private static List<Point3d> ReadPoints(BinaryReader r)
        {
            var v = ReadDoubles(r);
            return Enumerable.Range(0, v.Length / 3).Select(i => new Point3d(v[3 * i], v[3 * i + 1], v[3 * i + 2])).ToList();
        }

        private static void WriteGeometry(BinaryWriter w, GeometryBase geometry)
        {
            w.Write(geometry.GetType().Name);
            WritePoints(w, geometry.Points);
        }

        private static GeometryBase ReadGeometry(BinaryReader r) => GeometryBase.Create(r.ReadString(), ReadPoints(r));
    }
}

namespace Rhino.Display
{
    /// <summary>Empty: the plug-in imports Rhino.Display and uses nothing in it; this class is here
    /// only so that the import resolves.</summary>
    public class DisplayNamespaceAnchor { }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public bool SuppressDialogBoxes { get; set; }
        public bool WriteGeometryOnly { get; set; }
        public bool WriteSelectedObjectsOnly { get; set; }
    }
}

namespace Rhino.DocObjects
{
    /// <summary>
    /// Rhino's enum also has ColorFromMaterial and ColorFromParent, which this stub lacks.
    /// </summary>
    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1 }
    public enum ObjectLinetypeSource { LinetypeFromLayer = 0, LinetypeFromObject = 1 }
    public enum ObjectPlotWeightSource { PlotWeightFromLayer = 0, PlotWeightFromObject = 1 }

    public class Layer
    {
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        public Color Color { get; set; } = Color.Black;
        public int LinetypeIndex { get; set; } = -1;
        public double PlotWeight { get; set; }
    }

    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; }
        public ObjectLinetypeSource LinetypeSource { get; set; }
        public ObjectPlotWeightSource PlotWeightSource { get; set; }
        public double PlotWeight { get; set; }
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes, int definitionIndex, Transform transform)
        {
            Geometry = geometry;
            Attributes = attributes;
            InstanceDefinitionIndex = definitionIndex;
            InstanceTransform = transform;
        }
        /// <summary>
        /// Id is internal here, but Rhino's RhinoObject.Id is public.
        /// </summary>
        internal Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        internal int InstanceDefinitionIndex { get; }
        internal Transform InstanceTransform { get; }
        internal bool IsSelected { get; set; }
    }

    public class InstanceDefinition
    {
        internal InstanceDefinition(string name, string description, Point3d basePoint, List<GeometryBase> geometries, List<ObjectAttributes> attributes)
        {
            Name = name;
            Description = description;
            BasePoint = basePoint;
            Geometries = geometries;
            Attributes = attributes;
        }
        /// <summary>
        /// Name and Description are internal here but public in Rhino's InstanceDefinition.
        /// </summary>
        internal string Name { get; }
        internal string Description { get; }
        internal Point3d BasePoint { get; }
        internal List<GeometryBase> Geometries { get; }
        internal List<ObjectAttributes> Attributes { get; }

        /// <summary>The definition's parts, each with the attributes it was defined with.</summary>
        public RhinoObject[] GetObjects() =>
            Geometries.Zip(Attributes, (g, a) => new RhinoObject(g, a, -1, default(Transform))).ToArray();
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoObject> objects = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { this.doc = doc; }

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes) =>
            Add(new RhinoObject(geometry, attributes ?? new ObjectAttributes(), -1, default(Transform)));

        /// <summary>Guid.Empty when no block definition has that index.</summary>
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            if (instanceDefinitionIndex < 0 || instanceDefinitionIndex >= doc.InstanceDefinitions.Count) return Guid.Empty;
            var def = doc.InstanceDefinitions.Items[instanceDefinitionIndex];
            var toOrigin = Transform.Translation(Point3d.Origin - def.BasePoint);
            var placed = def.Geometries.SelectMany(g => g.Points).Select(p => instanceXform.Apply(toOrigin.Apply(p)));
            return Add(new RhinoObject(new InstanceReferenceGeometry(placed), attributes ?? new ObjectAttributes(), instanceDefinitionIndex, instanceXform));
        }

        private Guid Add(RhinoObject obj)
        {
            objects.Add(obj);
            return obj.Id;
        }

        public void UnselectAll() => objects.ForEach(o => o.IsSelected = false);

        public bool Select(Guid objectId)
        {
            var obj = objects.FirstOrDefault(o => o.Id == objectId);
            if (obj != null) obj.IsSelected = true;
            return obj != null;
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => objects.Where(o => o.IsSelected).ToList();

        public bool Delete(Guid objectId, bool quiet) => objects.RemoveAll(o => o.Id == objectId) > 0;

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable
    {
        private readonly List<Layer> layers = new List<Layer>();
        internal int Count => layers.Count;
        internal IEnumerable<Layer> Items => layers;
        public Layer this[int index] => layers[index];

        /// <summary>
        /// This accepts any layer, even one whose name is already in use. Rhino's LayerTable.Add
        /// returns -1 when the name is taken.
        /// </summary>
        public int Add(Layer layer)
        {
            layers.Add(layer);
            return layers.Count - 1;
        }
    }

    public class LinetypeTable
    {
        internal List<(string name, double[] pattern)> Items { get; } = new List<(string, double[])>();
        internal int Count => Items.Count;

        public int Find(string name, bool ignoreDeletedLinetypes) =>
            Items.FindIndex(l => string.Equals(l.name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Positive segment lengths are drawn, negative ones are gaps.</summary>
        public int Add(string name, IEnumerable<double> segmentLengths)
        {
            // There is no check for a name already in use here; Rhino's Add returns -1 in that
            // case.
            Items.Add((name, segmentLengths.ToArray()));
            return Items.Count - 1;
        }
    }

    public class InstanceDefinitionTable
    {
        internal List<InstanceDefinition> Items { get; } = new List<InstanceDefinition>();
        internal int Count => Items.Count;
        public InstanceDefinition this[int index] => Items[index];

        /// <summary>-1 for a name in use or no geometry. Parts without attributes go on layer 0.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes = null)
        {
            var list = geometry.ToList();
            if (list.Count == 0 || Items.Any(d => d.Name == name)) return -1;
            var given = attributes?.ToList() ?? new List<ObjectAttributes>();
            Items.Add(new InstanceDefinition(name, description, basePoint, list,
                list.Select((g, i) => i < given.Count ? given[i] : new ObjectAttributes()).ToList()));
            return Items.Count - 1;
        }
    }
}
