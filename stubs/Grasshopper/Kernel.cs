// Stand-in for Rhino/Grasshopper: the Grasshopper kernel a plug-in builds on (components, their
// params and data access) and the host's side of it: casting what is fed into an input, and the
// solve, once per item as Grasshopper does it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    /// <summary>
    /// Grasshopper's GH_RuntimeMessageLevel also has a Blank level, which this stub lacks.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Error, Warning, Remark }
    /// <summary>
    /// Grasshopper's GH_Exposure has further levels, such as secondary, tertiary and obscure; this
    /// stub has only primary and hidden.
    /// </summary>
    public enum GH_Exposure { primary, hidden }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
    }

    public interface IGH_Param
    {
        string NickName { get; set; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IGH_Structure VolatileData { get; }
        /// <summary>The host's side: feeds one value into the param, cast to its kind.</summary>
        void AddVolatileData(GH_Path path, int index, object data);
    }

    /// <summary>What the solve reads of a param, whatever its goo type.</summary>
    internal interface IHostParam
    {
        IGH_Structure Effective();
        List<IGH_Goo> Items();
        void Clear();
    }

    /// <summary>A param holding goo of type T; what is fed in is cast to T.</summary>
    public class GH_Param<T> : IGH_Param, IHostParam where T : class, IGH_Goo
    {
        private readonly Func<object, T> cast;
        internal GH_Param(Func<object, T> cast) { this.cast = cast; }

        public string NickName { get; set; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        internal GH_Structure<T> Data { get; private set; } = new GH_Structure<T>();
        internal T Default { get; set; }
        public IGH_Structure VolatileData => Data;

        public void AddVolatileData(GH_Path path, int index, object data) => Data.Insert(cast(data), path, index);

        void IHostParam.Clear() => Data = new GH_Structure<T>();

        IGH_Structure IHostParam.Effective() => Effective();

        /// <summary>The data the solve sees: what was fed in, else the default value.</summary>
        private GH_Structure<T> Effective()
        {
            if (Data.DataCount > 0 || Default == null) return Data;
            var tree = new GH_Structure<T>();
            tree.Append(Default, new GH_Path(0));
            return tree;
        }

        List<IGH_Goo> IHostParam.Items() => Effective().Branches.SelectMany(b => b).Cast<IGH_Goo>().ToList();
    }

    /// <summary>How Grasshopper's params cast a value fed into an input of each kind.</summary>
    internal static class Cast
    {
        internal static T ByKind<T>(object data, Func<string, IGH_Goo> fromText) where T : class, IGH_Goo
        {
            var goo = data is string s ? fromText(s) : GH_Goo<object>.Wrap(data);
            return goo as T ?? throw new InvalidCastException($"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
        }

        private static double[] Numbers(string text) =>
            text.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();

        private static Point3d Point(double[] v, int at) => new Point3d(v[at], v[at + 1], v[at + 2]);

        /// <summary>Text of 3 numbers is a point, of 6 a line.</summary>
        internal static IGH_Goo Geometry(string text)
        {
            var v = Numbers(text);
            if (v.Length == 3) return new GH_Point(Point(v, 0));
            if (v.Length == 6) return new GH_Line(new Line(Point(v, 0), Point(v, 3)));
            throw new FormatException($"Data conversion failed from Text to Geometry: '{text}'");
        }

        /// <summary>
        /// In this stub, text that parses as an integer becomes a GH_Integer. Grasshopper's generic
        /// param keeps such text as a GH_String.
        /// </summary>
        internal static IGH_Goo Generic(string text) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? (IGH_Goo)new GH_Integer(i) : new GH_String(text);
    }

    public abstract class GH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel level, string text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        /// <summary>
        /// The description argument is not kept here, whereas Grasshopper's GH_Component exposes it
        /// as Description.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        public abstract Guid ComponentGuid { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            messages.Where(m => m.level == level).Select(m => m.text).ToList();

        /// <summary>Solves as Grasshopper does: once per item of the longest item input (a shorter
        /// one repeats its last item); an exception out of the solve becomes an Error message.</summary>
        public void ComputeData()
        {
            messages.Clear();
            foreach (IHostParam output in Params.Output) output.Clear();
            // Item inputs are flattened across all their branches, so paths play no part in
            // matching here. Grasshopper matches items branch by branch.
            int iterations = Params.Input.Where(p => p.Access == GH_ParamAccess.item)
                .Select(p => ((IHostParam)p).Items().Count).DefaultIfEmpty(1).Max();
            // This runs once even when every item input holds nothing. Grasshopper skips the solve
            // for an empty non-optional input and adds a warning that the input failed to collect
            // data.
            for (int i = 0; i < Math.Max(1, iterations); i++)
            {
                try
                {
                    SolveInstance(new GH_DataAccess(this, i));
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, (e.InnerException ?? e).Message);
                    return;
                }
            }
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> list;
            private readonly bool outputs;
            internal GH_ParamManager(List<IGH_Param> list, bool outputs) { this.list = list; this.outputs = outputs; }

            public int ParamCount => list.Count;
            public IGH_Param this[int index] => list[index];

            /// <summary>
            /// On the output side every Add method here makes the same untyped goo param. In
            /// Grasshopper an output keeps the kind its method names.
            /// </summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<GH_String>(d, s => new GH_String(s)));

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<GH_Integer>(d, s => new GH_Integer(int.Parse(s, CultureInfo.InvariantCulture))));

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue)
            {
                int index = AddIntegerParameter(name, nickname, description, access);
                if (list[index] is GH_Param<GH_Integer> param) param.Default = new GH_Integer(defaultValue);
                return index;
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<GH_Number>(d, s => new GH_Number(double.Parse(s, CultureInfo.InvariantCulture))));

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<GH_Point>(d, Cast.Geometry));

            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<GH_Line>(d, Cast.Geometry));

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<IGH_GeometricGoo>(d, Cast.Geometry));

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<GH_Curve>(d, Cast.Geometry));

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(name, nickname, description, access, d => Cast.ByKind<IGH_Goo>(d, Cast.Generic));

            /// <summary>
            /// Name and description are dropped here; Grasshopper sets both on the param.
            /// </summary>
            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.NickName = nickname;
                parameter.Access = access;
                list.Add(parameter);
                return list.Count - 1;
            }

            /// <summary>An input casts to its kind; an output holds whatever goo the solve sets.</summary>
            private int Add<T>(string name, string nickname, string description, GH_ParamAccess access, Func<object, T> cast)
                where T : class, IGH_Goo =>
                AddParameter(outputs ? (IGH_Param)new GH_Param<IGH_Goo>(GH_Goo<object>.Wrap) : new GH_Param<T>(cast),
                    name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> list) : base(list, false) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> list) : base(list, true) { }
        }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>One solve's view of the params: iteration i reads item i of each item input.</summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;
        private readonly int iteration;
        internal GH_DataAccess(GH_Component component, int iteration) { this.component = component; this.iteration = iteration; }

        private IHostParam Input(int index) => (IHostParam)component.Params.Input[index];
        private GH_Param<IGH_Goo> Output(int index) => (GH_Param<IGH_Goo>)component.Params.Output[index];

        private static bool As<T>(IGH_Goo goo, out T value)
        {
            if (goo is T t) { value = t; return true; }
            if (goo != null) return goo.CastTo(out value);
            value = default(T);
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            List<IGH_Goo> items = Input(index).Items();
            if (items.Count == 0 || !As(items[Math.Min(iteration, items.Count - 1)], out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            List<IGH_Goo> items = Input(index).Items();
            foreach (var goo in items)
                if (As(goo, out T value)) list.Add(value);
            return items.Count > 0;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            var param = component.Params.Input[index];
            var data = Input(index).Effective();
            tree = new GH_Structure<T>();
            foreach (var path in data.Paths)
                foreach (IGH_Goo goo in data.get_Branch(path))
                    if (As(goo, out T value)) tree.Append(value, path);
            return data.DataCount > 0 || param.Optional;
        }

        public bool SetData(int index, object data)
        {
            // Each iteration's result goes on its own branch {i} here. In Grasshopper, inputs on a
            // single branch gather the results of all iterations into one list: three items fed on
            // {0} give a three-item list on {0}.
            Output(index).Data.Append(GH_Goo<object>.Wrap(data), new GH_Path(iteration));
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            foreach (var item in data) SetData(index, item);
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            foreach (var path in tree.Paths)
                foreach (var item in tree.get_Branch(path))
                    Output(index).Data.Append(GH_Goo<object>.Wrap(item), path);
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A param of any goo; text that parses as an integer becomes an integer.</summary>
    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject() : base(d => Cast.ByKind<IGH_Goo>(d, Cast.Generic)) { }
    }
}
