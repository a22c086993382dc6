/*
 * Holds the default settings for one content type: its target folder path and folder type,
 * lifecycle, revision naming scheme and item name template.
 */
namespace Melnotro.DxpAppServer.DataAcquisition
{
    public class AcquisitionServerDefault
    {
        public string ContentTypeGuid { get; set; }
        public string FolderPath { get; set; }
        public string LifeCycleGuid { get; set; }
        public string NamingSchemeGuid { get; set; }
        public string ItemNamingTemplate { get; set; }
        public string FolderTypeGuid { get; set; }
    }
}
