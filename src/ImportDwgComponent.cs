/*
 * Turns a Base64 string back into DWG bytes, writes them to a uniquely named temp file, and
 * imports that file into a headless Rhino document. It then walks the document's objects and
 * outputs their geometry, with each curve converted to NURBS and other types passed through
 * unchanged. A second list gets the name of each object's layer, and each entry is appended right
 * after its geometry. The temp file is deleted straight after the import, whether or not the
 * import succeeded. An error for a single object becomes a warning and that object is skipped. Any
 * other failure, such as invalid Base64 text, becomes an error message.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.IO;
using System.Linq;

/// <summary>
/// Component to import a DWG file from a Base64-encoded string into Rhino/Grasshopper.
/// </summary>
public class ImportDwgComponent : GH_Component
{
    /// <summary>
    /// Registers under the "SelnoLor" tab and the "Imports" panel. The display strings can change,
    /// but saved definitions match on ComponentGuid.
    /// </summary>
    public ImportDwgComponent()
        : base("Import DWG", "DwgToGeoms", "Decode a Base64 DWG string and import its geometries into Rhino.", "SelnoLor", "Imports")
    {
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddTextParameter(
            "Encoded DWG",
            "DWG",
            "Base64 encoded string of a DWG file.",
            GH_ParamAccess.item
        );
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGeometryParameter(
            "Geometries",
            "G",
            "List of geometries imported from the DWG file.",
            GH_ParamAccess.list
        );
        pManager.AddTextParameter(
            "Layers",
            "L",
            "List of layer names corresponding to the geometries.",
            GH_ParamAccess.list
        );
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        string encodedDwg = null;
        // With no input data the component returns with no message and no outputs.
        if (!DA.GetData(0, ref encodedDwg)) return;

        try
        {
            // Decode Base64 to byte array
            byte[] dwgBytes = Convert.FromBase64String(encodedDwg);

            // Write to a temporary .dwg file
            string tempPath = Path.Combine(Path.GetTempPath(), string.Format("{0}.dwg", Guid.NewGuid()));
            // Import reads from a file path, so the bytes must first go to disk. The GUID name,
            // such as "<temp>/<guid>.dwg", keeps runs from overwriting each other, and the .dwg
            // extension tells Import which format to read.
            File.WriteAllBytes(tempPath, dwgBytes);

            // Create a headless RhinoDoc and import the DWG
            using var rhinoDoc = RhinoDoc.CreateHeadless(null);
            bool success = rhinoDoc.Import(tempPath);
            // The file is deleted before success is checked so it is not left behind on a failed
            // import. Errors while deleting are ignored.
            try { File.Delete(tempPath); } catch { }
            if (!success)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to import the DWG file.");
                return;
            }

            // Gather geometries
            var geometries = new List<GeometryBase>();
            var layers = new List<string>();

            // Each object is processed inside its own try, so one failing object costs only that
            // object, not the whole output.
            foreach (var obj in rhinoDoc.Objects)
            {
                try
                {
                    var geom = obj.Geometry;
                    if (geom != null)
                    {
                        // Special handling for curves
                        if (geom is Curve curve)
                        {
                            geometries.Add(curve.ToNurbsCurve());
                        }
                        else
                        {
                            geometries.Add(geom);
                        }

                        // The layer is looked up by the index stored in the object's attributes,
                        // in the same headless document.
                        layers.Add(rhinoDoc.Layers[obj.Attributes.LayerIndex].Name);
                    }
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                        $"Failed to process geometry: {ex.Message}");
                    continue;
                }
            }

            // Clean up the headless RhinoDoc
            rhinoDoc.Dispose();

            // Output results
            DA.SetDataList(0, geometries);
            DA.SetDataList(1, layers);
        }
        catch (Exception ex)
        {
            // Also catches the FormatException that Convert.FromBase64String throws for text that
            // is not valid Base64.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error: {ex.Message}");
        }
    }

    protected override System.Drawing.Bitmap Icon => WelveVel.Properties.Resources.btb_dwg;

    public override Guid ComponentGuid
    {
        get { return new Guid("43dfd203-318a-431c-8dfd-297c91e55fa3"); }
    }
}
