/*
 * Builds a DWG file from Grasshopper geometry. Each supported goo type is converted to Rhino
 * geometry and added to a headless Rhino document on a named layer whose color comes from an
 * AutoCAD Color Index. The document is then written to a temp .dwg file, and the file is output as
 * Base64 together with a fixed color legend. The layer and color lists are optional: an empty one
 * gets a single default, and a short one is repeated to match the geometry count. A layer is
 * created the first time its name appears and takes the color entry of that geometry. Later
 * geometries on the same layer reuse it, whatever their own color entry is.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.DocObjects;
using System.IO;
using System.Drawing;

namespace WelveVel
{
    /// <summary>
    /// Deprecated component to export Grasshopper geometry to DWG.
    /// </summary>
    public class CreateDwgComponent_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while saved definitions that
        /// contain it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public CreateDwgComponent_OBSOLETE()
          : base("Geometries to DWG", "GeomsToDwg", "Create a DWG file from Grasshopper geometries with custom layers and colors", "SelnoLor", "Exports")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geoms", "G", "List of Geometries to be converted", GH_ParamAccess.list);
            pManager.AddTextParameter("Layers", "L", "List of associated layers", GH_ParamAccess.list);
            pManager.AddIntegerParameter("ACI Colors", "C", "List of AutoCAD Color Index numbers (1-255)", GH_ParamAccess.list);

            // Only geometries are required; layers and colors fall back to the defaults in
            // SolveInstance.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("DWG", "DWG", "DWG file as a base64 encoded string", GH_ParamAccess.item);
            pManager.AddTextParameter("ColorInfo", "I", "Color mapping information", GH_ParamAccess.item);
        }

        /// <summary>
        /// Fixed legend text that does not depend on the inputs; it is output on every successful
        /// export.
        /// </summary>
        private string GetColorInfo()
        {
            return "AutoCAD Standard Colors:\r\n" +
                   "1 = Red\r\n" +
                   "2 = Yellow\r\n" +
                   "3 = Green\r\n" +
                   "4 = Cyan\r\n" +
                   "5 = Blue\r\n" +
                   "6 = Magenta\r\n" +
                   "7 = White/Black\r\n" +
                   "8 = Dark Grey\r\n" +
                   "9 = Light Grey\r\n" +
                   "...\r\n" +
                   "Les indices 1-255 sont disponibles";
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> geoms = new List<IGH_GeometricGoo>();
            List<string> layerNames = new List<string>();
            List<int> colorIndexes = new List<int>();

            // Without geometry there is nothing to export, so the solve ends with no outputs.
            if (!DA.GetDataList(0, geoms))
                return;

            DA.GetDataList(1, layerNames);
            DA.GetDataList(2, colorIndexes);

            if (layerNames.Count == 0)
            {
                layerNames.Add("Default");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Using default layer name.");
            }

            if (colorIndexes.Count == 0)
            {
                colorIndexes.Add(7); // Blanc/Noir par défaut
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Using default color index (7 = White/Black).");
            }

            // Vérification des valeurs de couleur
            foreach (int colorIndex in colorIndexes)
            {
                // One index outside 0–255 aborts the whole solve before any document is created.
                if (colorIndex < 0 || colorIndex > 255)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Color index {colorIndex} is invalid. Must be between 0 and 255.");
                    return;
                }
            }

            // Create a headless RhinoDoc
            using var headlessDoc = RhinoDoc.CreateHeadless(null);

            // Add geometries with layers and colors
            var geometryHandlers = new Dictionary<Type, Func<IGH_GeometricGoo, GeometryBase>>
        {
            { typeof(GH_Curve), goo => ((GH_Curve)goo).Value },
            { typeof(GH_Brep), goo => ((GH_Brep)goo).Value },
            { typeof(GH_Surface), goo => ((GH_Surface)goo).Value },
            { typeof(GH_Mesh), goo => ((GH_Mesh)goo).Value },
            { typeof(GH_Point), goo => new Rhino.Geometry.Point(((GH_Point)goo).Value) },
            { typeof(GH_Box), goo => ((GH_Box)goo).Value.ToBrep() },
            { typeof(GH_Circle), goo => ((GH_Circle)goo).Value.ToNurbsCurve() },
            { typeof(GH_Arc), goo => ((GH_Arc)goo).Value.ToNurbsCurve() },
            { typeof(GH_Rectangle), goo => ((GH_Rectangle)goo).Value.ToNurbsCurve() }
        };

            // Shorter lists repeat their given entries in order. For example, layers ["A","B"] with
            // four geometries becomes ["A","B","A","B"].
            int givenLayers = layerNames.Count, givenColors = colorIndexes.Count;
            // givenLayers is at least 1 because of the default above, so the modulo never divides
            // by zero. Lists longer than the geometry list are left as they are, and their extra
            // entries are never read.
            while (layerNames.Count < geoms.Count)
            {
                layerNames.Add(layerNames[layerNames.Count % givenLayers]);
            }

            // Colors repeat the same way, for example [1] with three geometries becomes [1,1,1].
            while (colorIndexes.Count < geoms.Count)
            {
                colorIndexes.Add(colorIndexes[colorIndexes.Count % givenColors]);
            }

            Dictionary<string, int> layerIndices = new Dictionary<string, int>();

            for (int i = 0; i < geoms.Count; i++)
            {
                var geom = geoms[i];
                // The lookup matches the exact runtime type, so a goo subclass of a listed type is
                // reported as unsupported and skipped.
                if (!geometryHandlers.ContainsKey(geom.GetType()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Unsupported geometry type: {geom.TypeName}");
                    continue;
                }

                // A handler that yields null makes the geometry drop out silently, with no
                // warning.
                var rhinoGeom = geometryHandlers[geom.GetType()](geom);
                if (rhinoGeom != null)
                {
                    string layerName = layerNames[i];
                    int layerIndex;

                    // Names are compared with the default case-sensitive string comparer, so "A"
                    // and "a" become two separate layers.
                    if (!layerIndices.ContainsKey(layerName))
                    {
                        Layer newLayer = new Layer
                        {
                            Name = layerName,
                            IsVisible = true,
                            IsLocked = false,
                            Color = Color.Black
                        };

                        // Add returns the new layer's table index. The color is then set on that
                        // table entry, replacing the black given in the template, using
                        // CreateDwgWithBlocksComponent.GetAutoCADColor on this geometry's color
                        // entry.
                        layerIndex = headlessDoc.Layers.Add(newLayer);
                        headlessDoc.Layers[layerIndex].Color = CreateDwgWithBlocksComponent.GetAutoCADColor(colorIndexes[i]);
                        layerIndices[layerName] = layerIndex;

                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                            $"Created layer '{layerName}' with color index {colorIndexes[i]}");
                    }
                    else
                    {
                        layerIndex = layerIndices[layerName];
                    }

                    // ColorFromLayer makes each exported entity's color follow its layer rather
                    // than carry its own.
                    var attributes = new ObjectAttributes
                    {
                        LayerIndex = layerIndex,
                        ColorSource = ObjectColorSource.ColorFromLayer
                    };
                    headlessDoc.Objects.Add(rhinoGeom, attributes);
                }
            }

            // The .dwg extension makes WriteFile choose the DWG writer, and the GUID keeps each
            // run's temp file separate.
            string tempPath = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid()}.dwg");
            var writeOptions = new FileWriteOptions();
            // Without this, the export could stop for an options dialog during a solve.
            writeOptions.SuppressDialogBoxes = true;

            if (!headlessDoc.WriteFile(tempPath, writeOptions))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to export DWG file");
                return;
            }

            // The whole file is read into memory. Base64 turns every 3 bytes into 4 characters, so
            // a 300 KB file becomes about 400 KB of text.
            string base64 = Convert.ToBase64String(File.ReadAllBytes(tempPath));

            DA.SetData(0, base64);
            DA.SetData(1, GetColorInfo());

            // Deletion happens after the outputs are set, so if it fails there is only a warning
            // and the outputs stand.
            try
            {
                File.Delete(tempPath);
            }
            catch
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not delete temporary file");
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.btb_dwg;

        public override Guid ComponentGuid
        {
            get { return new Guid("be3642be-fb0a-4390-a443-174e2cb10045"); }
        }
    }
}
