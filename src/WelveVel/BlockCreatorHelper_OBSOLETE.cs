/*
 * Pairs each branch of an input geometry tree with a block name and an insertion point and reports
 * the result, without writing anything to a Rhino document. SolveInstance walks the branches in
 * tree order and skips empty ones. Names and points come from the optional lists by branch
 * position; when a list runs short, a generated name or the centre of the branch's bounding box is
 * used instead. The geometry tree is passed through unchanged, while the name, point and summary
 * lists hold one entry per non-empty branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Component helper pour créer des block definitions à partir de geometries avec noms et points d'insertion
    /// </summary>
    public class BlockCreatorHelper_OBSOLETE : GH_Component
    {
        public BlockCreatorHelper_OBSOLETE()
            : base("Block Creator", "BlockCreator",
                  "Create block definitions from geometries with names and insertion points",
                  "SelnoLor", "Utilities")
        {
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar tabs, while saved definitions still
        /// find it through its GUID.
        /// </summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Geometries for each block (tree structure: branch = block)", GH_ParamAccess.tree);
            // Names and points are matched to branches by each branch's position in the tree, not
            // by its path, so the third branch takes the third name whatever its path is.
            pManager.AddTextParameter("Block Names", "N", "Names for each block definition", GH_ParamAccess.list);
            pManager.AddPointParameter("Insert Points", "P", "Insertion points for block instances", GH_ParamAccess.list);

            // Noms et points optionnels
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Block Geometries", "G", "Organized block geometries", GH_ParamAccess.tree);
            pManager.AddTextParameter("Block Names", "N", "Block definition names", GH_ParamAccess.list);
            pManager.AddPointParameter("Insert Points", "P", "Block insertion points", GH_ParamAccess.list);
            pManager.AddTextParameter("Summary", "S", "Block creation summary", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Récupérer geometries en tree structure
            GH_Structure<IGH_GeometricGoo> geometryTree = new GH_Structure<IGH_GeometricGoo>();
            List<string> blockNames = new List<string>();
            List<Point3d> insertPoints = new List<Point3d>();

            // Only the geometry tree is required; the name and point lists may stay empty, which
            // sends every branch to the fallbacks below.
            if (!DA.GetDataTree(0, out geometryTree)) return;
            DA.GetDataList(1, blockNames);
            DA.GetDataList(2, insertPoints);

            // Organiser les geometries par branche (chaque branche = 1 block)
            var branches = geometryTree.Branches;

            // Génération des noms et points par défaut si nécessaire
            var organizedBlockNames = new List<string>();
            var organizedInsertPoints = new List<Point3d>();
            var summary = new List<string>();

            for (int i = 0; i < branches.Count; i++)
            {
                var branch = branches[i];
                // i keeps counting over skipped empty branches, so if branch 1 is empty the second
                // output entry belongs to branch 2 and takes blockNames[2] and insertPoints[2].
                if (branch.Count == 0) continue;

                // Nom du block (utilise index si pas fourni)
                string blockName = (i < blockNames.Count) ? blockNames[i] : $"Block_{i:D3}";
                // A missing name is built from the branch index padded to three digits, so branch
                // 5 becomes "Block_005".
                organizedBlockNames.Add(blockName);

                // Point d'insertion (utilise centroïde si pas fourni)
                Point3d insertPoint = Point3d.Origin;
                if (i < insertPoints.Count)
                {
                    insertPoint = insertPoints[i];
                }
                else
                {
                    // Calculer le centroïde de toutes les geometries du block
                    BoundingBox combined = BoundingBox.Empty;
                    foreach (var geom in branch)
                    {
                        if (geom != null)
                        {
                            BoundingBox geomBB = geom.Boundingbox;
                            combined.Union(geomBB);
                        }
                    }

                    // Null items add nothing; if no box was merged, combined stays empty and
                    // invalid, so the point stays at the origin.
                    if (combined.IsValid)
                        insertPoint = combined.Center;
                }
                organizedInsertPoints.Add(insertPoint);

                // Résumé de la création
                summary.Add($"Block '{blockName}': {branch.Count} objects, Insert at {insertPoint}");
            }

            // Output
            DA.SetDataTree(0, geometryTree);
            // The geometry tree set just above goes out unchanged, empty branches included, so it
            // can hold more branches than these three lists have entries.
            DA.SetDataList(1, organizedBlockNames);
            DA.SetDataList(2, organizedInsertPoints);
            DA.SetDataList(3, summary);

            // branches.Count includes the empty branches skipped above, so this remark can report
            // more blocks than the summary lists.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                $"Created {branches.Count} block definitions with {geometryTree.DataCount} total objects");
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("56a2c57d-7fb5-4e03-8ef7-5ff10a763f2f");
    }
}
