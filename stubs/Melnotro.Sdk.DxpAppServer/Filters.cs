/*
 * Stand-in for the filter contract of the maker's Vault SDK (Melnotro.Sdk.DxpAppServer), which
 * cannot be had. Only the members that the data acquisition service and its filter plug-ins call.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Melnotro.Sdk.DxpAppServer
{
    public interface IAcquisitionFilter
    {
        string Guid { get; }
        string Name { get; }
        bool IsSystem { get; }
    }

    public interface IAcquisitionFilterData : IAcquisitionFilter
    {
        void Process(IFilterExecutionParameters configuration, string dataFolder);
        List<string> SupportedContentTypes { get; }
    }

    public interface IAcquisitionFilterMeta : IAcquisitionFilter
    {
        void ProcessItem(IFilterExecutionParameters configuration, VaultObject obj);
    }

    public interface IFilterExecutionParameters
    {
        Dictionary<string, string> Dictionary { get; }
        IVault SourceVault { get; }
        IVault TargetVault { get; }
        VaultItemRevision Revision { get; }
        ConcurrentBag<string> ErrorList { get; }
        AcquisitionFilterSettings FilterSettings { get; }
    }

    public abstract class AcquisitionFilterAbstract : IAcquisitionFilter
    {
        public string Guid { get; protected set; }
        public string Name { get; protected set; }
        public string Description { get; protected set; }
        public bool IsSystem { get; protected set; }
    }

    public abstract class AcquisitionDataFilterAbstract : AcquisitionFilterAbstract
    {
        private readonly List<string> supportedContentTypes = new List<string>();
        public List<string> SupportedContentTypes { get { return supportedContentTypes; } }
    }

    /// <summary>
    /// Hands every file under the data folder, sub-folders included, to DoProcessFile with its
    /// extension upper-cased and the dot kept (".SCHDOC").
    /// </summary>
    public abstract class AcquisitionDataFilterFilesAbstract : AcquisitionDataFilterAbstract
    {
        public void Process(IFilterExecutionParameters configuration, string dataFolder)
        {
            foreach (string file in Directory.GetFiles(dataFolder, "*", SearchOption.AllDirectories))
                DoProcessFile(configuration, Path.GetExtension(file).ToUpperInvariant(), file);
        }

        protected abstract void DoProcessFile(IFilterExecutionParameters configuration, string extention, string filename);
    }

    /// <summary>
    /// A filter's settings as the user sees and saves them (one XML file per filter).
    /// </summary>
    public class AcquisitionFilterSettings
    {
        public class AcquisitionFilterParameter
        {
            public class ParameterItem
            {
                public string Name;
                public string Value;
            }

            public List<ParameterItem> Items = new List<ParameterItem>();
        }

        public string Guid;
        public string Name;
        public bool IsSystem;
        public bool IsEnabled = true;
        public List<AcquisitionFilterParameter> Params = new List<AcquisitionFilterParameter>();

        /// <summary>Takes the filter's identity.</summary>
        public void Assign(IAcquisitionFilter filter)
        {
            Guid = filter.Guid;
            Name = filter.Name;
            IsSystem = filter.IsSystem;
        }

        /// <summary>Takes what the user may change: the switch and the parameters.</summary>
        public void Assign(AcquisitionFilterSettings settings)
        {
            IsEnabled = settings.IsEnabled;
            Params = settings.Params ?? new List<AcquisitionFilterParameter>();
        }
    }
}
