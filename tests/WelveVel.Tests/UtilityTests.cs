/*
 * Drives each utility component through the Host helpers with fresh instances and checks outputs
 * and runtime messages. The cases are a download from a local HTTP server, DXF text, a signed blob
 * link, environment variable lookup and block grouping.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace WelveVel.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void DownloadFileSavesTheUrlIntoTheFolder()
        {
            // Binding to port 0 lets the OS pick a free port. It is released at once because
            // HttpListener cannot take port 0.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                // GetContext blocks until a request arrives, and the task serves just that one,
                // echoing the requested path.
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes("served " + context.Request.Url.AbsolutePath);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            // A folder with a GUID name keeps files from earlier runs from satisfying the
            // assertions.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            var download = new DownloadFileComponent().Feed("U", $"http://127.0.0.1:{port}/files/plan.txt").Feed("F", folder).Solve();
            listener.Stop();
            // The saved file takes its name from the last segment of the URL path.
            Assert.Equal(Path.Combine(folder, "plan.txt"), download.Out("P").Single());
            Assert.Equal("served /files/plan.txt", File.ReadAllText(Path.Combine(folder, "plan.txt")));

            // The "nope" subfolder is never created, so the folder check has to report an error.
            var missing = new DownloadFileComponent().Feed("U", $"http://127.0.0.1:{port}/plan.txt").Feed("F", Path.Combine(folder, "nope")).Solve();
            Assert.Equal("The specified folder does not exist.", missing.Errors().Single());
        }

        [Fact]
        public void CreateDxfWritesOneLineEntityPerLineWithZDropped()
        {
            // Each "L" value is six numbers, start x,y,z then end x,y,z. The second line runs from
            // 10,0,0 to 10,10,0.
            var dxf = new CreateDxfComponent().Feed("L", "0,0,5,10,0,5").Feed("L", "10,0,0,10,10,0").Solve().Out("DXF").Single();
            var pairs = dxf.Split('\n').Select(s => s.Trim()).ToArray();
            Assert.Equal(2, pairs.Count(p => p == "LINE"));
            int second = Array.LastIndexOf(pairs, "LINE");
            // The two entries after "LINE" are skipped. Group codes 10/20/30 then carry the start
            // point and 11/21/31 the end point, each followed by its value, so 12 entries hold one
            // line.
            Assert.Equal(new[] { "10", "10", "20", "0", "30", "0", "11", "10", "21", "10", "31", "0" }, pairs.Skip(second + 3).Take(12));
            // Blank entries are ignored, so a trailing newline does not hide the closing EOF.
            Assert.Equal("EOF", pairs.Where(p => p != "").Last());

            // With no inputs the component emits no DXF item at all, not an empty string.
            Assert.Empty(new CreateDxfComponent().Solve().Out("DXF"));
        }

        [Fact]
        public void SasUrlSignsAReadOnlyLinkToOneBlob()
        {
            // Any base64 text serves as the key, because only the presence of a signature is
            // checked.
            string key = Convert.ToBase64String(Encoding.UTF8.GetBytes("a test account key"));
            var sas = new CreateSasUrlFromBlobStorage()
                .Feed("S", $"DefaultEndpointsProtocol=https;AccountName=acct;AccountKey={key};EndpointSuffix=core.windows.net")
                .Feed("C", "plans").Feed("B", "floor 1.dwg").Solve();
            var url = new Uri(sas.Out("URL").Single());
            // The host comes from AccountName and EndpointSuffix, and the space in the blob name
            // is escaped as %20.
            Assert.Equal("https://acct.blob.core.windows.net/plans/floor%201.dwg", url.GetLeftPart(UriPartial.Path));
            // sp=r grants read only and sr=b scopes the signature to a single blob.
            Assert.Contains("sp=r", url.Query);
            Assert.Contains("sr=b", url.Query);
            Assert.Contains("sig=", url.Query);

            // A connection string that carries a shared access signature but no AccountKey is
            // rejected.
            var noKey = new CreateSasUrlFromBlobStorage().Feed("S", "AccountName=acct;SharedAccessSignature=sv=1").Feed("C", "plans").Feed("B", "a").Solve();
            Assert.Equal("Invalid connection string: missing AccountName or AccountKey.", noKey.Errors().Single());
        }

        [Fact]
        public void EnvironmentVariableGivesItsValueAndRejectsUnsetOrNull()
        {
            Environment.SetEnvironmentVariable("WELVEVEL_TEST_VALUE", "plans");
            Assert.Equal("plans", new WelveVel.EnvironmentVariableComponent().Feed("N", "WELVEVEL_TEST_VALUE").Solve().Out("V").Single());

            // The literal text "Null" is treated like an unset variable: no output and the same
            // error.
            Environment.SetEnvironmentVariable("WELVEVEL_TEST_VALUE", "Null");
            foreach (var name in new[] { "WELVEVEL_TEST_VALUE", "WELVEVEL_TEST_UNSET" })
            {
                var env = new WelveVel.EnvironmentVariableComponent().Feed("N", name).Solve();
                Assert.Empty(env.Out("V"));
                // The message names the variable twice, in both clauses.
                Assert.Equal($"No value found for given environment variable {name}: Environment variable for {name} is null.", env.Errors().Single());
            }
        }

        [Fact]
        public void BlockCreatorNamesBlocksAndPlacesThemAtTheirCentreByDefault()
        {
            // G values go to branches 0 and 2, while N and P land on branch 0 only. The second
            // block therefore has no name or point of its own.
            var blocks = new WelveVel.BlockCreatorHelper_OBSOLETE()
                .Feed("G", "0,0,0", 0).Feed("G", "10,4,2", 0).Feed("G", "1,1,1", 2)
                .Feed("N", "Chair").Feed("P", "7,7,7").Solve();
            // The unnamed second block gets Block_001, and its insert point is its single geometry
            // point 1,1,1.
            Assert.Equal(new[] { "Chair", "Block_001" }, blocks.Out("N"));
            Assert.Equal(new[] { "7,7,7", "1,1,1" }, blocks.Out("P"));
            Assert.Equal("Block 'Chair': 2 objects, Insert at 7,7,7", blocks.Out("S").First());

            var centred = new WelveVel.BlockCreatorHelper_OBSOLETE().Feed("G", "0,0,0", 0).Feed("G", "10,4,2", 0).Solve();
            Assert.Equal(new[] { "Block_000" }, centred.Out("N"));
            // With no P given, the insert point is midway between 0,0,0 and 10,4,2, which is
            // 5,2,1.
            Assert.Equal(new[] { "5,2,1" }, centred.Out("P"));
        }
    }
}
