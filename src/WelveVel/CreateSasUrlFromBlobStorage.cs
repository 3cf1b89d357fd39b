/*
 * Makes a read-only, time-limited URL for one blob in Azure Blob Storage. The account name and key
 * are cut out of the connection string by hand to sign a shared-key SAS. The same connection
 * string also builds the client that supplies the blob's base URI. The signed query is appended to
 * that URI after "?". Any exception from parsing, client creation or signing becomes an error
 * message.
 */
using System;
using Grasshopper.Kernel;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;

namespace WelveVel
{
    public class CreateSasUrlFromBlobStorage : GH_Component
    {
        public CreateSasUrlFromBlobStorage()
          : base("SAS URL from Azure Blob Storage", "SasUrlFromAzBlob", "Create a SAS URL for a file from an Azure Blob Storage account", "SelnoLor", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Connection String", "S", "Connection string to Azure Blob Storage", GH_ParamAccess.item);
            pManager.AddTextParameter("Container", "C", "Container name", GH_ParamAccess.item);
            pManager.AddTextParameter("Blob", "B", "Blob name", GH_ParamAccess.item);
            // The default of 3600 seconds makes the URL valid for one hour.
            pManager.AddIntegerParameter("Timeout (seconds)", "T", "SAS URL Timeout in seconds", GH_ParamAccess.item, 3600);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("SAS URL", "URL", "URL to access the file with SAS token", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string connectionString = null;
            string containerName = null;
            string blobName = null;
            // This value is overwritten by GetData; when the input is left unconnected, the
            // parameter default of 3600 applies.
            int timeout = 3600;

            if (!DA.GetData(0, ref connectionString)) return;
            if (!DA.GetData(1, ref containerName)) return;
            if (!DA.GetData(2, ref blobName)) return;
            if (!DA.GetData(3, ref timeout)) return;

            try
            {
                // Parse connection string
                var connectionParts = connectionString.Split(';');
                string accountName = null;
                string accountKey = null;

                // Parts are split on ';' and matched on a case-insensitive prefix. From
                // "AccountName=acct;AccountKey=k1==", the name is "acct" and the key is "k1==",
                // with its trailing '=' padding kept because only the prefix is removed.
                foreach (var part in connectionParts)
                {
                    if (part.StartsWith("AccountName=", StringComparison.InvariantCultureIgnoreCase))
                        accountName = part.Substring("AccountName=".Length);
                    else if (part.StartsWith("AccountKey=", StringComparison.InvariantCultureIgnoreCase))
                        accountKey = part.Substring("AccountKey=".Length);
                }

                // Signing needs both the name and the key. This exception's text is what the catch
                // shows.
                if (string.IsNullOrEmpty(accountName) || string.IsNullOrEmpty(accountKey))
                    throw new Exception("Invalid connection string: missing AccountName or AccountKey.");

                // Create BlobServiceClient
                var blobServiceClient = new BlobServiceClient(connectionString);
                // Getting the container and blob clients does not contact the service, so a URL is
                // produced even for a blob that does not exist.
                var containerClient = blobServiceClient.GetBlobContainerClient(containerName);
                var blobClient = containerClient.GetBlobClient(blobName);

                // Generate SAS URL
                Azure.Storage.StorageSharedKeyCredential credential = new StorageSharedKeyCredential(accountName, accountKey);

                // Create a SAS token that's valid for a specified time
                var builder = new BlobSasBuilder
                {
                    BlobContainerName = containerName,
                    BlobName = blobName,
                    Resource = "b",
                    StartsOn = DateTimeOffset.UtcNow,
                    ExpiresOn = DateTimeOffset.UtcNow.AddSeconds(timeout)
                };

                // Only read access is granted. The token's expiry is StartsOn plus the timeout,
                // for example one hour after now for 3600.
                builder.SetPermissions(BlobContainerSasPermissions.Read);

                // The token is signed locally with the account key, with no call to the service.
                var sasToken = builder.ToSasQueryParameters(credential).ToString();

                // Output the SAS URL
                string sasUrl = String.Format("{0}?{1}", blobClient.Uri, sasToken);
                // The result is the blob's URI, then "?", then the token query string.
                DA.SetData(0, sasUrl);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.btb_azb;

        public override Guid ComponentGuid
        {
            get { return new Guid("02df1c34-4f8c-4bf4-832a-3bc90e8788a1"); }
        }
    }
}
