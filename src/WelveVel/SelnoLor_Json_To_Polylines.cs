/*
 * Parses a JSON text of geometries, each holding a list of points, into closed Rhino polylines.
 * The input is first percent-unescaped and then deserialized into the nested private classes at
 * the end of the file. Each geometry's points become a polyline, which is closed by repeating its
 * first point when needed. Polylines that fail validation are dropped silently, while any
 * exception during parsing stops the solve with an error and no output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Newtonsoft.Json;
using static WelveVel.SelnoLor_Json_To_Polylines;
using static System.Net.Mime.MediaTypeNames;

namespace WelveVel
{
    public class SelnoLor_Json_To_Polylines : GH_Component
    {
        public SelnoLor_Json_To_Polylines()
            : base("JSON to Polylines", "J2P",
                  "Converts a JSON string to Rhino polylines",
                  "SelnoLor", "Geometry")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("JSON", "J", "JSON string containing geometries", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Polylines", "P", "Generated polylines", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string jsonStr = "";
            if (!DA.GetData(0, ref jsonStr))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to get input data");
                return;
            }

            if (string.IsNullOrWhiteSpace(jsonStr))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input JSON is empty");
                return;
            }

            // Echoes the full input text as a remark on the component.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Input received: {jsonStr}");

            List<PolylineCurve> polylines = new List<PolylineCurve>();

            try
            {
                // Percent-escapes are decoded before parsing, so text such as %7B%7D becomes {}.
                jsonStr = Uri.UnescapeDataString(jsonStr);
                // JSON properties map onto RootObject, Geometry and PointData. A missing
                // Geometries or Points list stays null, so the loops below throw and control
                // passes to the catch.
                var rootObject = JsonConvert.DeserializeObject<RootObject>(jsonStr);

                foreach (var geom in rootObject.Geometries)
                {
                    var pts = new List<Point3d>();

                    foreach (var p in geom.Points)
                    {
                        pts.Add(new Point3d(p.X, p.Y, p.Z));
                    }

                    // Closes the ring: points (0,0,0), (1,0,0), (1,1,0) gain a fourth point
                    // (0,0,0), while a list already ending on its first point is left as is. The
                    // comparison is exact, with no tolerance.
                    if (pts.Count > 0 && pts[0] != pts[pts.Count - 1])
                    {
                        pts.Add(pts[0]);
                    }

                    var polyline = new Polyline(pts);
                    // Polylines failing Rhino's validity check, such as one made from a single
                    // point, are skipped without a message.
                    if (polyline.IsValid)
                    {
                        polylines.Add(new PolylineCurve(polyline));
                    }

                }
            }
            catch (Exception ex)
            {
                // The message covers any exception in the block, including null lists, not only
                // malformed JSON text.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid JSON format: {ex.Message}");
                return;
            }

            // This is reached only when every geometry was processed; any failure above returns
            // before output is set.
            DA.SetDataList(0, polylines);
        }

        protected override System.Drawing.Bitmap Icon => WelveVel.Properties.Resources.selnolor;

        public override Guid ComponentGuid
        {
            get { return new Guid("c22e7b62-955e-462e-a5ac-5a8e581ed87c"); }
        }

        /// <summary>
        /// Top-level JSON shape: an object holding a Geometries array.
        /// </summary>
        private class RootObject
        {
            public List<Geometry> Geometries { get; set; }
        }

        private class Geometry
        {
            public int Id { get; set; }
            public string Type { get; set; }
            public List<PointData> Points { get; set; }
        }

        /// <summary>
        /// Coordinates of one point; any coordinate absent from the JSON stays 0.
        /// </summary>
        private class PointData
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
        }
    }
}
