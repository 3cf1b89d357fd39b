/*
 * Turns a list of Grasshopper lines into DXF text. Each line is flattened onto the XY plane and
 * added as a DXF line entity to a fresh netDxf document. The document is then saved into memory
 * and returned as a string on the single output, so nothing is written to disk.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using netDxf;
using netDxf.Header;

namespace WelveVel
{
    public class CreateDxfComponent : GH_Component
    {
        public CreateDxfComponent()
            : base("Create DXF from lines", "LinesToDxf",
                  "Create a DXF file from a list of lines.",
                  "SelnoLor", "Exports")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Lines", "L", "List of lines to be converted to DXF", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("DXF", "DXF", "DXF file as a base64 encoded string", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new document is built on every solve, so the output never carries entities from an
            // earlier run.
            DxfDocument doc = new DxfDocument();
            List<Line> lines = new List<Line>();

            // With no input data the method returns before setting any output.
            if (!DA.GetDataList(0, lines)) return;

            foreach (Line line in lines)
            {
                // Only X and Y are kept and Z is dropped, so a line from (0,0,5) to (3,4,9)
                // becomes (0,0) to (3,4) in the DXF.
                netDxf.Vector2 s = new netDxf.Vector2(line.From.X, line.From.Y);
                netDxf.Vector2 e = new netDxf.Vector2(line.To.X, line.To.Y);
                netDxf.Entities.Line dxfline = new netDxf.Entities.Line(s, e);
                
                doc.Entities.Add(dxfline);
            }

            using (MemoryStream stream = new MemoryStream())
            {
                doc.Save(stream);
                byte[] dxfBytes = stream.ToArray();
                // The bytes netDxf saved are decoded as UTF-8, and that text becomes the
                // component's output.
                string dxfString = System.Text.Encoding.UTF8.GetString(dxfBytes);
                DA.SetData(0, dxfString);
            }
        }
        protected override System.Drawing.Bitmap Icon =>
                  WelveVel.Properties.Resources.btb_dxf;

        public override Guid ComponentGuid
        {
            get { return new Guid("bbb19223-02a2-4fc5-83a4-fb33e0938716"); }
        }
    }
}
