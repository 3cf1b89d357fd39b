/*
 * Tests the data components end to end: MongoDB Get Data against a local MongoServer and against a
 * port with nothing listening, the BSON-to-JSON converter, and the JSON-to-polylines converter.
 * Each test builds a component, feeds its inputs by parameter name, calls Solve, and checks the
 * strings of one output or the error messages. The MongoDB test writes its collection as a file in
 * a fresh temporary folder. It passes port 0 so the server picks a free port, and then reads that
 * port back from server.Port.
 */
using System;
using System.IO;
using System.Linq;
using MongoDB;
using MongoStandIn;
using Xunit;

namespace WelveVel.Tests
{
    public class DataTests
    {
        [Fact]
        public void MongoDbGetDataReturnsEveryDocumentOfTheCollection()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "shop"));
            // The server serves <folder>/shop/items.json as collection shop.items. The expected
            // strings below are these two documents as BsonDocument renders them, with spaces
            // around each colon and inside the braces.
            File.WriteAllText(Path.Combine(folder, "shop", "items.json"), "[{\"_id\": 1, \"name\": \"chair\"}, {\"_id\": 2, \"name\": \"table\"}]");
            using (var server = new MongoServer(0, folder))
            {
                server.Start();
                string url = $"mongodb://127.0.0.1:{server.Port}";
                var get = new MongoDBComponent().Feed("URL", url).Feed("db", "shop").Feed("coll", "items").Solve();
                Assert.Equal(new[] { "{ \"_id\" : 1, \"name\" : \"chair\" }", "{ \"_id\" : 2, \"name\" : \"table\" }" }, get.Out("D"));

                // A collection with no file gives an empty first batch, so the component outputs
                // no documents and reports no error.
                var none = new MongoDBComponent().Feed("URL", url).Feed("db", "shop").Feed("coll", "missing").Solve();
                Assert.Empty(none.Out("D"));
                Assert.Empty(none.Errors());
            }
        }

        [Fact]
        public void MongoDbGetDataShowsTheDriverTimeoutAsItsError()
        {
            // Starting and then stopping a listener on port 0 yields a port that nothing listens
            // on. With serverSelectionTimeoutMS=500 the driver gives up after half a second, and
            // its timeout message becomes the component's only error.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var get = new MongoDBComponent().Feed("URL", $"mongodb://127.0.0.1:{port}/?serverSelectionTimeoutMS=500")
                .Feed("db", "shop").Feed("coll", "items").Solve();
            Assert.StartsWith("A timeout occurred", get.Errors().Single());
        }

        [Fact]
        public void BsonToJsonWritesCanonicalExtendedJson()
        {
            var convert = new SelnoLor_Bson_To_Json().Feed("B", "{\"n\": 5, \"when\": ISODate(\"2020-01-02T00:00:00Z\")}").Solve();
            // 5 fits in 32 bits and so comes out as $numberInt. The date is 1577836800 seconds for
            // 2020-01-01 plus 86400 for one day, which gives 1577923200 seconds, written in
            // milliseconds as a $numberLong.
            Assert.Equal("{ \"n\" : { \"$numberInt\" : \"5\" }, \"when\" : { \"$date\" : { \"$numberLong\" : \"1577923200000\" } } }",
                convert.Out("J").Single());
        }

        [Fact]
        public void JsonToPolylinesClosesEachOutline()
        {
            var convert = new SelnoLor_Json_To_Polylines()
                .Feed("J", "{\"Geometries\":[{\"Id\":1,\"Type\":\"Room\",\"Points\":[{\"X\":0,\"Y\":0,\"Z\":0},{\"X\":4,\"Y\":0,\"Z\":0},{\"X\":4,\"Y\":3,\"Z\":1}]}]}")
                .Solve();
            // The first point is appended after the three given ones, which closes the outline,
            // and the Z values are kept as given.
            Assert.Equal("PolylineCurve (0,0,0 4,0,0 4,3,1 0,0,0)", convert.Out("P").Single());
        }

        [Fact]
        public void JsonToPolylinesKeepsClosedOutlinesSkipsInvalidOnesAndReportsBadText()
        {
            // The first outline already ends on its start point and so gets no extra point. The
            // second has two equal neighbouring points, which makes it invalid, so it is skipped.
            // Points without Z come out with Z 0, and the test feeds the JSON percent-encoded.
            string closed = "{\"Points\":[{\"X\":0,\"Y\":0},{\"X\":1,\"Y\":0},{\"X\":1,\"Y\":1},{\"X\":0,\"Y\":0}]}";
            string repeated = "{\"Points\":[{\"X\":0,\"Y\":0},{\"X\":1,\"Y\":0},{\"X\":1,\"Y\":0}]}";
            var convert = new SelnoLor_Json_To_Polylines().Feed("J", Uri.EscapeDataString($"{{\"Geometries\":[{closed},{repeated}]}}")).Solve();
            Assert.Equal("PolylineCurve (0,0,0 1,0,0 1,1,0 0,0,0)", convert.Out("P").Single());

            var malformed = new SelnoLor_Json_To_Polylines().Feed("J", "{\"Geometries\":[{").Solve();
            Assert.StartsWith("Invalid JSON format: ", malformed.Errors().Single());
            Assert.Empty(malformed.Out("P"));

            // Input that is only whitespace counts as empty.
            var empty = new SelnoLor_Json_To_Polylines().Feed("J", "  ").Solve();
            Assert.Equal("Input JSON is empty", empty.Errors().Single());
        }
    }
}
