/*
 * Gives managed code COM access to a native note object, the largest interface here. The two
 * shared blocks fill slots 3 to 66. Corner, solid, width and transparency accessors follow in
 * slots 67 to 76, text and font accessors in 77 to 92, and author and collapsed state in 93 to 96.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
	/// <summary>
	/// Adding a member anywhere but the end shifts every later slot. For example, a new method
	/// placed before GetAuthor would move GetAuthor from slot 93 to 94.
	/// </summary>
	[ComImport]
	[Guid("9333A350-BE21-4510-A058-F9C40BD5D69E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISchNoteProperties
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
		/// <summary>
		/// The index goes to the native object unchanged, and a failing HRESULT surfaces as an
		/// exception.
		/// </summary>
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

		int GetAreaColor();
		int GetColor();
		bool GetCompilationMasked();
		bool GetDimmed();
		bool GetDisabled();
		bool GetDisplayError();
		bool GetEnableAddToHotSpots();
		bool GetEnableDraw();
		int GetErrorColor();
		byte GetErrorKind();
		string GetErrorString();
		bool GetGraphicallyLocked();
		string GetLiveHighlightValue();
		byte GetOwnerPartDisplayMode();
		int GetOwnerPartId();
		bool GetSelection();
		byte GetSelectionMemoryFlags();
		bool GetThickened();
		int GetUnionIndex();
		void SetAreaColor(int argValue);
		void SetColor(int argValue);
		void SetCompilationMasked(bool argValue);
		void SetDimmed(bool argValue);
		void SetDisabled(bool argValue);
		void SetDisplayError(bool argValue);
		void SetEnableAddToHotSpots(bool argValue);
		void SetEnableDraw(bool argValue);
		void SetErrorColor(int argValue);
		void SetErrorKind(byte argValue);
		void SetErrorString(string argValue);
		void SetGraphicallyLocked(bool argValue);
		void SetLiveHighlightValue(string argValue);
		void SetOwnerPartDisplayMode(byte argValue);
		void SetOwnerPartId(int argValue);
		void SetSelection(bool argValue);
		void SetSelectionMemoryFlags(byte argValue);
		void SetThickened(bool argValue);
		void SetUnionIndex(int argValue);
		/// <summary>
		/// This group shares the line interface's corner and width accessors, adds IsSolid and
		/// Transparent, and has no LineStyle.
		/// </summary>
		int GetCornerX();
		int GetCornerY();
		bool GetIsSolid();
		byte GetLineWidth();
		bool GetTransparent();
		void SetCornerX(int argValue);
		void SetCornerY(int argValue);
		void SetIsSolid(bool argValue);
		void SetLineWidth(byte argValue);
		void SetTransparent(bool argValue);
		/// <summary>
		/// Text and EncodedText are separate string accessors, each marshaled as a BSTR. TextColor
		/// is a raw 32-bit int.
		/// </summary>
		byte GetAlignment();
		bool GetClipToRect();
		string GetEncodedText();
		int GetFontId();
		bool GetShowBorder();
		string GetText();
		int GetTextColor();
		bool GetWordWrap();
		void SetAlignment(byte argValue);
		void SetClipToRect(bool argValue);
		void SetEncodedText(string argValue);
		void SetFontId(int argValue);
		void SetShowBorder(bool argValue);
		void SetText(string argValue);
		void SetTextColor(int argValue);
		void SetWordWrap(bool argValue);
		/// <summary>
		/// Author and Collapsed close the vtable in slots 93 to 96.
		/// </summary>
		string GetAuthor();
		bool GetCollapsed();
		void SetAuthor(string argValue);
		void SetCollapsed(bool argValue);
	}
}
