/*
 * Exports Grasshopper geometry to a DWG file and returns the file's bytes as a Base64 string,
 * together with a text summary. SolveInstance reads eight data trees in which the first path index
 * picks a layer. It then builds a headless Rhino document and fills it in order: linetypes, one
 * styled layer per distinct layer index, block definitions, plain objects and block instances.
 * Finally it writes the document to a temporary .dwg file. The helper methods read the first item
 * at a layer's {index;0} path for its name, colour, linetype and weight, and use defaults when
 * that item is absent. Objects and block instances take colour, linetype and plot weight ByLayer,
 * and the document exists only for one solve before it is disposed in a finally block.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.FileIO;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using Rhino.Display;
using Color = System.Drawing.Color;
using System.IO;
using System.Drawing;

namespace WelveVel
{
    /// <summary>
    /// Grasshopper component with eight optional tree inputs and two outputs. It keeps no state
    /// between solves, because every solve builds and disposes its own document.
    /// </summary>
    public class CreateDwgWithBlocksComponent : GH_Component
    {
        /// <summary>
        /// Passes the display name, nickname, description, tab and panel to GH_Component. The last
        /// two place the component on the SelnoLor tab under Exports.
        /// </summary>
        public CreateDwgWithBlocksComponent()
            : base("Export to DWG", "DWG Export", "Export geometries and blocks to DWG with enhanced layer organization and styling", "SelnoLor", "Exports")
        {
        }
        
      /// <summary>
      /// Input order matters: SolveInstance reads the trees by position 0 to 7, so inserting or
      /// reordering a parameter here must be matched in the GetDataTree calls. Layer-level inputs
      /// are read only at path {layer_index;0}, while block-level inputs are read at the exact path
      /// of each block geometry branch.
      /// </summary>
      protected override void RegisterInputParams(GH_InputParamManager pManager)
{
    // Simple geometries (organized by layer)
    pManager.AddGeometryParameter("Geometries", "G", 
        "Simple geometries organized by layer.\n" +
        "Tree structure: {layer_index;*} → All geometries go to layer_index\n" +
        "Examples: {1;0}, {1;1}, {1;2} → All go to layer 1", 
        GH_ParamAccess.tree);

    // Block geometries (organized by layer + block within layer)
    pManager.AddGeometryParameter("Block Geometries", "BG", 
        "Block definition geometries organized by layer and block.\n" +
        "Tree structure: {layer_index;block_index} → Block content for layer_index\n" +
        "Examples: {1;0}, {1;1}, {1;2} → 3 different blocks for layer 1", 
        GH_ParamAccess.tree);

    // Layer names (organized by layer only)
    pManager.AddTextParameter("Layer Names", "LN", 
        "Layer names organized by layer index.\n" +
        "Tree structure: {layer_index;0} → Name for layer_index\n" +
        "Examples: {1;0}→'Walls', {2;0}→'Floors', {3;0}→'Pillars'", 
        GH_ParamAccess.tree);

    // Layer colors (organized by layer only, optional)
    pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_GenericObject(), "Layer Colors", "LC", 
        "Layer colors. Accepts multiple formats:\n" +
        "• Integer (ACI code 0-255): e.g., 1=Red, 2=Yellow, 3=Green\n" +
        "• Color component output from Grasshopper\n" +
        "• Text RGB 'R,G,B': e.g., '255,0,0' for red\n" +
        "• Named colors: e.g., 'Red', 'Blue', 'Green'\n" +
        "Tree structure: {layer_index;0} → Color for layer_index", 
        GH_ParamAccess.tree);

    // Layer line types (organized by layer only, optional)
    pManager.AddIntegerParameter("Layer Line Types", "LT", 
        "Line type codes for each layer.\n" +
        "0=Continuous, 1=Dashed, 2=Dotted, 3=DashDot, 4=DashDotDot\n" +
        "Tree structure: {layer_index;0} → Line type for layer_index\n" +
        "Examples: {1;0}→0, {2;0}→1, {3;0}→2", 
        GH_ParamAccess.tree);

    // Layer line weights (organized by layer only, optional)
    pManager.AddNumberParameter("Layer Line Weights", "LW", 
        "Line weights in millimeters for each layer.\n" +
        "Standard values: 0.13, 0.18, 0.25, 0.35, 0.50, 0.70, 1.00, 1.40, 2.00\n" +
        "Tree structure: {layer_index;0} → Line weight for layer_index\n" +
        "Default: 0.25mm if not specified", 
        GH_ParamAccess.tree);

    // Block names (specific block names for each block)
    pManager.AddTextParameter("Block Names", "BN", 
        "Block names matching Block Geometries structure.\n" +
        "Tree structure: {layer_index;block_index} → Name for specific block\n" +
        "Must match Block Geometries paths exactly\n" +
        "Examples: {1;0}→'Wall_A', {1;1}→'Wall_B', {2;0}→'Floor_1'", 
        GH_ParamAccess.tree);

    // Block insert points (one insert point per block)
    pManager.AddPointParameter("Block Insert Points", "BP", 
        "Block insertion points matching Block Geometries structure.\n" +
        "Tree structure: {layer_index;block_index} → Insertion point for specific block\n" +
        "Must match Block Geometries paths exactly\n" +
        "Examples: {1;0}→(0,0,0), {1;1}→(10,0,0), {2;0}→(0,10,0)", 
        GH_ParamAccess.tree);

    // Make optional parameters
    for (int i = 0; i < pManager.ParamCount; i++)
    {
        // Every input, geometry included, is optional, so the component still solves with partial
        // wiring. SolveInstance itself warns and stops when both geometry trees are empty.
        pManager[i].Optional = true;
    }
}
        /// <summary>
        /// Output 0 carries the whole DWG file as one Base64 string and output 1 carries the
        /// summary lines. Both are set only after a successful write, so a failed export leaves
        /// them empty.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("DWG Data", "DWG", "DWG file as base64 encoded string. Output to a Context Bake component to get it in your webapp!", GH_ParamAccess.item);
            pManager.AddTextParameter("Export Summary", "Summary", "Detailed export operation summary with layer and block information", GH_ParamAccess.list);
            
        }

        // Get AutoCAD ACI color from index
        internal static Color GetAutoCADColor(int aciIndex)
        {
            // Standard AutoCAD ACI colors
            var aciColors = new Dictionary<int, Color>
            {
                {0, Color.FromArgb(0,0,0)},     // Black
                {1, Color.FromArgb(255,0,0)},   // Red
                {2, Color.FromArgb(255,255,0)}, // Yellow
                {3, Color.FromArgb(0,255,0)},   // Green
                {4, Color.FromArgb(0,255,255)}, // Cyan
                {5, Color.FromArgb(0,0,255)},   // Blue
                {6, Color.FromArgb(255,0,255)}, // Magenta
                {7, Color.FromArgb(255,255,255)}, // White
                {8, Color.FromArgb(65,65,65)},  // Dark Gray
                {9, Color.FromArgb(128,128,128)}, // Light Gray
                {10, Color.FromArgb(255,0,0)},  // Red shades start...
                {11, Color.FromArgb(255,170,170)},
                {12, Color.FromArgb(189,0,0)},
                {13, Color.FromArgb(255,127,127)},
                {14, Color.FromArgb(166,0,0)},
                {15, Color.FromArgb(255,191,191)},
                {16, Color.FromArgb(127,0,0)},
                {17, Color.FromArgb(255,63,63)},
                {18, Color.FromArgb(76,0,0)},
                {19, Color.FromArgb(255,127,127)},
                {20, Color.FromArgb(255,63,0)}, // Orange starts...
                {21, Color.FromArgb(255,191,170)},
                {22, Color.FromArgb(189,46,0)},
                {23, Color.FromArgb(255,159,127)},
                {24, Color.FromArgb(166,41,0)},
                {25, Color.FromArgb(255,207,191)},
                {26, Color.FromArgb(127,31,0)},
                {27, Color.FromArgb(255,95,63)},
                {28, Color.FromArgb(76,19,0)},
                {29, Color.FromArgb(255,159,127)},
                {30, Color.FromArgb(255,127,0)}, // Yellow-orange starts...
                {31, Color.FromArgb(255,212,170)},
                {32, Color.FromArgb(189,94,0)},
                {33, Color.FromArgb(255,191,127)},
                {34, Color.FromArgb(166,83,0)},
                {35, Color.FromArgb(255,223,191)},
                {36, Color.FromArgb(127,63,0)},
                {37, Color.FromArgb(255,127,63)},
                {38, Color.FromArgb(76,38,0)},
                {39, Color.FromArgb(255,191,127)},
                {40, Color.FromArgb(255,191,0)}, // Ochre starts...
                {41, Color.FromArgb(255,233,170)},
                {42, Color.FromArgb(189,141,0)},
                {43, Color.FromArgb(255,223,127)},
                {44, Color.FromArgb(166,125,0)},
                {45, Color.FromArgb(255,239,191)},
                {46, Color.FromArgb(127,95,0)},
                {47, Color.FromArgb(255,159,63)},
                {48, Color.FromArgb(76,57,0)},
                {49, Color.FromArgb(255,223,127)},
                {50, Color.FromArgb(255,255,0)}, // Yellow starts...
                {51, Color.FromArgb(255,255,170)},
                {52, Color.FromArgb(189,189,0)},
                {53, Color.FromArgb(255,255,127)},
                {54, Color.FromArgb(166,166,0)},
                {55, Color.FromArgb(255,255,191)},
                {56, Color.FromArgb(127,127,0)},
                {57, Color.FromArgb(255,191,63)},
                {58, Color.FromArgb(76,76,0)},
                {59, Color.FromArgb(255,255,127)},
                {60, Color.FromArgb(191,255,0)}, // Yellow-green starts...
                {61, Color.FromArgb(233,255,170)},
                {62, Color.FromArgb(141,189,0)},
                {63, Color.FromArgb(223,255,127)},
                {64, Color.FromArgb(125,166,0)},
                {65, Color.FromArgb(239,255,191)},
                {66, Color.FromArgb(95,127,0)},
                {67, Color.FromArgb(159,255,63)},
                {68, Color.FromArgb(57,76,0)},
                {69, Color.FromArgb(223,255,127)},
                {70, Color.FromArgb(127,255,0)}, // Green-yellow starts...
                {71, Color.FromArgb(212,255,170)},
                {72, Color.FromArgb(94,189,0)},
                {73, Color.FromArgb(191,255,127)},
                {74, Color.FromArgb(83,166,0)},
                {75, Color.FromArgb(223,255,191)},
                {76, Color.FromArgb(63,127,0)},
                {77, Color.FromArgb(127,255,63)},
                {78, Color.FromArgb(38,76,0)},
                {79, Color.FromArgb(191,255,127)},
                {80, Color.FromArgb(63,255,0)}, // Bright green starts...
                {81, Color.FromArgb(191,255,170)},
                {82, Color.FromArgb(46,189,0)},
                {83, Color.FromArgb(159,255,127)},
                {84, Color.FromArgb(41,166,0)},
                {85, Color.FromArgb(207,255,191)},
                {86, Color.FromArgb(31,127,0)},
                {87, Color.FromArgb(95,255,63)},
                {88, Color.FromArgb(19,76,0)},
                {89, Color.FromArgb(159,255,127)},
                {90, Color.FromArgb(0,255,0)}, // Pure green starts...
                {91, Color.FromArgb(170,255,170)},
                {92, Color.FromArgb(0,189,0)},
                {93, Color.FromArgb(127,255,127)},
                {94, Color.FromArgb(0,166,0)},
                {95, Color.FromArgb(191,255,191)},
                {96, Color.FromArgb(0,127,0)},
                {97, Color.FromArgb(63,255,63)},
                {98, Color.FromArgb(0,76,0)},
                {99, Color.FromArgb(127,255,127)},
                {100, Color.FromArgb(0,255,63)}, // Green-cyan starts...
                {101, Color.FromArgb(170,255,191)},
                {102, Color.FromArgb(0,189,46)},
                {103, Color.FromArgb(127,255,159)},
                {104, Color.FromArgb(0,166,41)},
                {105, Color.FromArgb(191,255,207)},
                {106, Color.FromArgb(0,127,31)},
                {107, Color.FromArgb(63,255,95)},
                {108, Color.FromArgb(0,76,19)},
                {109, Color.FromArgb(127,255,159)},
                {110, Color.FromArgb(0,255,127)}, // Cyan-green starts...
                {111, Color.FromArgb(170,255,212)},
                {112, Color.FromArgb(0,189,94)},
                {113, Color.FromArgb(127,255,191)},
                {114, Color.FromArgb(0,166,83)},
                {115, Color.FromArgb(191,255,223)},
                {116, Color.FromArgb(0,127,63)},
                {117, Color.FromArgb(63,255,127)},
                {118, Color.FromArgb(0,76,38)},
                {119, Color.FromArgb(127,255,191)},
                {120, Color.FromArgb(0,255,191)}, // Sea green starts...
                {121, Color.FromArgb(170,255,233)},
                {122, Color.FromArgb(0,189,141)},
                {123, Color.FromArgb(127,255,223)},
                {124, Color.FromArgb(0,166,125)},
                {125, Color.FromArgb(191,255,239)},
                {126, Color.FromArgb(0,127,95)},
                {127, Color.FromArgb(63,255,159)},
                {128, Color.FromArgb(0,76,57)},
                {129, Color.FromArgb(127,255,223)},
                {130, Color.FromArgb(0,255,255)}, // Cyan starts...
                {131, Color.FromArgb(170,255,255)},
                {132, Color.FromArgb(0,189,189)},
                {133, Color.FromArgb(127,255,255)},
                {134, Color.FromArgb(0,166,166)},
                {135, Color.FromArgb(191,255,255)},
                {136, Color.FromArgb(0,127,127)},
                {137, Color.FromArgb(63,255,255)},
                {138, Color.FromArgb(0,76,76)},
                {139, Color.FromArgb(127,255,255)},
                {140, Color.FromArgb(0,191,255)}, // Azure starts...
                {141, Color.FromArgb(170,233,255)},
                {142, Color.FromArgb(0,141,189)},
                {143, Color.FromArgb(127,223,255)},
                {144, Color.FromArgb(0,125,166)},
                {145, Color.FromArgb(191,239,255)},
                {146, Color.FromArgb(0,95,127)},
                {147, Color.FromArgb(63,159,255)},
                {148, Color.FromArgb(0,57,76)},
                {149, Color.FromArgb(127,223,255)},
                {150, Color.FromArgb(0,127,255)}, // Sky blue starts...
                {151, Color.FromArgb(170,212,255)},
                {152, Color.FromArgb(0,94,189)},
                {153, Color.FromArgb(127,191,255)},
                {154, Color.FromArgb(0,83,166)},
                {155, Color.FromArgb(191,223,255)},
                {156, Color.FromArgb(0,63,127)},
                {157, Color.FromArgb(63,127,255)},
                {158, Color.FromArgb(0,38,76)},
                {159, Color.FromArgb(127,191,255)},
                {160, Color.FromArgb(0,63,255)}, // Blue-cyan starts...
                {161, Color.FromArgb(170,191,255)},
                {162, Color.FromArgb(0,46,189)},
                {163, Color.FromArgb(127,159,255)},
                {164, Color.FromArgb(0,41,166)},
                {165, Color.FromArgb(191,207,255)},
                {166, Color.FromArgb(0,31,127)},
                {167, Color.FromArgb(63,95,255)},
                {168, Color.FromArgb(0,19,76)},
                {169, Color.FromArgb(127,159,255)},
                {170, Color.FromArgb(0,0,255)}, // Pure blue starts...
                {171, Color.FromArgb(170,170,255)},
                {172, Color.FromArgb(0,0,189)},
                {173, Color.FromArgb(127,127,255)},
                {174, Color.FromArgb(0,0,166)},
                {175, Color.FromArgb(191,191,255)},
                {176, Color.FromArgb(0,0,127)},
                {177, Color.FromArgb(63,63,255)},
                {178, Color.FromArgb(0,0,76)},
                {179, Color.FromArgb(127,127,255)},
                {180, Color.FromArgb(63,0,255)}, // Blue-magenta starts...
                {181, Color.FromArgb(191,170,255)},
                {182, Color.FromArgb(46,0,189)},
                {183, Color.FromArgb(159,127,255)},
                {184, Color.FromArgb(41,0,166)},
                {185, Color.FromArgb(207,191,255)},
                {186, Color.FromArgb(31,0,127)},
                {187, Color.FromArgb(95,63,255)},
                {188, Color.FromArgb(19,0,76)},
                {189, Color.FromArgb(159,127,255)},
                {190, Color.FromArgb(127,0,255)}, // Purple starts...
                {191, Color.FromArgb(212,170,255)},
                {192, Color.FromArgb(94,0,189)},
                {193, Color.FromArgb(191,127,255)},
                {194, Color.FromArgb(83,0,166)},
                {195, Color.FromArgb(223,191,255)},
                {196, Color.FromArgb(63,0,127)},
                {197, Color.FromArgb(127,63,255)},
                {198, Color.FromArgb(38,0,76)},
                {199, Color.FromArgb(191,127,255)},
                {200, Color.FromArgb(191,0,255)}, // Violet starts...
                {201, Color.FromArgb(233,170,255)},
                {202, Color.FromArgb(141,0,189)},
                {203, Color.FromArgb(223,127,255)},
                {204, Color.FromArgb(125,0,166)},
                {205, Color.FromArgb(239,191,255)},
                {206, Color.FromArgb(95,0,127)},
                {207, Color.FromArgb(159,63,255)},
                {208, Color.FromArgb(57,0,76)},
                {209, Color.FromArgb(223,127,255)},
                {210, Color.FromArgb(255,0,255)}, // Magenta starts...
                {211, Color.FromArgb(255,170,255)},
                {212, Color.FromArgb(189,0,189)},
                {213, Color.FromArgb(255,127,255)},
                {214, Color.FromArgb(166,0,166)},
                {215, Color.FromArgb(255,191,255)},
                {216, Color.FromArgb(127,0,127)},
                {217, Color.FromArgb(255,63,255)},
                {218, Color.FromArgb(76,0,76)},
                {219, Color.FromArgb(255,127,255)},
                {220, Color.FromArgb(255,0,191)}, // Pink-magenta starts...
                {221, Color.FromArgb(255,170,233)},
                {222, Color.FromArgb(189,0,141)},
                {223, Color.FromArgb(255,127,223)},
                {224, Color.FromArgb(166,0,125)},
                {225, Color.FromArgb(255,191,239)},
                {226, Color.FromArgb(127,0,95)},
                {227, Color.FromArgb(255,63,159)},
                {228, Color.FromArgb(76,0,57)},
                {229, Color.FromArgb(255,127,223)},
                {230, Color.FromArgb(255,0,127)}, // Crimson starts...
                {231, Color.FromArgb(255,170,212)},
                {232, Color.FromArgb(189,0,94)},
                {233, Color.FromArgb(255,127,191)},
                {234, Color.FromArgb(166,0,83)},
                {235, Color.FromArgb(255,191,223)},
                {236, Color.FromArgb(127,0,63)},
                {237, Color.FromArgb(255,63,127)},
                {238, Color.FromArgb(76,0,38)},
                {239, Color.FromArgb(255,127,191)},
                {240, Color.FromArgb(255,0,63)}, // Rose starts...
                {241, Color.FromArgb(255,170,191)},
                {242, Color.FromArgb(189,0,46)},
                {243, Color.FromArgb(255,127,159)},
                {244, Color.FromArgb(166,0,41)},
                {245, Color.FromArgb(255,191,207)},
                {246, Color.FromArgb(127,0,31)},
                {247, Color.FromArgb(255,63,95)},
                {248, Color.FromArgb(76,0,19)},
                {249, Color.FromArgb(255,127,159)},
                {250, Color.FromArgb(51,51,51)}, // Gray shades...
                {251, Color.FromArgb(80,80,80)},
                {252, Color.FromArgb(105,105,105)},
                {253, Color.FromArgb(130,130,130)},
                {254, Color.FromArgb(190,190,190)},
                {255, Color.FromArgb(255,255,255)}
            };

            // Handle valid ACI range (0-255)
            if (aciColors.ContainsKey(aciIndex))
            {
                // The lookup table is rebuilt on every call and a hit returns the listed RGB, e.g.
                // index 12 gives (189,0,0).
                return aciColors[aciIndex];
            }
            else if (aciIndex >= 0 && aciIndex <= 255)
            {
                // Fallback for any missing indices
                int fallbackIndex = (aciIndex % 20) + 1; // Cycle through basic 20 colors
                // For an index inside 0-255 without its own entry, this maps to a key between 1
                // and 20 by taking the remainder by 20 and adding one, e.g. 45 would become 6. A
                // missing key there too gives white.
                return aciColors.ContainsKey(fallbackIndex) ? aciColors[fallbackIndex] : Color.White;
            }
            
            // Indices below 0 or above 255 fall back to white instead of throwing.
            return Color.White;
        }

        // Enhanced color processing for different input types
        private Color GetLayerColor(GH_Structure<IGH_Goo> colorsTree, GH_Path layerPath)
        {
            // A missing or empty branch at the layer's {index;0} path means no colour was given,
            // so the layer gets white.
            if (!colorsTree.PathExists(layerPath) || colorsTree.get_DataList(layerPath).Count == 0)
                return Color.White;

            // Only the first item of the branch is used; further items at the same path are
            // ignored.
            var colorGoo = colorsTree.get_DataList(layerPath)[0];
            
            // The checks run in a fixed order and the first match wins: a Grasshopper colour, then
            // anything readable as an integer (treated as an ACI index), then free text, then a
            // generic colour cast. A text such as "3" therefore becomes ACI 3, which the table
            // gives as (0,255,0), and is not parsed as a colour name.
            try
            {
                // Try GH_Colour first (from Color component)
                if (colorGoo is GH_Colour ghColour)
                {
                    // A colour coming from a Grasshopper colour value is used as it is.
                    return ghColour.Value;
                }
                
                // Try integer (ACI index)
                if (colorGoo.CastTo<int>(out int aciIndex) || 
                    (colorGoo is GH_Integer ghInt && (aciIndex = ghInt.Value) == ghInt.Value) ||
                    (colorGoo is GH_String ghIntStr && int.TryParse(ghIntStr.Value, out aciIndex)))
                {
                    // Out-of-range integers such as 300 come back white from GetAutoCADColor
                    // rather than failing.
                    return GetAutoCADColor(aciIndex);
                }
                
                // Try text color (RGB or named)
                if (colorGoo is GH_String ghStr)
                {
                    // Reached for text that is not a whole number, e.g. "255,0,0" or "Red".
                    return ParseColorFromText(ghStr.Value);
                }
                
                // Fallback: try generic cast to Color
                if (colorGoo.CastTo<Color>(out Color directColor))
                {
                    // Last attempt for other goo types that can convert themselves to
                    // System.Drawing.Color.
                    return directColor;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the casts is reported as a warning and the layer still gets
                // white below, so one bad colour does not stop the export.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                    $"Invalid color format for layer path {layerPath}: {ex.Message}");
            }
            
            // Also reached when no check matched, for example for an object type with no colour
            // conversion.
            return Color.White;
        }

        private Color ParseColorFromText(string colorText)
        {
            // Null or empty text yields white.
            if (string.IsNullOrEmpty(colorText))
                return Color.White;
            
            try
            {
                // Try RGB format "R,G,B" or "R,G,B,A"
                if (colorText.Contains(","))
                {
                    // The text is split on commas. With at least three parts it is read as R,G,B,
                    // with an optional fourth part for alpha, and any further parts are ignored.
                    var parts = colorText.Split(',');
                    if (parts.Length >= 3)
                    {
                        // Each channel is clamped to 0-255 rather than rejected, so "300, -4, 12"
                        // becomes (255,0,12). A part that is not an integer, such as "1.5", makes
                        // int.Parse throw, and the catch returns white.
                        int r = Math.Max(0, Math.Min(255, int.Parse(parts[0].Trim())));
                        int g = Math.Max(0, Math.Min(255, int.Parse(parts[1].Trim())));
                        int b = Math.Max(0, Math.Min(255, int.Parse(parts[2].Trim())));
                        // Without a fourth part the colour is fully opaque (alpha 255).
                        int a = parts.Length > 3 ? Math.Max(0, Math.Min(255, int.Parse(parts[3].Trim()))) : 255;
                        
                        return Color.FromArgb(a, r, g, b);
                    }
                }
                
                // Try named color; an unknown name falls back to white
                var namedColor = Color.FromName(colorText);
                // Color.FromName does not throw for unknown names; it returns a colour that is not
                // a known colour, so IsKnownColor decides. For example, "Blue" passes and "Bleu"
                // gives white. Text with only one or two comma parts also ends up here and becomes
                // white.
                return namedColor.IsKnownColor ? namedColor : Color.White;
            }
            catch
            {
                // Parsing errors do not reach the caller; they become white.
                return Color.White;
            }
        }

        /// <summary>
        /// Reads the first number at the layer's {index;0} path as a line weight in millimetres,
        /// with 0.25 when none is given.
        /// </summary>
        private double GetLayerLineWeight(GH_Structure<GH_Number> weightsTree, GH_Path layerPath)
        {
            if (!weightsTree.PathExists(layerPath) || weightsTree.get_DataList(layerPath).Count == 0)
                return 0.25; // Default line weight
                
            double weight = weightsTree.get_DataList(layerPath)[0].Value;
            
            // Ensure reasonable range (0.0mm to 5.0mm)
            if (weight < 0) weight = 0.25;
            // The two ends of the range are handled differently: a negative weight resets to the
            // 0.25 default, while anything above 5.0 is capped. For example, 7.2 becomes 5.0 and 0
            // stays 0.
            if (weight > 5.0) weight = 5.0;
            
            return weight;
        }

        /// <summary>
        /// Reads the first integer at the layer's {index;0} path as a linetype code and keeps it
        /// within 0-4.
        /// </summary>
        private int GetLayerLineType(GH_Structure<GH_Integer> lineTypesTree, GH_Path layerPath)
        {
            if (!lineTypesTree.PathExists(layerPath) || lineTypesTree.get_DataList(layerPath).Count == 0)
                return 0; // Continuous line type
                
            int lineType = lineTypesTree.get_DataList(layerPath)[0].Value;
            
            // AutoCAD line type codes: 0=Continuous, 1=Dashed, 2=Dotted, 3=DashDot, 4=DashDotDot
            if (lineType < 0 || lineType > 4) 
                lineType = 0; // Default to continuous
                
            // Codes outside 0-4, e.g. 7 or -1, have already become 0, so the result is always one
            // of the codes that GetLineTypeIndex and GetLineTypeName list explicitly.
            return lineType;
        }

        /// <summary>
        /// Maps a code to the label used in the summary text. This is not the document linetype
        /// name, which GetLineTypeIndex looks up in upper case for codes 1 to 4.
        /// </summary>
        private string GetLineTypeName(int lineTypeCode)
        {
            switch (lineTypeCode)
            {
                case 0: return "Continuous";
                case 1: return "Dashed";
                case 2: return "Dotted";
                case 3: return "DashDot";
                case 4: return "DashDotDot";
                default: return "Continuous";
            }
        }

        /// <summary>
        /// Must run on a document before any layer is created, because GetLineTypeIndex looks these
        /// names up when each layer is built.
        /// </summary>
        internal static void CreateLineTypes(RhinoDoc doc)
        {
            // Create standard AutoCAD line types if they don't exist
            var lineTypePatterns = new Dictionary<string, double[]>
            {
                {"DASHED", new double[] { 0.5, -0.25 }},
                {"DOTTED", new double[] { 0.1, -0.1 }},
                {"DASHDOT", new double[] { 0.5, -0.125, 0.1, -0.125 }},
                {"DASHDOTDOT", new double[] { 0.5, -0.125, 0.1, -0.125, 0.1, -0.125 }}
            };
            
            // Each pattern lists alternating segment lengths, positive for a dash and negative for
            // a gap. A name the table already finds is not added again, so calling this twice on
            // one document adds nothing the second time.
            foreach (var pattern in lineTypePatterns)
            {
                if (doc.Linetypes.Find(pattern.Key, true) < 0)
                {
                    doc.Linetypes.Add(pattern.Key, pattern.Value);
                }
            }
        }

        /// <summary>
        /// Turns a 0-4 code into a document linetype index by name. The names for codes 1 to 4 must
        /// match the keys added in CreateLineTypes; code 0 and any other code look up Continuous.
        /// </summary>
        private int GetLineTypeIndex(RhinoDoc doc, int lineTypeCode)
        {
            switch (lineTypeCode)
            {
                case 0: return doc.Linetypes.Find("Continuous", true);
                case 1: return doc.Linetypes.Find("DASHED", true);
                case 2: return doc.Linetypes.Find("DOTTED", true);
                case 3: return doc.Linetypes.Find("DASHDOT", true);
                case 4: return doc.Linetypes.Find("DASHDOTDOT", true);
                default: return doc.Linetypes.Find("Continuous", true);
            }
        }

        /// <summary>
        /// Converts a wrapped Grasshopper value into Rhino geometry that the document can hold.
        /// Circles, arcs, rectangles and lines become NURBS curves.
        /// </summary>
        private GeometryBase ProcessGeometry(IGH_GeometricGoo goo)
        {
            switch (goo)
            {
                case GH_Curve curve: return curve.Value;
                case GH_Brep brep: return brep.Value;
                case GH_Surface surface: return surface.Value;
                case GH_Mesh mesh: return mesh.Value;
                // The document holds points as Point objects, so the bare Point3d is wrapped.
                case GH_Point point: return new Rhino.Geometry.Point(point.Value);
                // A box is stored as a Brep.
                case GH_Box box: return box.Value.ToBrep();
                case GH_Circle circle: return circle.Value.ToNurbsCurve();
                case GH_Arc arc: return arc.Value.ToNurbsCurve();
                case GH_Rectangle rectangle: return rectangle.Value.ToNurbsCurve();
                case GH_Line line: return line.Value.ToNurbsCurve();
                // Any other type returns null, and the callers skip it without a warning, so
                // unconverted items drop out of the export.
                default: return null;
            }
        }

        /// <summary>
        /// Builds a visible, unlocked layer with the given colour, linetype and plot weight and
        /// returns its document index, or a negative value if the table did not accept it.
        /// SolveInstance skips the layer in that case.
        /// </summary>
        private int CreateLayer(RhinoDoc doc, string layerName, Color layerColor, int lineTypeCode, double lineWeight)
        {
            var layer = new Layer
            {
                Name = layerName,
                IsVisible = true,
                IsLocked = false,
                Color = layerColor,
                LinetypeIndex = GetLineTypeIndex(doc, lineTypeCode),
                PlotWeight = lineWeight
            };
            
            int layerIndex = doc.Layers.Add(layer);
            // After a successful add, the plot weight is set again on the layer held by the table.
            if (layerIndex >= 0)
            {
                // Ensure the layer settings are properly applied
                doc.Layers[layerIndex].PlotWeight = lineWeight;
            }
            
            return layerIndex;
        }

        /// <summary>
        /// Builds attributes that place an object on the given layer with colour, linetype and plot
        /// weight all ByLayer, so the layer's settings decide how it looks in the DWG.
        /// </summary>
        private ObjectAttributes CreateObjectAttributes(int layerIndex, double? overrideLineWeight = null)
        {
            var attributes = new ObjectAttributes
            {
                LayerIndex = layerIndex,
                ColorSource = ObjectColorSource.ColorFromLayer,
                LinetypeSource = ObjectLinetypeSource.LinetypeFromLayer,
                PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromLayer
            };
            
            // Only override if specifically needed
            if (overrideLineWeight.HasValue)
            {
                // Passing a weight switches only the plot weight to the object's own value; colour
                // and linetype stay ByLayer. Every call in this component leaves it out.
                attributes.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject;
                attributes.PlotWeight = overrideLineWeight.Value;
            }
            
            return attributes;
        }

        /// <summary>
        /// Turns a list of geometry into a block definition named blockName with its base point at
        /// the world origin. It returns the definition index, or -1 when the list is empty or none
        /// of it could be added. The parts keep their coordinates, so an instance's translation is
        /// added on top: a part at (5,0,0) inserted at (10,0,0) ends up at (15,0,0).
        /// </summary>
        private int CreateBlockWithByLayerAttributes(RhinoDoc doc, string blockName, List<GeometryBase> geometries, int targetLayerIndex)
        {
            if (geometries.Count == 0) return -1;

            // Add geometries to document temporarily with ByLayer attributes
            var tempObjectIds = new List<Guid>();
            
            // Each piece is first added to the document as a normal object on the target layer, so
            // it gets ByLayer attributes that the definition can take over.
            foreach (var geometry in geometries)
            {
                var attributes = CreateObjectAttributes(targetLayerIndex); // Use ByLayer attributes
                var objId = doc.Objects.Add(geometry, attributes);
                if (objId != Guid.Empty)
                {
                    tempObjectIds.Add(objId);
                }
            }

            // If the document rejected every piece, there is nothing to define.
            if (tempObjectIds.Count == 0) return -1;

            // Select the objects for block creation
            doc.Objects.UnselectAll();
            // Clearing the selection first matters: geometry and attributes are read back from
            // whatever is selected, so any leftover selection would be pulled into this block.
            foreach (var objId in tempObjectIds)
            {
                doc.Objects.Select(objId);
            }

            // Create block from selected objects, each part keeping its target-layer attributes
            var selectedGeometries = doc.Objects.GetSelectedObjects(false, false)
                                              .Select(obj => obj.Geometry)
                                              .ToList();
            // Both lists come from separate GetSelectedObjects calls and are paired by position,
            // so geometry and attributes line up only while the selection stays the same between
            // the two calls.
            var selectedAttributes = doc.Objects.GetSelectedObjects(false, false)
                                              .Select(obj => obj.Attributes)
                                              .ToList();
            
            // The definition is registered under the given name with a description and the origin
            // as base point. The caller treats a negative result as failure.
            var blockIndex = doc.InstanceDefinitions.Add(
                blockName,
                $"Block definition: {blockName}",
                Point3d.Origin,
                selectedGeometries,
                selectedAttributes
            );

            // Remove temporary objects
            foreach (var objId in tempObjectIds)
            {
                // The temporary objects are deleted after the definition is added, so they are not
                // written to the DWG as loose objects beside the block.
                doc.Objects.Delete(objId, true);
            }
            // Leaves the selection empty, so the next block built in the same document starts from
            // nothing selected.
            doc.Objects.UnselectAll();

            return blockIndex;
        }

        /// <summary>
        /// Runs the whole export for one solve in a fixed order: linetypes, layers, block
        /// definitions, plain objects, block instances, then the file write. Layers must exist
        /// before anything that refers to them, and block definitions must exist before instances
        /// point at them.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get organized input structures
            GH_Structure<IGH_GeometricGoo> geometriesTree = new GH_Structure<IGH_GeometricGoo>();
            GH_Structure<IGH_GeometricGoo> blockGeometriesTree = new GH_Structure<IGH_GeometricGoo>();
            GH_Structure<GH_String> layerNamesTree = new GH_Structure<GH_String>();
            GH_Structure<IGH_Goo> layerColorsTree = new GH_Structure<IGH_Goo>();
            GH_Structure<GH_Integer> layerLineTypesTree = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Number> layerLineWeightsTree = new GH_Structure<GH_Number>();
            GH_Structure<GH_String> blockNamesTree = new GH_Structure<GH_String>();
            GH_Structure<GH_Point> blockInsertPointsTree = new GH_Structure<GH_Point>();

            // The trees are read by input position, matching the registration order in
            // RegisterInputParams.
            DA.GetDataTree(0, out geometriesTree);
            DA.GetDataTree(1, out blockGeometriesTree);
            DA.GetDataTree(2, out layerNamesTree);
            DA.GetDataTree(3, out layerColorsTree);
            DA.GetDataTree(4, out layerLineTypesTree);
            DA.GetDataTree(5, out layerLineWeightsTree);
            DA.GetDataTree(6, out blockNamesTree);
            DA.GetDataTree(7, out blockInsertPointsTree);

            // If both geometry inputs are empty there is nothing to export, so the outputs stay
            // unset and no document is created.
            if (geometriesTree.DataCount == 0 && blockGeometriesTree.DataCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No geometries to export");
                return;
            }

            // Create temporary Rhino document
            var doc = RhinoDoc.CreateHeadless(null);
            var summary = new List<string>();
            
            // Everything after the document is created sits in try/finally, so the headless
            // document is disposed on success, on the failed-write return and on any exception.
            try
            {
                // Create line types
                CreateLineTypes(doc);

                // Counters used for the final summary and the closing remark.
                int totalObjectsAdded = 0;
                int totalBlockInstancesAdded = 0;
                int totalLayersCreated = 0;
                
                // Maps each unique block name to its definition index. Only successfully created
                // definitions are added, and this dictionary also drives the duplicate-name check
                // below.
                var blockDefinitions = new Dictionary<string, int>(); // block name -> doc index
                // Both dictionaries are filled together for each layer that was created, so every
                // key in layerMapping also has a name in layerNames.
                var layerMapping = new Dictionary<int, int>(); // GH index -> Doc index
                var layerNames = new Dictionary<int, string>(); // GH index -> layer name
                
                // Process layers first
                var layerIndices = new HashSet<int>();
                
                // Collect all layer indices from both simple and block geometries
                foreach (var path in geometriesTree.Paths)
                {
                    // Only the first path element matters here, so {2}, {2;0} and {2;5;1} all
                    // refer to layer 2. A path with no elements is ignored.
                    if (path.Length >= 1) // Format: {layer_index}
                        layerIndices.Add(path.Indices[0]);
                }
                
                // Block branches add their layer too, so a layer that holds only blocks is still
                // created.
                foreach (var path in blockGeometriesTree.Paths)
                {
                    if (path.Length >= 1) // Format: {layer_index;block_index}
                        layerIndices.Add(path.Indices[0]);
                }

                // Create layers
                foreach (var layerIndex in layerIndices.OrderBy(x => x))
                {
                    // Layers are created in ascending index order. Each layer reads its name,
                    // colour, linetype and weight from path {index;0} of the matching trees,
                    // whatever the geometry paths look like.
                    var layerPath = new GH_Path(layerIndex, 0);
                    
                    // Get layer name
                    string layerName = $"Layer_{layerIndex:D2}";
                    // Without a name, the layer is called Layer_ followed by the index padded to
                    // two digits, e.g. Layer_03 for 3 and Layer_12 for 12.
                    if (layerNamesTree.PathExists(layerPath) && layerNamesTree.get_DataList(layerPath).Count > 0)
                    {
                        // The name is used as given, with no check against other layers; if the
                        // add then fails, the warning below reports it.
                        layerName = layerNamesTree.get_DataList(layerPath)[0].Value;
                    }

                    // Get additional layer properties
                    var layerColor = GetLayerColor(layerColorsTree, layerPath);
                    // Line type and weight fall back to continuous and 0.25 mm when their inputs
                    // have nothing for this layer.
                    int lineType = GetLayerLineType(layerLineTypesTree, layerPath);
                    double lineWeight = GetLayerLineWeight(layerLineWeightsTree, layerPath);

                    // Create the layer
                    int docLayerIndex = CreateLayer(doc, layerName, layerColor, lineType, lineWeight);
                    // A failed layer is left out of layerMapping, so its plain geometries are
                    // skipped and its block instances are not placed.
                    if (docLayerIndex < 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Layer '{layerName}' could not be created");
                        continue;
                    }
                    layerMapping[layerIndex] = docLayerIndex;
                    layerNames[layerIndex] = layerName;
                    totalLayersCreated++;

                    // Enhanced logging for layer creation
                    string colorDescription = layerColor.IsNamedColor ? layerColor.Name : $"RGB({layerColor.R},{layerColor.G},{layerColor.B})";
                    // Colours built from RGB values, including every ACI lookup, are not named and
                    // print as RGB(r,g,b). A colour made from a name such as "Red" prints its
                    // name.
                    summary.Add($"Layer '{layerName}' created: Color {colorDescription}, LineType: {GetLineTypeName(lineType)}, Weight: {lineWeight}mm");
                }

                // Create block definitions first (they need to reference doc layers)
                var blockNameMapping = new Dictionary<GH_Path, string>(); // Track original to unique block names
                
                // Each branch with at least two path elements becomes one block definition.
                // One-element paths in this tree count toward layer creation above but produce no
                // block.
                foreach (var path in blockGeometriesTree.Paths)
                {
                    if (path.Length >= 2) // Format: {layer_index;block_index}
                    {
                        int layerIndex = path.Indices[0];
                        int blockIndex = path.Indices[1];
                        
                        // Get block name (specific to this block)
                        string blockName = $"Block_L{layerIndex}_B{blockIndex}"; // Default
                        // The name is looked up at the exact same path in the Block Names tree.
                        // Without a match, the default is built from both indices, e.g.
                        // Block_L1_B0 for path {1;0}.
                        if (blockNamesTree.PathExists(path) && blockNamesTree.get_DataList(path).Count > 0)
                        {
                            blockName = blockNamesTree.get_DataList(path)[0].Value;
                        }

                        // Generate unique block name if duplicate exists
                        string uniqueBlockName = blockName;
                        // Duplicates get a numeric suffix: if 'Wall' is already defined, the next
                        // becomes 'Wall_1', then 'Wall_2'. Only names whose definition succeeded
                        // are in blockDefinitions, so a name can be used again when its earlier
                        // block failed.
                        int nameCounter = 1;
                        while (blockDefinitions.ContainsKey(uniqueBlockName))
                        {
                            uniqueBlockName = $"{blockName}_{nameCounter}";
                            nameCounter++;
                        }
                        // The final name is stored per path, so the instance loop can find the
                        // definition made for this exact branch.
                        blockNameMapping[path] = uniqueBlockName;

                        // Collect block geometries
                        var blockGeometries = new List<GeometryBase>();
                        // Items that ProcessGeometry cannot convert are dropped. A branch made
                        // only of such items gets no definition, and its instance later triggers a
                        // warning.
                        foreach (var goo in blockGeometriesTree.get_DataList(path))
                        {
                            var geometry = ProcessGeometry(goo);
                            if (geometry != null)
                                blockGeometries.Add(geometry);
                        }

                        // If the block's layer was not created, the block's parts go on document
                        // layer index 0 instead.
                        if (blockGeometries.Count > 0)
                        {
                            // Get the target layer for this block definition
                            int targetLayerIndex = layerMapping.ContainsKey(layerIndex) ? layerMapping[layerIndex] : 0;
                            
                            // Create block definition using ByLayer attributes
                            int blockDocIndex = CreateBlockWithByLayerAttributes(doc, uniqueBlockName, blockGeometries, targetLayerIndex);
                            // A name is registered only once the definition exists, so the
                            // instance loop can tell created blocks from failed ones.
                            if (blockDocIndex >= 0)
                            {
                                blockDefinitions[uniqueBlockName] = blockDocIndex;
                                // This is for the summary only: when the layer is unmapped, the
                                // text says Layer_0, matching the index-0 fallback used above.
                                string targetLayerName = layerNames.ContainsKey(layerIndex) ? layerNames[layerIndex] : "Layer_0";
                                summary.Add($"Block Definition '{uniqueBlockName}': {blockGeometries.Count} objects (target layer: {targetLayerName})");
                            }
                        }
                    }
                }

                // Add simple geometries directly to layers (ByLayer properties)
                foreach (var path in geometriesTree.Paths)
                {
                    // Plain geometry goes directly on the mapped layer; branches whose layer was
                    // not created are skipped without a warning.
                    if (path.Length >= 1) // Format: {layer_index}
                    {
                        int layerIndex = path.Indices[0];
                        if (layerMapping.ContainsKey(layerIndex))
                        {
                            int docLayerIndex = layerMapping[layerIndex];
                            string layerName = layerNames[layerIndex];
                            int addedToLayer = 0;

                            foreach (var goo in geometriesTree.get_DataList(path))
                            {
                                var geometry = ProcessGeometry(goo);
                                if (geometry != null)
                                {
                                    // Create attributes that inherit from the layer
                                    var attributes = CreateObjectAttributes(docLayerIndex);
                                    
                                    // Objects the document rejects are not counted, so the totals
                                    // reflect what the document accepted.
                                    if (doc.Objects.Add(geometry, attributes) != Guid.Empty)
                                    {
                                        totalObjectsAdded++;
                                        addedToLayer++;
                                    }
                                }
                            }
                            
                            // Layers that ended with no accepted objects add no summary line.
                            if (addedToLayer > 0)
                            {
                                summary.Add($"Layer '{layerName}': {addedToLayer} simple geometries added");
                            }
                        }
                    }
                }

                // Create block instances (which will ByLayer from the target layer)
                foreach (var path in blockGeometriesTree.Paths)
                {
                    // Each block branch places exactly one instance of its own definition, on the
                    // same layer that the definition's parts were given.
                    if (path.Length >= 2) // Format: {layer_index;block_index}
                    {
                        int layerIndex = path.Indices[0];
                        if (layerMapping.ContainsKey(layerIndex))
                        {
                            int docLayerIndex = layerMapping[layerIndex];
                            string layerName = layerNames[layerIndex];

                            // Get the unique block name that was used for definition
                            if (!blockNameMapping.ContainsKey(path))
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Block name mapping not found for path {path}");
                                continue;
                            }
                            
                            string blockName = blockNameMapping[path];
                            
                            if (!blockDefinitions.ContainsKey(blockName))
                            {
                                // Reached when the branch had no convertible geometry or its
                                // definition could not be added; that instance is skipped with a
                                // warning.
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Block definition '{blockName}' not found for path {path}");
                                continue;
                            }
                            int blockDocIndex = blockDefinitions[blockName];

                            // Get insertion point (one per block)
                            Point3d insertPoint = Point3d.Origin;
                            // The insertion point is read at the same path as the block geometry,
                            // only its first point is used, and the origin is the default. Because
                            // the definition's base point is the origin, the translation moves the
                            // whole block by this vector, e.g. (10,0,0) shifts every part 10 units
                            // along X.
                            if (blockInsertPointsTree.PathExists(path) && blockInsertPointsTree.get_DataList(path).Count > 0)
                            {
                                insertPoint = blockInsertPointsTree.get_DataList(path)[0].Value;
                            }

                            // Block instances should ByLayer inherit from target layer
                            var attributes = CreateObjectAttributes(docLayerIndex);
                            
                            // Create transform for moving block instance
                            var blockTransform = Transform.Translation(insertPoint - Point3d.Origin);

                            // Add block instance with ByLayer attributes
                            if (doc.Objects.AddInstanceObject(blockDocIndex, blockTransform, attributes) != Guid.Empty)
                            {
                                totalBlockInstancesAdded++;
                                summary.Add($"Block instance '{blockName}' added to layer '{layerName}' at {insertPoint}");
                            }
                            else
                            {
                                // A rejected instance is reported but does not stop the rest of
                                // the export.
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Failed to create block instance '{blockName}' on layer '{layerName}'");
                            }
                        }
                    }
                }

                // Export to DWG
                var tempDwgPath = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid()}.dwg");
                
                // The file goes to a unique temporary path, and the .dwg extension tells WriteFile
                // which format to write. The options suppress dialogs and write all objects, not
                // only selected ones.
                var options = new FileWriteOptions
                {
                    SuppressDialogBoxes = true,
                    WriteGeometryOnly = false,
                    WriteSelectedObjectsOnly = false
                };

                // On a failed write, the error is reported and the method returns; the finally
                // block still disposes the document.
                if (!doc.WriteFile(tempDwgPath, options))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to export DWG file");
                    return;
                }

                // Read file and encode to Base64
                var dwgBytes = File.ReadAllBytes(tempDwgPath);
                // The whole file is read into memory and Base64-encoded, so the output string is
                // about four thirds of the file size.
                var base64Dwg = Convert.ToBase64String(dwgBytes);

                // Clean up temp file
                try { File.Delete(tempDwgPath); } catch {}

                // Generate summary
                var finalSummary = new List<string>
                {
                    "=== DWG EXPORT SUMMARY ===",
                    $"Total Layers: {totalLayersCreated}",
                    $"Total Simple Objects: {totalObjectsAdded}",
                    $"Total Block Instances: {totalBlockInstancesAdded}",
                    $"Total Block Definitions: {blockDefinitions.Count}",
                    $"File Size: {dwgBytes.Length / 1024.0:F2} KB",
                    "=== LAYER DETAILS ==="
                };
                // The totals header comes first, then the layer, block definition and instance
                // lines in the order they were logged. File size is shown in KB with two decimals,
                // e.g. 2560 bytes gives 2.50 KB.
                finalSummary.AddRange(summary);

                // Set outputs
                DA.SetData(0, base64Dwg);
                // Outputs are set only here, after the file has been written and read back.
                DA.SetDataList(1, finalSummary);

                // The remark shows the three main counts on the component itself.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, 
                    $"Export successful: {totalLayersCreated} layers, {totalObjectsAdded} objects, {totalBlockInstancesAdded} block instances");
            }
            catch (Exception ex)
            {
                // Any exception from the steps above becomes an error message, and the outputs
                // stay unset for this solve.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Export failed: {ex.Message}");
            }
            finally
            {
                // Disposes the headless document in every outcome.
                doc?.Dispose();
            }
        }

        /// <summary>
        /// Icon shown on the canvas, taken from the project's embedded resources.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.btb_dwg;
        
        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// the same for existing files to load it.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("03fa2cb2-5d05-4491-8ff6-c761f38d1c3d"); }
        }
    }

    
}
