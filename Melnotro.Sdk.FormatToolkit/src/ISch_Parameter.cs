/*
 * Reads and writes the name and text of a native parameter through a four-method IUnknown COM
 * interface whose vtable slots follow declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("E82E794A-71D7-4656-8F78-4044DDD1B740")]
    public interface ISch_Parameter
    {
        String GetName();

        String GetText();

        void SetName(String argValue);

        void SetText(String argValue);
    }
}
