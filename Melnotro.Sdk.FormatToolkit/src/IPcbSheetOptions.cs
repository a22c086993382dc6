/*
 * Declares an IUnknown-based COM interface that gets and sets a sheet's position, size, visibility
 * and lock state; position and size are passed as strings, not numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("330454F6-3ABF-42BB-8C1D-2E0B685E89C5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbSheetOptions
    {
        string GetSheetX();
        string GetSheetY();
        string GetSheetWidth();
        string GetSheetHeight();
        bool GetShowSheet();
        bool GetLockSheet();
        void SetSheetX(string argValue);
        void SetSheetY(string argValue);
        void SetSheetWidth(string argValue);
        void SetSheetHeight(string argValue);
        void SetShowSheet(bool argValue);
        void SetLockSheet(bool argValue);
    };
}
