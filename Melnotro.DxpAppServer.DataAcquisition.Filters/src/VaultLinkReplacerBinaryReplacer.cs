/*
 * Text substitution filter for files with one configured extension. Each matching file is read
 * whole, every dictionary key is replaced by its value, and the file is written back over itself
 * in the encoding it was read with. Subclasses choose the extension by setting FileExtention in
 * their constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Melnotro.Sdk.FormatToolkit;
using Melnotro.Sdk.DxpAppServer;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    public class VaultLinkReplacerBinaryReplacer : AcquisitionDataFilterFilesAbstract
    {
        private string fileExtention = "";
        public string FileExtention
        {
            get { return fileExtention; }
            set { fileExtention = value; }
        }

        protected override void DoProcessFile(IFilterExecutionParameters configuration, string extention, string filename)
        {
            // Both sides are upper-cased, so a configured ".SimModel" matches ".SIMMODEL" or
            // ".simmodel" alike.
            if (extention.ToUpper() == FileExtention.ToUpper())
            {
                // read: a byte order mark names the encoding, else each byte is read as one
                // character (Latin-1), so bytes in any other encoding are written back unchanged
                string content;
                Encoding encoding;
                using (var theFile = new StreamReader(filename, Encoding.GetEncoding("iso-8859-1"), true))
                {
                    content = theFile.ReadToEnd();
                    encoding = theFile.CurrentEncoding;
                }
                // replace
                foreach (var kvp in configuration.Dictionary )
                {
                    // Replacements are applied one after another in dictionary order, so text
                    // produced by one replacement can be replaced again by a later key.
                    content = content.Replace(kvp.Key, kvp.Value);
                }
                // write
                using (var storeFile = new StreamWriter(filename, false, encoding))
                {
                    storeFile.Write(content);
                }
            }
        }
    }
}
