/*
 * Exposes font settings through a COM-imported IUnknown interface of seven getters followed by
 * their seven setters, starting at vtable slot 3.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport]
    [GuidAttribute("F2DD19E5-858C-4C0D-A337-1E1E13473649")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]


    public interface ISchFontProperties
       {
             bool GetBold( );
             string GetFontName( );
             bool GetItalic( );
             Int32 GetRotation( );
             Int32 GetSize( );
             bool GetStrikeOut( );
             bool GetUnderLine( );
             void SetBold(bool argValue);
             void SetFontName(string argValue);
             void SetItalic(bool argValue);
             void SetRotation(Int32 argValue);
             /// <summary>
             /// Size and rotation are signed 32-bit values passed through unchanged; SetUnderLine,
             /// declared last, sits at slot 16.
             /// </summary>
             void SetSize(Int32 argValue);
             void SetStrikeOut(bool argValue);
             void SetUnderLine(bool argValue);
}

}
