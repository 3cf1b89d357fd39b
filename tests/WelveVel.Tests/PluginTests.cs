/*
 * Checks the plugin's metadata, then creates every concrete GH_Component in the assembly through
 * reflection. It asserts that they share one category and show 24x24 icons, that the expected set
 * is hidden, and that no two share a GUID.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

namespace WelveVel.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginLoadsWithEveryComponentUnderItsTab()
        {
            var info = new WelveVelInfo();
            Assert.Equal("SelnoLor GH Components", info.Name);
            Assert.Equal("Sam Doe", info.AuthorName);
            Assert.Equal(24, info.Icon.Width);

            // Activator.CreateInstance needs a public parameterless constructor, so a component
            // without one makes this test throw.
            var components = typeof(WelveVelInfo).Assembly.GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            Assert.Equal(12, components.Count);
            Assert.All(components, c => Assert.Equal("SelnoLor", c.Category));
            // Block Creator has no icon in its own code; every other one shows a 24x24 icon.
            Assert.All(components.Where(c => !(c is BlockCreatorHelper_OBSOLETE)), c => Assert.Equal(24, c.Icon_24x24.Height));
            // Names are sorted, so the check does not depend on the order reflection returns
            // types.
            Assert.Equal(new[] { "Block Creator", "Export to DWG with Blocks OLD", "Geometries to DWG" },
                components.Where(c => c.Exposure == GH_Exposure.hidden).Select(c => c.Name).OrderBy(n => n));
            // The distinct count equals the total only when every component GUID is unique.
            Assert.Equal(12, components.Select(c => c.ComponentGuid).Distinct().Count());
        }
    }
}
