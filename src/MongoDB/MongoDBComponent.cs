/*
 * Reads every document in one MongoDB collection and outputs them as a list. All three inputs are
 * required, and a missing one ends the solve silently. Each solve builds a new client from the
 * given connection string. There is no try/catch here, so a connection or query failure propagates
 * out of SolveInstance.
 */
using System;
using Grasshopper.Kernel;
using MongoDB.Bson;
using MongoDB.Driver;
using Rhino.Geometry;


namespace MongoDB
{
    public class MongoDBComponent : GH_Component
    {
        public MongoDBComponent()
          : base("MongoDB Get Data", "MDB GD", "Get data from a MongoDB collection.", "SelnoLor", "MongoDB")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Server Address", "URL", "URL of the MongoDB server", GH_ParamAccess.item);
            pManager.AddTextParameter("Database", "db", "Database required", GH_ParamAccess.item);
            pManager.AddTextParameter("Collection", "coll", "Collection required", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data received from MongoDB", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string connectionAddress = "";
            string database = "";
            string collection = "";

            

            if (!DA.GetData(0, ref connectionAddress)) return;
            if (!DA.GetData(1, ref database)) return;
            if (!DA.GetData(2, ref collection)) return;

            // The address is a MongoDB connection string. Building the client and getting the
            // database and collection do not send a query; the server is first queried at the Find
            // call below.
            IMongoDatabase db = new MongoClient(connectionAddress).GetDatabase(database);

            IMongoCollection<BsonDocument> coll = db.GetCollection<BsonDocument>(collection);

            // An empty filter document matches every document, and ToList loads the whole
            // collection into memory, synchronously on the solve.
            var documents = coll.Find(new BsonDocument()).ToList();

            // The items are BsonDocument objects, passed through the generic output parameter as
            // they are.
            DA.SetDataList(0, documents);

        }

        public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => WelveVel.Properties.Resources.mongodb_small;

        public override Guid ComponentGuid
        {
            get { return new Guid("f7e6acf9-3188-4243-9654-a356d38a117f"); }
        }
    }
}
