/*
 * Stand-in for the vault script of the maker's Vault SDK (Melnotro.Sdk.DxpAppServer), which cannot
 * be had: groups of commands that FolderVault.ExecuteScript applies in the order they were created,
 * each group as one unit.
 */
using System.Collections.Generic;
using Melnotro.Sdk.DxpAppServer.VaultServiceProxy;

namespace Melnotro.Sdk.DxpAppServer
{
    public class VaultScript
    {
        internal readonly List<AtomicCommandGroup> Groups = new List<AtomicCommandGroup>();

        /// <summary>destPath holds the revisions' data, one folder per target revision GUID.</summary>
        public VaultScript(string destPath)
        {
            BaseDataPath = destPath;
        }

        public string BaseDataPath { get; private set; }

        public AtomicCommandGroup AddCommandGroup(string name)
        {
            AtomicCommandGroup group = new AtomicCommandGroup();
            Groups.Add(group);
            return group;
        }
    }

    public class AtomicCommandGroup
    {
        internal readonly List<ScriptCommand> Commands = new List<ScriptCommand>();

        private T Add<T>(T command) where T : ScriptCommand
        {
            Commands.Add(command);
            return command;
        }

        public ScriptCommandAddItem CreateCommandAddItem() { return Add(new ScriptCommandAddItem()); }
        public ScriptCommandAddRevision CreateCommandAddRevision() { return Add(new ScriptCommandAddRevision()); }
        public ScriptCommandReleaseItemRevision CreateCommandReleaseItemRevision() { return Add(new ScriptCommandReleaseItemRevision()); }
        public ScriptCommandAddItemLink CreateCommandAddItemLink() { return Add(new ScriptCommandAddItemLink()); }
        public ScriptCommandAddAcquisitionPointer CreateCommandAddAcquisitionPointer() { return Add(new ScriptCommandAddAcquisitionPointer()); }
    }

    public abstract class ScriptCommand
    {
    }

    /// <summary>Adds items with the revisions on item.Revisions when the script runs.</summary>
    public class ScriptCommandAddItem : ScriptCommand
    {
        internal readonly List<VaultItem> Items = new List<VaultItem>();
        public void AddItem(VaultItem item) { Items.Add(item); }
    }

    public class ScriptCommandAddRevision : ScriptCommand
    {
        internal readonly List<VaultItemRevision> Revisions = new List<VaultItemRevision>();
        public void AddRevision(VaultItemRevision revision) { Revisions.Add(revision); }
    }

    /// <summary>Releases revisions: their links are added and the files of dataFolder ("" for none) become the revision's archive.</summary>
    public class ScriptCommandReleaseItemRevision : ScriptCommand
    {
        internal class Release
        {
            public VaultItemRevision Revision;
            public VaultItemRevisionLinkList Links;
            public string DataFolder;
        }

        internal readonly List<Release> Releases = new List<Release>();

        public void AddReleaseItem(VaultItemRevision revision, VaultItemRevisionLinkList links, string dataFolder, string releaseNote)
        {
            Releases.Add(new Release { Revision = revision, Links = links, DataFolder = dataFolder });
        }
    }

    public class ScriptCommandAddItemLink : ScriptCommand
    {
        internal readonly List<VaultItemLink> Links = new List<VaultItemLink>();
        public void AddItemLink(VaultItemLink link) { Links.Add(link); }
    }

    public class ScriptCommandAddAcquisitionPointer : ScriptCommand
    {
        internal readonly List<ALU_AcquisitionPointer> Pointers = new List<ALU_AcquisitionPointer>();
        public void AddAcquistionPointer(ALU_AcquisitionPointer pointer) { Pointers.Add(pointer); }
    }
}
