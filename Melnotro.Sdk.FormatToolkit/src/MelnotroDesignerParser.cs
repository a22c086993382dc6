/*
 * Loads and saves schematic and PCB libraries and documents by calling exported functions of
 * MelnotroFormatNative.dll through platform invoke. Each public method forwards the file name and
 * object to its private extern counterpart, which fills in a COM interface on load and an error
 * text through an out BSTR. Any exception from the call, a missing DLL or entry point included, is
 * rethrown as ApplicationException carrying that text, with the original as InnerException. PCB
 * results come back as IPcbLibraryPublic and IPcbDocumentPublic, which can be edited and handed to
 * the matching save method.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// Holds no fields, so every instance behaves the same and calls share no state.
    /// </summary>
    public class MelnotroDesignerParser
    {
        /*Schematic Load/Save Functions*/
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "LoadSchLibrary", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalLoadSchLibrary([MarshalAs(UnmanagedType.BStr)]string filename, 
                                                          out ISchLibrary schLibrary, [MarshalAs(UnmanagedType.BStr)]out string message);
        /// <summary>
        /// Unlike the public SaveSchLibrary, the native save takes the file name first and the
        /// object second; keep this order when changing either side.
        /// </summary>
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "SaveSchLibrary", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalSaveSchLibrary([MarshalAs(UnmanagedType.BStr)]string filename, 
                                                          ISchLibrary schLibrary, [MarshalAs(UnmanagedType.BStr)]out string message);
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "LoadSchDocument", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalLoadSchDocument([MarshalAs(UnmanagedType.BStr)]string filename,
                                                          out ISchScheetProperties schDocument, [MarshalAs(UnmanagedType.BStr)]out string message);
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "SaveSchDocument", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalSaveSchDocument([MarshalAs(UnmanagedType.BStr)]string filename,
                                                          ISchScheetProperties schDocument, [MarshalAs(UnmanagedType.BStr)]out string message);

        /*PCB Load/Save Functions*/
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "LoadPcbLibrary", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalLoadPcbLibrary([MarshalAs(UnmanagedType.BStr)]string filename,
                                                          out IPcbLibraryPublic pcbLibrary, [MarshalAs(UnmanagedType.BStr)]out string message);
        /// <summary>
        /// The out message BSTR is converted to a string and freed by the marshaller after each
        /// call.
        /// </summary>
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "SavePcbLibrary", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalSavePcbLibrary([MarshalAs(UnmanagedType.BStr)]string filename,
                                                          IPcbLibraryPublic pcbLibrary, [MarshalAs(UnmanagedType.BStr)]out string message);
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "LoadPcbDocument", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalLoadPcbDocument([MarshalAs(UnmanagedType.BStr)]string filename,
                                                          out IPcbDocumentPublic pcbDocument, [MarshalAs(UnmanagedType.BStr)]out string message);
        [DllImport("MelnotroFormatNative.dll", EntryPoint = "SavePcbDocument", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InternalSavePcbDocument([MarshalAs(UnmanagedType.BStr)]string filename,
                                                          IPcbDocumentPublic pcbDocument, [MarshalAs(UnmanagedType.BStr)]out string message);

        /// <summary>
        /// Returns result exactly as the native call set it, null included, with no further check.
        /// </summary>
        public ISchLibrary LoadSchLibrary(string filename)
        {
            // Needs no initializer: it is read only after the try, which is reached only when the
            // call returned, since the catch always throws.
            ISchLibrary result;
            // Must start assigned: C# treats an out argument as unassigned inside the catch,
            // because the call may throw before writing it, and the catch reads message.
            var message = "";
            try
            {
                InternalLoadSchLibrary(filename, out result, out message);
            }
            catch (Exception ex)
            {
                // If the failure came before the native side wrote message, as with
                // DllNotFoundException or EntryPointNotFoundException, the text keeps its initial
                // value and only InnerException tells what went wrong.
                throw new ApplicationException(message, ex);
            }
            return result;
        }

        /// <summary>
        /// After a normal return message is not read; only a thrown exception reaches the caller.
        /// </summary>
        public void SaveSchLibrary(ISchLibrary library, string filename)
        {
            var message = "";
            try
            {
                InternalSaveSchLibrary(filename, library, out message);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(message, ex);
            }
        }

        /// <summary>
        /// Same pattern as LoadSchLibrary, typed as ISchScheetProperties.
        /// </summary>
        public ISchScheetProperties LoadSchDocument(string filename)
        {
            ISchScheetProperties result;
            var message = "";
            try
            {
                InternalLoadSchDocument(filename, out result, out message);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(message, ex);
            }
            return result;
        }

        /// <summary>
        /// Passes filename first to the native call, swapping the public argument order.
        /// </summary>
        public void SaveSchDocument(ISchScheetProperties document, string filename)
        {
            var message = "";
            try
            {
                InternalSaveSchDocument(filename, document, out message);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(message, ex);
            }
        }

        /// <summary>
        /// IPcbLibraryPublic also declares LoadFromFile and SaveToFile, which report failure
        /// through a bool and a message rather than this method's exception.
        /// </summary>
        public IPcbLibraryPublic LoadPcbLibrary(string filename)
        {
            IPcbLibraryPublic result;
            var message = "";
            try
            {
                InternalLoadPcbLibrary(filename, out result, out message);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(message, ex);
            }
            return result;
        }

        public void SavePcbLibrary(IPcbLibraryPublic library, string filename)
        {
            var message = "";
            try
            {
                InternalSavePcbLibrary(filename, library, out message);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(message, ex);
            }
        }

        public IPcbDocumentPublic LoadPcbDocument(string filename)
        {
            IPcbDocumentPublic result;
            var message = "";
            try
            {
                InternalLoadPcbDocument(filename, out result, out message);
            }
            catch (Exception ex)
            {
                // ex becomes InnerException, so the type and stack trace of the failure stay
                // available.
                throw new ApplicationException(message, ex);
            }
            return result;
        }

        public void SavePcbDocument(IPcbDocumentPublic document, string filename)
        {
            var message = "";
            try
            {
                InternalSavePcbDocument(filename, document, out message);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(message, ex);
            }
        }
    }
}
