/*
 * Serves script, style and image files embedded in this assembly, and picks the response content
 * type from the file extension.
 */
using System.Web.Mvc;

namespace Melnotro.Classes
{
    public class ResourcesCommonController : Controller
    {
        public ActionResult GetResource(string file)
        {
            string contentType;
            string fileExtention = string.Empty;
            // LastIndexOf takes only the final extension, so "a.min.js" gives "js"; a name with no
            // dot gets an empty extension and falls to the default case.
            int extentionIndex = file.LastIndexOf('.');

            if (extentionIndex > -1)
            {
                fileExtention = file.Substring(extentionIndex + 1);
            }

            switch (fileExtention.ToUpperInvariant())
            {
                case "JS":
                    contentType = "text/javascript";
                    break;

                case "CSS":
                    contentType = "text/css";
                    break;

                case "PNG":
                    contentType = "image/png";
                    break;
                    
                case "GIF":
                    contentType = "image/gif";
                    break;

                default:
                    return null; // wrong type
            }
            
            try
            {
                using (var resource = GetResourceStream(file))
                {
                     // The bytes go straight to the response stream, and Content(null,
                     // contentType) then only sets the content type; an unknown name gives a null
                     // stream, so CopyTo throws and the catch answers 404.
                     resource.CopyTo(Response.OutputStream);
                }
                
                return Content(null, contentType);
            }
            catch
            {
                return HttpNotFound(); // exception!!!
            }
        }

        System.IO.Stream GetResourceStream(string file)
        {
            // Resource names are the namespace prefix plus the requested name, so "site.css" looks
            // up "Melnotro.Classes.site.css".
            return typeof(ResourcesCommonController).Assembly.GetManifestResourceStream("Melnotro.Classes." + file);
        }
    }
}
