/*
 * Extension methods on the filter execution parameters that look up replacement values, run a
 * block of lookups while recording failures, and then fail once if anything was recorded.
 * GetReplacementValue throws KeyNotFoundException tagged with the missing key. Safe catches that
 * exception and adds a message to ErrorList, so several blocks can report before CheckResults
 * throws them all together.
 */
using System;
using System.Text;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    public static class IFilterConfigurationExtention
    {
        public static string GetReplacementValue(this Melnotro.Sdk.DxpAppServer.IFilterExecutionParameters filter, string input)
        {
            // Null or empty input maps to empty, so an unset reference stays unset rather than
            // counting as a missing key.
            if (input == null || input == string.Empty)
            {
                return string.Empty;
            }

            try
            {
                return filter.Dictionary[input];
            }
            catch(System.Collections.Generic.KeyNotFoundException ex)
            {
                // The key is stored on the exception so that Safe can name it in its error
                // message.
                ex.Data["Key"] = input;
                throw ex;
            }
        }

        public static bool Safe(this Melnotro.Sdk.DxpAppServer.IFilterExecutionParameters filter, string blockName, Action proc)
        {
            try
            {
                proc();
                return true;
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                var docName = filter.Revision != null ? filter.Revision.HRID : "";
                filter.ErrorList.Add(string.Format("Could not resolve key references in {0} for {1} ({2})", docName, blockName, ex.Data["Key"]));
                return false;
            }
        }

        public static void CheckResults(this Melnotro.Sdk.DxpAppServer.IFilterExecutionParameters filter)
        {
            if (!filter.ErrorList.IsEmpty)
            {
                var sb = new StringBuilder();
                foreach(var line in filter.ErrorList)
                {
                    sb.AppendLine(line);
                }

                throw new ApplicationException(sb.ToString());
            }
        }
    }
}
