/*
 * Runs Grasshopper components outside the canvas: Feed adds a value to a named input, Solve calls
 * ComputeData, and Goo and Out flatten a named output's tree into one list. Feed and Solve return
 * the component, so a test chains feeds, then one Solve, then reads outputs and runtime messages.
 * Import and Document take an exported drawing string and give back either paired component
 * outputs or a headless Rhino document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Xunit;

namespace WelveVel.Tests
{
    /// <summary>Drives a component as the host does: feed inputs, solve, read outputs and messages.</summary>
    internal static class Host
    {
        public static T Feed<T>(this T component, string nick, object value, params int[] path) where T : GH_Component
        {
            // First throws if no input has this nickname, so a mistyped nick fails the test at
            // once.
            var input = component.Params.Input.First(p => p.NickName == nick);
            // With no path given, the value goes to branch {0}, so Feed(c, "G", v) and Feed(c,
            // "G", v, 0) fill the same branch.
            var branch = new GH_Path(path.Length == 0 ? new[] { 0 } : path);
            // The index is the branch's current count, or 0 for a new branch, so repeated feeds
            // append in order: two feeds to "L" become items 0 and 1.
            input.AddVolatileData(branch, input.VolatileData.get_Branch(branch)?.Count ?? 0, value);
            return component;
        }

        public static T Solve<T>(this T component) where T : GH_Component
        {
            component.ComputeData();
            return component;
        }

        public static List<IGH_Goo> Goo(this GH_Component component, string nick)
        {
            var data = component.Params.Output.First(p => p.NickName == nick).VolatileData;
            // Branches are joined in the order Paths lists them, so the tree structure is lost and
            // only item order stays.
            return data.Paths.SelectMany(p => data.get_Branch(p).Cast<IGH_Goo>()).ToList();
        }

        public static List<string> Out(this GH_Component component, string nick) =>
            component.Goo(nick).Select(g => g.ToString()).ToList();

        public static IList<string> Errors(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error);
        public static IList<string> Warnings(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
        public static IList<string> Remarks(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Remark);

        /// <summary>Feeds an exported drawing to Import DWG and pairs each geometry with its layer.</summary>
        public static List<(string geometry, string layer)> Import(string drawing)
        {
            var import = new ImportDwgComponent().Feed("DWG", drawing).Solve();
            // Zip pairs items by position and stops at the shorter list, so an unmatched geometry
            // or layer is dropped.
            return import.Out("G").Zip(import.Out("L"), (g, l) => (g, l)).ToList();
        }

        /// <summary>Opens an exported drawing in a headless document, to read its tables.</summary>
        public static RhinoDoc Document(string drawing)
        {
            // RhinoDoc.Import reads from a file path, so the decoded bytes go into a temporary
            // file first.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Convert.FromBase64String(drawing));
            var doc = RhinoDoc.CreateHeadless(null);
            Assert.True(doc.Import(path));
            File.Delete(path);
            // The caller owns the returned document.
            return doc;
        }
    }
}
