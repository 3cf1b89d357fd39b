/*
 * Tests the DWG export components and the DWG importer by round trip. Each test feeds geometry,
 * layer settings and block data, where geometry is given either as comma-separated coordinates or
 * as Rhino values. The two numbers after a value give its branch and item index. The base64 DWG
 * output is then read back through Host.Import or Host.Document, and the geometry, layer names,
 * colours and linetypes are compared. The summary, warning and error lines that the components
 * produce are checked too.
 */
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace WelveVel.Tests
{
    public class ExportTests
    {
        [Fact]
        public void ExportToDwgThenImportGivesGeometriesWithTheirLayers()
        {
            // Branch 1 holds loose geometry and branch 2 a block, and LN names layer 1 'Walls' and
            // layer 2 'Doors'. The block's geometry is a unit line from the origin placed at
            // 5,0,0, so the imported instance spans 5,0,0 to 6,0,0.
            var export = new CreateDwgWithBlocksComponent()
                .Feed("G", "0,0,0,10,0,0", 1, 0).Feed("G", "5,5,0", 1, 0)
                .Feed("BG", "0,0,0,1,0,0", 2, 1).Feed("BN", "Door", 2, 1).Feed("BP", "5,0,0", 2, 1)
                .Feed("LN", "Walls", 1, 0).Feed("LN", "Doors", 2, 0)
                .Solve();
            Assert.Empty(export.Errors());

            // Six coordinates come back as a two-point NurbsCurve and three as a point, which
            // appears as its bare coordinates. Imports list the loose geometry before block
            // instances.
            var imported = Host.Import(export.Out("DWG").Single());
            Assert.Equal(new[]
            {
                ("NurbsCurve (0,0,0 10,0,0)", "Walls"),
                ("5,5,0", "Walls"),
                ("InstanceReferenceGeometry (5,0,0 6,0,0)", "Doors"),
            }, imported);
            Assert.Contains("Block instance 'Door' added to layer 'Doors' at 5,0,0", export.Out("Summary"));

            // The block's own parts stay on its target layer.
            var doc = Host.Document(export.Out("DWG").Single());
            Assert.Equal("Doors", doc.Layers[doc.InstanceDefinitions[0].GetObjects().Single().Attributes.LayerIndex].Name);
        }

        [Fact]
        public void ExportReadsLayerSettingsFromTheFirstItemOfEachLayerBranch()
        {
            var export = new CreateDwgWithBlocksComponent();
            for (int layer = 1; layer <= 8; layer++) export.Feed("G", $"{layer},0,0", layer, 0);
            // Every setting is fed at item 0 of its layer's branch. Layer 1 gets no settings, and
            // layer 6 gets only a linetype code, so it keeps the default colour.
            export.Feed("LN", "Red", 2, 0).Feed("LN", "Rgb", 3, 0).Feed("LN", "Named", 4, 0).Feed("LN", "Goo", 5, 0).Feed("LN", "Odd", 6, 0)
                .Feed("LN", "Grey", 7, 0).Feed("LN", "Rose", 8, 0).Feed("LC", "250", 7, 0).Feed("LC", "240", 8, 0)
                .Feed("LC", "1", 2, 0).Feed("LC", "300,-5,0", 3, 0).Feed("LC", "Blue", 4, 0).Feed("LC", Color.Green, 5, 0)
                .Feed("LT", "7", 6, 0).Feed("LT", "3", 5, 0)
                .Feed("LW", "-1", 2, 0).Feed("LW", "7.5", 3, 0).Feed("LW", "0", 4, 0)
                .Solve();

            var summary = export.Out("Summary");
            // With no LN the name is Layer_ plus the two-digit branch number, and the settings
            // default to White, Continuous and 0.25mm.
            Assert.Contains("Layer 'Layer_01' created: Color White, LineType: Continuous, Weight: 0.25mm", summary);
            // Colour index 1 gives pure red, and weight -1 leaves the default 0.25mm.
            Assert.Contains("Layer 'Red' created: Color RGB(255,0,0), LineType: Continuous, Weight: 0.25mm", summary);
            // The components 300,-5,0 end up as 255,0,0, and weight 7.5 is reported as 5mm.
            Assert.Contains("Layer 'Rgb' created: Color RGB(255,0,0), LineType: Continuous, Weight: 5mm", summary);
            Assert.Contains("Layer 'Named' created: Color Blue, LineType: Continuous, Weight: 0mm", summary);
            // A Color value is accepted as well as text, and linetype code 3 gives DashDot.
            Assert.Contains("Layer 'Goo' created: Color Green, LineType: DashDot, Weight: 0.25mm", summary);
            // Linetype code 7 falls back to Continuous.
            Assert.Contains("Layer 'Odd' created: Color White, LineType: Continuous, Weight: 0.25mm", summary);
            // Colour indices 250 and 240 map to RGB(51,51,51) and RGB(255,0,63).
            Assert.Contains("Layer 'Grey' created: Color RGB(51,51,51), LineType: Continuous, Weight: 0.25mm", summary);
            Assert.Contains("Layer 'Rose' created: Color RGB(255,0,63), LineType: Continuous, Weight: 0.25mm", summary);
        }

        [Fact]
        public void ExportNamesRepeatedBlocksApartAndCreatesLayersHoldingOnlyBlocks()
        {
            var export = new CreateDwgWithBlocksComponent();
            // Three blocks all named Wall go on branch 4 at items 0 to 2, placed at x 0, 1 and 2.
            for (int block = 0; block < 3; block++)
                export.Feed("BG", "0,0,0,1,1,0", 4, block).Feed("BN", "Wall", 4, block).Feed("BP", $"{block},0,0", 4, block);
            export.Feed("G", "9,9,9", 1, 0).Solve();

            var summary = export.Out("Summary");
            // Only branches 1 and 4 hold anything, so two layers are made. Layer_04 is created
            // even though it holds nothing but blocks, and the three blocks of one name give three
            // definitions.
            Assert.Equal(new[] { "=== DWG EXPORT SUMMARY ===", "Total Layers: 2", "Total Simple Objects: 1", "Total Block Instances: 3", "Total Block Definitions: 3" },
                summary.Take(5));
            // A repeated name gets a suffix, so the third Wall becomes Wall_2.
            Assert.Contains("Block Definition 'Wall_2': 1 objects (target layer: Layer_04)", summary);
            Assert.Equal(new[] { "Layer_01", "Layer_04", "Layer_04", "Layer_04" }, Host.Import(export.Out("DWG").Single()).Select(g => g.layer));

            // A layer name with no geometry gives a warning and no DWG.
            var empty = new CreateDwgWithBlocksComponent().Feed("LN", "Walls", 1, 0).Solve();
            Assert.Contains("No geometries to export", empty.Warnings());
            Assert.Empty(empty.Out("DWG"));
        }

        [Fact]
        public void GeometriesToDwgRepeatsShortLayerAndColourLists()
        {
            var export = new CreateDwgComponent_OBSOLETE();
            foreach (var p in new[] { "0,0,0", "1,0,0", "2,0,0", "3,0,0" }) export.Feed("G", p);
            // Two layer names for four points repeat in turn, so points 2 and 3 get A and B again.
            export.Feed("L", "A").Feed("L", "B").Solve();
            Assert.Equal(new[] { "A", "B", "A", "B" }, Host.Import(export.Out("DWG").Single()).Select(g => g.layer));

            var colours = new CreateDwgComponent_OBSOLETE();
            foreach (var layer in new[] { "A", "B", "C", "D" }) colours.Feed("G", "0,0,0").Feed("L", layer);
            // Colours repeat the same way: the four layers get indices 1, 2, 1, 2, read from the
            // last word of each remark. Index 1 is red and index 2 is yellow.
            colours.Feed("C", "1").Feed("C", "2").Solve();
            Assert.Equal(new[] { 1, 2, 1, 2 }, colours.Remarks().Select(r => int.Parse(r.Split(' ').Last())));
            var layers = Host.Document(colours.Out("DWG").Single()).Layers;
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Yellow.ToArgb() }, new[] { layers[0].Color.ToArgb(), layers[1].Color.ToArgb() });
        }

        [Fact]
        public void GeometriesToDwgConvertsEachShapeAndRejectsBadColours()
        {
            var circle = new Circle(new Point3d(0, 0, 0), 1);
            // The box becomes a Brep, and the circle, arc and rectangle become NurbsCurves. The
            // text of six coordinates becomes a Line, which this component does not convert, so
            // four shapes are imported and one warning is given.
            var export = new CreateDwgComponent_OBSOLETE()
                .Feed("G", new Box(new BoundingBox(new[] { new Point3d(0, 0, 0), new Point3d(1, 1, 1) })))
                .Feed("G", circle).Feed("G", new Arc(circle, System.Math.PI)).Feed("G", new Rectangle3d(new Point3d(0, 0, 0), new Point3d(2, 1, 0)))
                .Feed("G", "0,0,0,1,0,0").Feed("L", "Shapes").Solve();
            Assert.Equal(new[] { "Brep", "NurbsCurve", "NurbsCurve", "NurbsCurve" },
                Host.Import(export.Out("DWG").Single()).Select(g => g.geometry.Split(' ')[0]));
            Assert.Contains("Unsupported geometry type: Line", export.Warnings());

            // Colour index 256 is outside 0 to 255 and stops the export, so no DWG is produced.
            var bad = new CreateDwgComponent_OBSOLETE().Feed("G", "0,0,0").Feed("C", "256").Solve();
            Assert.Contains("Color index 256 is invalid. Must be between 0 and 255.", bad.Errors());
            Assert.Empty(bad.Out("DWG"));
        }

        [Fact]
        public void OldExportWithBlocksPlacesBlocksAndLooseGeometry()
        {
            // Item 0 of branch 1 is loose geometry and item 1 is a block named Win at 2,2,0. Its
            // line from 0,0,0 to 1,1,0 is therefore moved to 2,2,0 to 3,3,0, and both land on
            // 'Walls'. The summary names the layer by its number rather than its name.
            var export = new CreateDwgWithBlocksComponent_OBSOLETE()
                .Feed("G", "0,0,0,5,0,0", 1, 0).Feed("G", "0,0,0,1,1,0", 1, 1)
                .Feed("LN", "Walls", 1, 0).Feed("LC", "3", 1, 0).Feed("BN", "Win", 1, 1).Feed("BP", "2,2,0", 1, 1)
                .Solve();
            Assert.Contains("Block instance 'Win' added to layer 1 at 2,2,0", export.Out("Summary"));
            Assert.Equal(new[] { ("NurbsCurve (0,0,0 5,0,0)", "Walls"), ("InstanceReferenceGeometry (2,2,0 3,3,0)", "Walls") },
                Host.Import(export.Out("DWG").Single()));
        }

        [Fact]
        public void OldExportPlacesEachBlockOfARepeatedNameAndStylesLayersFromTheirCodes()
        {
            // Two blocks named Win on items 1 and 2 have no BP, and both are placed at the origin.
            // The second is renamed Win_1.
            var export = new CreateDwgWithBlocksComponent_OBSOLETE()
                .Feed("G", "0,0,0,1,0,0", 1, 1).Feed("BN", "Win", 1, 1).Feed("G", "0,0,0,0,2,0", 1, 2).Feed("BN", "Win", 1, 2)
                .Feed("LC", "30", 1, 0).Feed("LT", "1", 1, 0)
                .Solve();
            Assert.Contains("Block instance 'Win_1' added to layer 1 at 0,0,0", export.Out("Summary"));
            Assert.Equal(new[] { "InstanceReferenceGeometry (0,0,0 1,0,0)", "InstanceReferenceGeometry (0,0,0 0,2,0)" },
                Host.Import(export.Out("DWG").Single()).Select(g => g.geometry));

            var doc = Host.Document(export.Out("DWG").Single());
            // Colour index 30 gives RGB(255,127,0), and linetype code 1 gives Dashed. The second
            // check shows that Dashed was added to the document's linetype table rather than
            // reported missing.
            Assert.Equal(Color.FromArgb(255, 127, 0).ToArgb(), doc.Layers[0].Color.ToArgb());
            Assert.Equal(doc.Linetypes.Find("Dashed", true), doc.Layers[0].LinetypeIndex);
            Assert.True(doc.Layers[0].LinetypeIndex >= 0);
        }

        [Fact]
        public void ImportDwgRejectsTextThatIsNotBase64()
        {
            // Text that is not base64 gives an error starting with 'Error: ' and no geometry.
            var import = new ImportDwgComponent().Feed("DWG", "not a drawing!").Solve();
            Assert.StartsWith("Error: ", import.Errors().Single());
            Assert.Empty(import.Goo("G"));

            // Valid base64 of three bytes that do not form a drawing gives the import failure
            // message instead.
            var other = new ImportDwgComponent().Feed("DWG", System.Convert.ToBase64String(new byte[] { 1, 2, 3 })).Solve();
            Assert.Contains("Failed to import the DWG file.", other.Errors());
        }
    }
}
