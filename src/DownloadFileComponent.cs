/*
 * A Grasshopper component that downloads the file at a URL and saves it in a folder that already
 * exists, naming the file after the last segment of the URL's path, then outputs the saved path.
 * Both inputs and the folder are checked first, and any failed check stops the solve with an error
 * before any network access. Any exception from parsing the URL, downloading or writing is
 * reported as an error, and no path is output.
 */
using System;
using System.Net.Http;
using System.IO;
using Grasshopper.Kernel;

/// <summary>
/// Component to download a file from a public URL and save it to a specified folder.
/// </summary>
public class DownloadFileComponent : GH_Component
{
    public DownloadFileComponent()
        : base("Download File", "FileDL", "Downloads a file from a public URL and saves it to a specified folder.", "SelnoLor", "Imports")
    {
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("URL", "U", "The public URL of the file to download.", GH_ParamAccess.item);
        pManager.AddTextParameter("Folder", "F", "The folder where the file should be saved.", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter("File Path", "P", "The full path of the downloaded file.", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        string url = string.Empty;
        string folder = string.Empty;

        // Retrieve inputs
        if (!DA.GetData(0, ref url))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide a valid URL.");
            return;
        }
        if (!DA.GetData(1, ref folder))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please provide a valid folder path.");
            return;
        }

        // The folder is never created here, so a missing folder ends the solve.
        if (!Directory.Exists(folder))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The specified folder does not exist.");
            return;
        }

        // new Uri throws for a relative or malformed URL, and that exception is reported by the
        // catch below.
        try
        {
            // Extract filename from URL
            string filename = Path.GetFileName(new Uri(url).AbsolutePath);
            // Only the URL's path is used, so the query is dropped: a URL whose path is
            // "/a/b/plan.dxf" and has a "?v=1" query saves as "plan.dxf". If the path ends in "/",
            // the file name is empty and the write targets the folder path itself.
            string filePath = Path.Combine(folder, filename);

            // Download file
            using (HttpClient client = new HttpClient())
            {
                // Result blocks the solve until the whole body is in memory. A non-success HTTP
                // status throws, and the exception's message reaches the catch.
                byte[] fileBytes = client.GetByteArrayAsync(url).Result;
                // WriteAllBytes overwrites a file that already has the same name.
                File.WriteAllBytes(filePath, fileBytes);
            }

            // Output the file path
            DA.SetData(0, filePath);
        }
        catch (Exception ex)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error downloading file: " + ex.Message);
        }
    }

    protected override System.Drawing.Bitmap Icon => WelveVel.Properties.Resources.btb_dxf;

    public override Guid ComponentGuid
    {
        get { return new Guid("d53449ed-5a4b-48ae-8dd1-3ff1f45fceff"); }
    }
}
