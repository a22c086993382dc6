using Melnotro.Sdk.DxpAppServer;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    // Represents the kinds of node that can be acquired.

    public enum AcquisitionNodeKind
    {
        Item,
        Revision,
        ItemLink,
        RevisionLink,
        Folder
    }

    // Represents the status of an acquisition node.

    public enum AcquisitionNodeState
    {
        /// <summary>
        /// Acquired, New and InScript are the only states a node can report.
        /// </summary>
        Acquired,
        New,
        InScript
    }

    // Represents the kinds of pointer object that can be acquired.

    public enum AcquisitionPointerObjectType
    {
        /// <summary>
        /// Mirrors AcquisitionNodeKind member for member.
        /// </summary>
        Item,
        Revision,
        ItemLink,
        RevisionLink,
        Folder
    }

    /// <summary>
    /// Called with the filter after it has been loaded.
    /// </summary>
    public delegate void FilterLoadHandler(IAcquisitionFilter filter);

    // Defines a method called for an acquisition node.

    public delegate void AcquisitionNodeProc(AcquisitionNodeAbstract node);
}
