/*
 * Saves uploaded image files from a form under wwwroot/images and returns a public URL for each
 * saved file. Files under the "images" form key are filtered by extension, renamed with a
 * timestamp prefix, checked to stay inside the folder, and written. Any exception replaces the
 * result with an empty list and sets an error, though files already written stay on disk.
 */
using Microsoft.AspNetCore.Http;
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;
using DRAVIRIO.Tickets.API.Service;

namespace DRAVIRIO.Tickets.API.Service
{
    public class ImageService : BaseService
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        public List<string> Upload(IFormCollection dataCollections)
        {
            try
            {
                var files = dataCollections.Files.GetFiles("images");
                var urls = new List<string>();

                if (files.Count > 0)
                {
                    var folderName = Directory.GetCurrentDirectory() + "/wwwroot/images/";
                    if (!Directory.Exists(folderName)) Directory.CreateDirectory(folderName);
                    var basePath = Path.GetFullPath(folderName);

                    foreach (var formFile in files)
                    {
                        // Only image files go to the public images folder.
                        if (!ImageExtensions.Contains(Path.GetExtension(formFile.FileName).ToLowerInvariant())) continue;
                        // The prefix has ten-thousandth-of-a-second resolution, and GetFileName
                        // drops any directory part of the client name, e.g. "a/b/cat.png" becomes
                        // "<stamp>-cat.png". Two equal names in the same tick overwrite each
                        // other, because FileMode.Create replaces an existing file.
                        var fileName = DateTime.Now.ToString("yyyyMMddHHmmssffff") + "-" + Path.GetFileName(formFile.FileName);
                        var fullPath = folderName + fileName;
                        if (!Path.GetFullPath(fullPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) continue;
                        using (var stream = new FileStream(fullPath, FileMode.Create))
                        {
                            formFile.CopyTo(stream);
                            // No separator is added after urlbase, so that setting must supply any
                            // trailing slash.
                            urls.Add(ConfigurationManager.AppSetting["urlbase"] + "images/" + fileName);
                        }
                    }
                }
                return urls;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return new List<string>();
            }
        }
    }
}
