using System;
using System.Collections.Generic;
using System.IO;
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
            var parser = new MelnotroDesignerParser();

            if (extention.ToUpper() == FileExtention.ToUpper())
            {
                // read
                var theFile = new StreamReader(filename);
                var content = theFile.ReadToEnd();
                theFile.Close();
                // replace
                foreach (var kvp in configuration.Dictionary )
                {
                    content = content.Replace(kvp.Key, kvp.Value);
                }
                // write
                var storeFile = new StreamWriter(filename);
                storeFile.Write(content);
                storeFile.Close();
            }
        }
    }
}
