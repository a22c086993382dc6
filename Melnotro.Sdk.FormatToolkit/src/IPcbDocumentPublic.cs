/*
 * Gives COM access to a PCB document: indexed components and document-level primitives, version,
 * options, and file load and save reporting success plus an error message.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("3E3FFE0A-6DFE-4192-84B5-1592B5C5CF8B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbDocumentPublic
    {
        IPcbComponentPublic GetComponent(int argIndex);
        Int32 GetComponentsCount();
        IPcbPrimitivesObject GetDocumentPrimitiveObject(int argIndex);
        Int32 GetDocumentPrimitiveObjectsCount();
        Int32 GetDocumentVersion();
        IPcbDocumentOptions GetDocumentOptions();
        /// <summary>
        /// Typed as object, so the compiler accepts any argument here.
        /// </summary>
        void SetDocumentOptions(object argPcbDocumentOptions);

        bool LoadFromFile(String argFileName, out String argErrorMsg);
        bool SaveToFile(String argFileName, out String argErrorMsg);

    }
}
