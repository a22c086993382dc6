/*
 * Declares a COM interface with three string values, each with a getter and setter, that fill
 * slots 3 to 8 and share no block with the sibling interfaces.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
	[ComImport]
	[Guid("F31101E1-C2BF-43B0-B2AC-7A003A27A0D2")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISchModelDatafileLinkProperties
	{
		// Methods:
		string GetEntityName();
		string GetFileKind();
		string GetLocation();
		void SetEntityName(string argValue);
		void SetFileKind(string argValue);
		void SetLocation(string argValue);
	}
}
