/*
 * Builds a DWG file from a Grasshopper tree and returns it as a base64 string with a text summary.
 * In that tree, the first path index selects a layer and the second separates loose geometry (0)
 * from a numbered block (1 and up). SolveInstance fills a headless Rhino document in a fixed
 * order: line types; then layers read from the {layer;0} branches of the attribute trees; then
 * block definitions from the block paths; then loose objects and an instance for each defined
 * block, each placed on its layer. The document is written to a temporary .dwg file, read back and
 * encoded, and it is disposed in a finally block. The private helpers convert colours, line-type
 * codes and Grasshopper geometry, and wrap the document's layer and block tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.FileIO;
using WelveVel.Properties;

namespace WelveVel
{
    /// <summary>
    /// Component pour exporter géométries et block definitions vers DWG
    /// </summary>
    public class CreateDwgWithBlocksComponent_OBSOLETE : GH_Component
    {
        public CreateDwgWithBlocksComponent_OBSOLETE()
            : base("Export to DWG with Blocks OLD", "DWG Export",
                  "Export geometries and blocks to DWG with layer organization based on tree structure",
                  "SelnoLor", "Exports")
        {
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar tabs; saved definitions still find
        /// it through its GUID.
        /// </summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Paths need at least two indices. The attribute trees are looked up by the same
            // paths, and only the first item of each matching branch is read.
            pManager.AddGeometryParameter("Geometries", "G", "All geometries organized by tree structure (simple geometries: {layer;0}, block geometries: {layer;block_index})", GH_ParamAccess.tree);
            pManager.AddTextParameter("Layer Names", "LN", "Layer names organized by tree structure {layer;0}", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Layer Colors", "LC", "ACI colors for each layer (1-255) organized by tree structure {layer;0}", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Layer Line Types", "LT", "Line type codes (0=Continuous, 1=Dashed, 2=Dotted) organized by tree structure {layer;0}", GH_ParamAccess.tree);
            pManager.AddTextParameter("Block Names", "BN", "Block names organized by tree structure {layer;block_index}", GH_ParamAccess.tree);
            pManager.AddPointParameter("Block Insert Points", "BP", "Block insertion points organized by tree structure {layer;block_index}", GH_ParamAccess.tree);

            // Rendre tous les paramètres optionnels sauf géométries
            pManager[1].Optional = true; // Layer Names
            pManager[2].Optional = true; // Layer Colors
            pManager[3].Optional = true; // Layer Line Types
            pManager[4].Optional = true; // Block Names
            pManager[5].Optional = true; // Block Insert Points
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs the file's bytes as one base64 text item; the temporary file they came from
            // is deleted once read.
            pManager.AddTextParameter("DWG Data", "DWG", "DWG file as base64 encoded string", GH_ParamAccess.item);
            pManager.AddTextParameter("Export Summary", "Summary", "Export operation summary", GH_ParamAccess.list);
        }

        /// <summary>
        /// Convertit un index de couleur ACI en couleur System.Drawing.Color
        /// </summary>
        private Color GetAutoCADColor(int aciIndex)
        {
            // Table des couleurs ACI basiques
            var aciColors = new Dictionary<int, Color>
            {
                {1, Color.Red},
                {2, Color.Yellow},
                {3, Color.Green},
                {4, Color.Cyan},
                {5, Color.Blue},
                {6, Color.Magenta},
                {7, Color.White},      // Ou Black selon le fond
                {8, Color.DarkGray},
                {9, Color.LightGray},
                {10, Color.Red},       // Rouge clair
                {11, Color.LightPink},
                {12, Color.Brown},
                {13, Color.Orange},
                {14, Color.Yellow},
                {15, Color.LightYellow},
                {16, Color.LightGreen},
                {17, Color.LightCyan},
                {18, Color.LightBlue},
                {19, Color.Plum},
                {20, Color.White}
            };

            // Indices outside 1 to 20 take the full ACI palette, since the caller accepts values up
            // to 255.
            return aciColors.ContainsKey(aciIndex) ? aciColors[aciIndex] : CreateDwgWithBlocksComponent.GetAutoCADColor(aciIndex);
        }

        /// <summary>
        /// Obtient le nom du type de ligne basé sur le code
        /// </summary>
        private string GetLineTypeName(int lineTypeCode)
        {
            // Any code other than 1 or 2 gives "Continuous", for example 5 or -1. The same name
            // serves both the document lookup and the summary text.
            switch (lineTypeCode)
            {
                case 0: return "Continuous";
                case 1: return "Dashed";
                case 2: return "Dotted";
                default: return "Continuous";
            }
        }

        /// <summary>
        /// Convertit une géométrie Grasshopper en géométrie Rhino
        /// </summary>
        private GeometryBase ProcessGeometry(IGH_GeometricGoo goo)
        {
            // Type patterns are tried in order, and the Rhino geometry inside each goo is
            // returned. Boxes become a Brep; circles, arcs, rectangles and lines become a NURBS
            // curve; a point is wrapped in a Point object. Any other goo type gives null, which
            // both callers drop without a warning.
            switch (goo)
            {
                case GH_Curve curve:
                    return curve.Value;

                case GH_Brep brep:
                    return brep.Value;

                case GH_Surface surface:
                    return surface.Value;

                case GH_Mesh mesh:
                    return mesh.Value;

                case GH_Point point:
                    return new Rhino.Geometry.Point(point.Value);

                case GH_Box box:
                    return box.Value.ToBrep();

                case GH_Circle circle:
                    return circle.Value.ToNurbsCurve();

                case GH_Arc arc:
                    return arc.Value.ToNurbsCurve();

                case GH_Rectangle rectangle:
                    return rectangle.Value.ToNurbsCurve();

                case GH_Line line:
                    return line.Value.ToNurbsCurve();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Crée une layer dans le document avec couleur et type de ligne
        /// </summary>
        private int CreateLayer(RhinoDoc doc, string layerName, int colorIndex, int lineTypeCode)
        {
            // The layer takes its colour from the ACI lookup, so objects added later with
            // ColorFromLayer show that colour.
            var layer = new Rhino.DocObjects.Layer
            {
                Name = layerName,
                IsVisible = true,
                IsLocked = false,
                Color = GetAutoCADColor(colorIndex),
                LinetypeIndex = doc.Linetypes.Find(GetLineTypeName(lineTypeCode), true) // -1, hors table, est Continuous
            };

            // A negative index from Layers.Add is treated by SolveInstance as failure, and every
            // path on that tree layer is then skipped.
            return doc.Layers.Add(layer);
        }

        /// <summary>
        /// Crée une block definition dans le document
        /// </summary>
        private int CreateBlockDefinition(RhinoDoc doc, string blockName, List<GeometryBase> geometries)
        {
            // An empty list gives -1 before the table is touched; SolveInstance only calls this
            // with a non-empty list and also treats -1 from Add as failure.
            if (geometries.Count == 0) return -1;

            // The base point is the world origin, so the block keeps the geometry's own
            // coordinates and each instance is moved by its insertion point: geometry at (10,0,0)
            // inserted at (5,0,0) lands at (15,0,0).
            return doc.InstanceDefinitions.Add(blockName, $"Block definition: {blockName}", Point3d.Origin, geometries);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Récupérer toutes les données en format tree
            GH_Structure<IGH_GeometricGoo> geometryTree = new GH_Structure<IGH_GeometricGoo>();
            GH_Structure<GH_String> layerNamesTree = new GH_Structure<GH_String>();
            GH_Structure<GH_Integer> layerColorsTree = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Integer> layerLineTypesTree = new GH_Structure<GH_Integer>();
            GH_Structure<GH_String> blockNamesTree = new GH_Structure<GH_String>();
            GH_Structure<GH_Point> blockPointsTree = new GH_Structure<GH_Point>();

            // Return values are not checked; the lookups below rely on PathExists to fall back to
            // defaults when an attribute tree has no matching branch.
            DA.GetDataTree(0, out geometryTree);
            DA.GetDataTree(1, out layerNamesTree);
            DA.GetDataTree(2, out layerColorsTree);
            DA.GetDataTree(3, out layerLineTypesTree);
            DA.GetDataTree(4, out blockNamesTree);
            DA.GetDataTree(5, out blockPointsTree);

            // Returning here comes before the headless document exists, so nothing needs
            // disposing.
            if (geometryTree.DataCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No geometries to export");
                return;
            }

            // The document is created without a template and exists only for this export. The
            // finally block disposes it on every way out of the try, including the early return
            // after a failed write.
            var doc = RhinoDoc.CreateHeadless(null);
            var exportSummary = new List<string>();

            try
            {
                // Types de ligne (Dashed, Dotted) avant les layers qui les cherchent par nom
                CreateDwgWithBlocksComponent.CreateLineTypes(doc);

                // 1. Créer les layers à partir de l'organisation tree {layer;0}
                int totalLayersCreated = 0;
                int totalObjectsAdded = 0;
                int totalBlockInstancesAdded = 0;
                // blockDefinitions is keyed by the final, possibly suffixed name, and
                // uniqueBlockNames by the block's path; step 3 goes from path to name to document
                // index through both.
                var blockDefinitions = new Dictionary<string, int>(); // blockName -> docBlockIndex
                var uniqueBlockNames = new Dictionary<GH_Path, string>(); // block path -> uniqueBlockName
                var layerIndices = new Dictionary<int, int>(); // tree layer index -> docLayerIndex
                var usedLayers = new HashSet<int>();
                var blocksByLayer = new Dictionary<int, List<int>>(); // layer -> [block_indices]

                // Identifier les layers et blocks utilisés
                foreach (var path in geometryTree.Paths)
                {
                    // Paths with a single index, such as {3}, are ignored here and in step 3. A
                    // layer is registered even when it only holds blocks, so it is still created.
                    if (path.Length >= 2)
                    {
                        int layerIndex = path[0];
                        int blockIndex = path[1];

                        usedLayers.Add(layerIndex);

                        // Index 0 is loose geometry, and negative indices are not collected as
                        // blocks; in step 3 such a path takes the block branch and ends in a "not
                        // found" warning.
                        if (blockIndex > 0) // Les blocks commencent à 1
                        {
                            if (!blocksByLayer.ContainsKey(layerIndex))
                                blocksByLayer[layerIndex] = new List<int>();

                            // Deeper paths such as {1;2;0} also register block 2 here, but step 2
                            // builds only the two-index path {1;2}, so geometry under the deeper
                            // path gets no definition.
                            if (!blocksByLayer[layerIndex].Contains(blockIndex))
                                blocksByLayer[layerIndex].Add(blockIndex);
                        }
                    }
                }

                // Créer toutes les layers nécessaires
                foreach (var layerIndex in usedLayers.OrderBy(x => x))
                {
                    // Layer attributes are read only from {layer;0}, the same branch that holds
                    // the layer's loose geometry.
                    var layerPath = new GH_Path(layerIndex, 0);

                    // Nom de layer
                    string layerName = $"Layer_{layerIndex:D2}";
                    // Without a name, the index is padded to two digits, so layer 3 becomes
                    // "Layer_03".
                    if (layerNamesTree.PathExists(layerPath) && layerNamesTree.get_DataList(layerPath).Count > 0)
                    {
                        layerName = layerNamesTree.get_DataList(layerPath)[0].Value;
                    }

                    // Couleur
                    int layerColor = 7; // White par défaut
                    if (layerColorsTree.PathExists(layerPath) && layerColorsTree.get_DataList(layerPath).Count > 0)
                    {
                        // A missing colour stays 7 without a message; a supplied value outside 1
                        // to 255, such as 0 or 300, is replaced by 7 with a warning.
                        layerColor = layerColorsTree.get_DataList(layerPath)[0].Value;

                        // Validation couleur
                        if (layerColor < 1 || layerColor > 255)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Color {layerColor} invalid for layer {layerName}, using default (7)");
                            layerColor = 7;
                        }
                    }

                    // Type de ligne
                    int lineTypeCode = 0; // Continuous par défaut
                    if (layerLineTypesTree.PathExists(layerPath) && layerLineTypesTree.get_DataList(layerPath).Count > 0)
                    {
                        // Line-type codes are not range-checked here; GetLineTypeName maps unknown
                        // codes to Continuous.
                        lineTypeCode = layerLineTypesTree.get_DataList(layerPath)[0].Value;
                    }

                    int docLayerIndex = CreateLayer(doc, layerName, layerColor, lineTypeCode);
                    // A layer that fails is left out of layerIndices, so step 3 skips its objects
                    // and instances, though step 2 still defines its blocks.
                    if (docLayerIndex < 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Layer '{layerName}' could not be created");
                        continue;
                    }
                    // Step 3 places objects through this map from tree layer index to document
                    // layer index, not through the tree index itself.
                    layerIndices[layerIndex] = docLayerIndex;

                    totalLayersCreated++;
                    exportSummary.Add($"Layer '{layerName}' created: Color ACI {layerColor}, LineType: {GetLineTypeName(lineTypeCode)}");
                }

                // 2. Créer les block definitions
                foreach (var blocksInLayer in blocksByLayer)
                {
                    // Layers are visited in the order blocksByLayer was filled, while block
                    // indices are sorted within each layer; this order decides which duplicate
                    // name keeps its plain form.
                    int layerIndex = blocksInLayer.Key;

                    foreach (var blockIndex in blocksInLayer.Value.OrderBy(x => x))
                    {
                        var blockPath = new GH_Path(layerIndex, blockIndex);

                        if (geometryTree.PathExists(blockPath))
                        {
                            // Nom du block
                            string blockName = $"Block_L{layerIndex}_B{blockIndex}";
                            if (blockNamesTree.PathExists(blockPath) && blockNamesTree.get_DataList(blockPath).Count > 0)
                            {
                                blockName = blockNamesTree.get_DataList(blockPath)[0].Value;
                            }

                            // Unicité du nom de block
                            string uniqueBlockName = blockName;
                            // The suffix counter restarts at 1 for each block, and only names
                            // already defined in this run are checked: three blocks named "Door"
                            // become "Door", "Door_1" and "Door_2".
                            int counter = 1;
                            while (blockDefinitions.ContainsKey(uniqueBlockName))
                            {
                                uniqueBlockName = $"{blockName}_{counter}";
                                counter++;
                            }

                            // Collecter les géométries du block
                            var blockGeometries = new List<GeometryBase>();
                            foreach (var goo in geometryTree.get_DataList(blockPath))
                            {
                                var geom = ProcessGeometry(goo);
                                if (geom != null)
                                    blockGeometries.Add(geom);
                            }

                            // A block whose items all convert to null gets no definition and no
                            // entry in uniqueBlockNames, so step 3 warns for its path.
                            if (blockGeometries.Count > 0)
                            {
                                int docBlockIndex = CreateBlockDefinition(doc, uniqueBlockName, blockGeometries);
                                if (docBlockIndex >= 0)
                                {
                                    blockDefinitions[uniqueBlockName] = docBlockIndex;
                                    uniqueBlockNames[blockPath] = uniqueBlockName;
                                    exportSummary.Add($"Block Definition '{uniqueBlockName}': {blockGeometries.Count} objects");
                                }
                            }
                        }
                    }
                }

                // 3. Ajouter toutes les géométries et block instances
                foreach (var path in geometryTree.Paths.OrderBy(p => p[0]).ThenBy(p => p.Length > 1 ? p[1] : 0))
                {
                    // The sort puts each layer's loose geometry before its blocks. The Length
                    // check in the sort key covers one-index paths, which this line then skips.
                    if (path.Length < 2) continue;

                    int layerIndex = path[0];
                    int blockIndex = path[1];

                    if (!layerIndices.ContainsKey(layerIndex)) continue;

                    int docLayerIndex = layerIndices[layerIndex];

                    if (blockIndex == 0)
                    {
                        // Géométries simples
                        int addedCount = 0;
                        foreach (var goo in geometryTree.get_DataList(path))
                        {
                            var geom = ProcessGeometry(goo);
                            if (geom != null)
                            {
                                // ColorFromLayer makes each object show its layer's ACI colour
                                // rather than a colour of its own.
                                var objAttr = new ObjectAttributes
                                {
                                    LayerIndex = docLayerIndex,
                                    ColorSource = ObjectColorSource.ColorFromLayer
                                };

                                var objId = doc.Objects.Add(geom, objAttr);
                                // Objects the document rejects return Guid.Empty and are left out
                                // of both counts.
                                if (objId != Guid.Empty)
                                {
                                    addedCount++;
                                    totalObjectsAdded++;
                                }
                            }
                        }

                        if (addedCount > 0)
                        {
                            exportSummary.Add($"Layer {layerIndex}: {addedCount} simple geometries added");
                        }
                    }
                    else
                    {
                        // Block instances
                        string blockName = $"Block_L{layerIndex}_B{blockIndex}";

                        // Récupérer nom du block
                        if (blockNamesTree.PathExists(path) && blockNamesTree.get_DataList(path).Count > 0)
                        {
                            // This name only feeds the warning below; the definition itself is
                            // looked up by path.
                            blockName = blockNamesTree.get_DataList(path)[0].Value;
                        }

                        // Trouver le block défini pour ce chemin (nom exact ou avec suffixe)
                        string actualBlockName = uniqueBlockNames.TryGetValue(path, out string uniqueName) ? uniqueName : null;

                        if (actualBlockName != null)
                        {
                            int docBlockIndex = blockDefinitions[actualBlockName];

                            // Point d'insertion
                            Point3d insertPoint = Point3d.Origin;
                            // Only the first point of the branch is used, and each block path
                            // yields one instance. Without a point, the instance sits at the
                            // origin, which matches the definition's base point.
                            if (blockPointsTree.PathExists(path) && blockPointsTree.get_DataList(path).Count > 0)
                            {
                                insertPoint = blockPointsTree.get_DataList(path)[0].Value;
                            }

                            var objAttr = new ObjectAttributes
                            {
                                LayerIndex = docLayerIndex,
                                ColorSource = ObjectColorSource.ColorFromLayer
                            };

                            // Transformation vers le point d'insertion
                            var transform = Transform.Translation(insertPoint - Point3d.Origin);

                            // The instance is the definition moved by insertPoint minus the
                            // origin, so a point of (5,2,0) shifts the block by exactly (5,2,0),
                            // with no rotation or scaling.
                            var objId = doc.Objects.AddInstanceObject(docBlockIndex, transform, objAttr);
                            if (objId != Guid.Empty)
                            {
                                totalBlockInstancesAdded++;
                                exportSummary.Add($"Block instance '{actualBlockName}' added to layer {layerIndex} at {insertPoint}");
                            }
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Block definition '{blockName}' not found for path {path}");
                        }
                    }
                }

                // 4. Export DWG
                string tempPath = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid()}.dwg");
                // A GUID in the file name keeps concurrent exports from sharing a temporary file;
                // the .dwg extension selects the format WriteFile produces.
                var writeOptions = new FileWriteOptions
                {
                    SuppressDialogBoxes = true,
                    WriteGeometryOnly = false,
                    WriteSelectedObjectsOnly = false
                };

                // SuppressDialogBoxes keeps the write from prompting for export settings. On
                // failure, the method returns with no outputs set, and the finally block still
                // disposes the document.
                if (!doc.WriteFile(tempPath, writeOptions))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to export DWG file");
                    return;
                }

                // 5. Encoder en base64
                string dwgBase64 = Convert.ToBase64String(File.ReadAllBytes(tempPath));

                // Nettoyer
                try { File.Delete(tempPath); } catch { }

                // 6. Résumé final
                var finalSummary = new List<string>
                {
                    "=== EXPORT SUMMARY ===",
                    $"Total Layers: {totalLayersCreated}",
                    $"Total Simple Objects: {totalObjectsAdded}",
                    $"Total Block Instances: {totalBlockInstancesAdded}",
                    $"Total Block Definitions: {blockDefinitions.Count}",
                    "=== DETAILS ==="
                };
                // The totals header goes first, followed by the per-layer and per-block lines
                // collected along the way; Total Block Definitions counts only definitions that
                // were actually added.
                finalSummary.AddRange(exportSummary);

                // 7. Sorties
                DA.SetData(0, dwgBase64);
                // Base64 turns every 3 bytes into 4 characters, so a 3,000-byte file comes out as
                // a 4,000-character string.
                DA.SetDataList(1, finalSummary);

                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Export successful: {totalLayersCreated} layers, {totalObjectsAdded} objects, {totalBlockInstancesAdded} block instances");
            }
            finally
            {
                // Nettoyer le document
                doc?.Dispose();
            }
        }

        protected override Bitmap Icon => Resources.btb_dwg;
        /// <summary>
        /// Grasshopper matches saved components by this GUID, so changing it disconnects existing
        /// definitions from the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("89c53b4a-adbb-417e-972e-3102e74c1fb4");
    }
}
