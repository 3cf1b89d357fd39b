/*
 * Parses a text input as a BSON document in its JSON-like form and writes it back as canonical
 * Extended JSON, in which values keep their BSON types. Parsing errors are not caught, so
 * malformed input propagates out of SolveInstance.
 */
using System;
using Grasshopper.Kernel;
using MongoDB.Bson;
using MongoDB.Bson.IO;

namespace WelveVel
{
    public class SelnoLor_Bson_To_Json : GH_Component
    {
        public SelnoLor_Bson_To_Json()
          : base("BSON to JSON", "BtJ", "Changes a BSON from MongoDB to a JSON interpretable by GH", "SelnoLor", "MongoDB")
        {
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("BSON", "B", "BSON string", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("JSON", "J", "JSON string", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string bson = "";

            if (!DA.GetData(0, ref bson)) return;

            // Convert BSON to JSON
            BsonDocument bsonDocument = BsonDocument.Parse(bson);

            // In canonical mode, type information is kept explicitly; for example, the 32-bit
            // integer 1 is written as {"$numberInt": "1"} instead of a bare 1.
            var jsonSettings = new JsonWriterSettings { OutputMode = JsonOutputMode.CanonicalExtendedJson };
            string json = bsonDocument.ToJson(jsonSettings);

            DA.SetData(0, json);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.selnolor;

        public override Guid ComponentGuid
        {
            get { return new Guid("8ff835b5-9424-4c53-a5ba-766dff254ad9"); }
        }
    }
}
