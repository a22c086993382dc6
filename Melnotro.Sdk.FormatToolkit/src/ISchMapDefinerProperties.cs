/*
 * Gives managed code COM access to a native map-definer object. It carries only the first shared
 * block of 26 members, in slots 3 to 28, followed by four designator accessors in slots 29 to 32.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
	[ComImport]
	[Guid("B5150D34-7919-4EC0-A7C4-B8638ED6B8AA")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISchMapDefinerProperties
	{
		// Methods:
		ushort GetGeneralField();
		ushort GetGeneralField2();
		bool GetIgnoreOnLoad();
		int GetIndexAtDeletion();
		int GetIndexInSheetForSave();
		bool GetIsAccessible();
		bool GetIsEditable();
		int GetLongGeneralField();
		int GetLongGeneralField2();
		ISchBasicContainerProperties GetObject(int argIndex);
		byte GetObjectID();
		int GetObjectsCount();
		int GetOwnerIndexForSave();
		bool GetOwnerIndexForSaveAdditionalList();
		void SetGeneralField(ushort argValue);
		void SetGeneralField2(ushort argValue);
		void SetIgnoreOnLoad(bool argValue);
		void SetIndexAtDeletion(int argValue);
		void SetIndexInSheetForSave(int argValue);
		void SetIsAccessible(bool argValue);
		void SetIsEditable(bool argValue);
		void SetLongGeneralField(int argValue);
		void SetLongGeneralField2(int argValue);
		void SetObjectID(byte argValue);
		void SetOwnerIndexForSave(int argValue);
		void SetOwnerIndexForSaveAdditionalList(bool argValue);

		/// <summary>
		/// Implementations are read-only and indexed, with their count coming from the next method,
		/// and argIndex is forwarded unchecked. The interface designator has both a getter and a
		/// setter.
		/// </summary>
		string GetDesignator_Implementation(int argIndex);
		int GetDesignator_ImplementationsCount();
		string GetDesignator_Interface();
		void SetDesignator_Interface(string argValue);
	}
}
