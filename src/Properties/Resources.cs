using System.Drawing;
using System.Reflection;

namespace WelveVel.Properties
{
    /// <summary>
    /// The plug-in's icons, each a 24x24 PNG embedded beside this file. The art is missing, so each
    /// PNG is a blank placeholder.
    /// </summary>
    public static class Resources
    {
        public static Bitmap btb_dxf => Load("btb_dxf");
        public static Bitmap btb_dwg => Load("btb_dwg");
        public static Bitmap btb_venv => Load("btb_venv");
        public static Bitmap btb_azb => Load("btb_azb");
        public static Bitmap mongodb_small => Load("mongodb_small");
        public static Bitmap selnolor => Load("selnolor");

        private static Bitmap Load(string name)
        {
            // GDI+ reads the stream for as long as the bitmap lives, so it stays open.
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("WelveVel.Properties." + name + ".png"));
        }
    }
}
