/*
 * Exposes a routine's settings as get and set calls on a native COM object, bound by vtable order.
 * The pipeline II and latency values are held as strings, and the WB_ members carry bus mode, data
 * width and MAU.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit 
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("589FA56B-245F-43FF-9B96-3467E99FD93C")]
    public interface ISchHighLevelCodeRoutinePropertiesItem
    {
        bool GetAllowStalls();
        byte GetInterfaceMode();
        bool GetIsLinked();
        string GetLinkTarget();
        bool GetNoWait();
        /// <summary>
        /// Parameters are read-only here, because GetParametersCount and GetParameter have no
        /// setters. Each returned item is a separate COM wrapper whose own setters act on that
        /// item.
        /// </summary>
        ISchHighLevelCodeRoutineParametersItem GetParameter(int argIndex);
        int GetParametersCount();
        bool GetPipelined();
        string GetPipelineII();
        string GetPipelineLatency();
        string GetRoutineName();
        byte GetScope();
        string GetWB_BusMode();
        int GetWB_DataWidth();
        int GetWB_Mau();
        void SetAllowStalls(bool argValue);
        void SetInterfaceMode(byte argValue);
        void SetIsLinked(bool argValue);
        void SetLinkTarget(string argValue);
        void SetNoWait(bool argValue);
        void SetPipelined(bool argValue);
        void SetPipelineII(string argValue);
        void SetPipelineLatency(string argValue);
        void SetRoutineName(string argValue);
        void SetScope(byte argValue);
        void SetWB_BusMode(string argValue);
        void SetWB_DataWidth(int argValue);
        void SetWB_Mau(int argValue);
    }
}
