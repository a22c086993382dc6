/*
 * Reads and writes cursor snapping settings through COM. Each of the twelve settings has a getter
 * and a matching setter, and four further calls include or exclude an int object id for near or
 * far objects, with no getter.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// Methods bind by position in the COM vtable after the three IUnknown slots, so reordering,
    /// inserting or removing a declaration moves every later call onto a different native function.
    /// </summary>
    [ComImport, Guid("F3EF6AC6-BA09-478C-A37A-B710ED095EFF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbCursorSnapOptions
    {
        String GetElectricalGridRange();
        double GetElectricalGridMult();
        bool GetElectricalGridEnabled();
        bool GetElectricalGridSnapToBoardOutline();
        bool GetGridSnapEnabled();
        bool GetObjectGuideSnapEnabled();
        bool GetManualGuideSnapEnabled();
        bool GetPointGuideEnabled();
        bool GetNearObjectsEnabled();
        bool GetFarObjectsEnabled();
        String GetNearDistance();
        bool GetDrawGuides();

        void SetElectricalGridRange(String argValue);
        void SetElectricalGridMult(double argValue);
        void SetElectricalGridEnabled(bool argValue);
        void SetElectricalGridSnapToBoardOutline(bool argValue);
        void SetGridSnapEnabled(bool argValue);
        void SetObjectGuideSnapEnabled(bool argValue);
        void SetManualGuideSnapEnabled(bool argValue);
        void SetPointGuideEnabled(bool argValue);
        void SetNearObjectsEnabled(bool argValue);
        void SetFarObjectsEnabled(bool argValue);
        void SetNearDistance(String argValue);
        void SetDrawGuides(bool argValue);

        void IncludeNearObject(int argObjId);
        void ExcludeNearObject(int argObjId);
        void IncludeFarObject(int argObjId);
        void ExcludeFarObject(int argObjId);
        
    }
}
