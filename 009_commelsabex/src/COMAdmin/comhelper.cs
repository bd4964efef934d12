/*
 * Declares two COM interfaces, a collection and an object, so managed code can call an existing
 * COM component through runtime interop rather than through managed method bodies. No
 * InterfaceType is given, so the runtime treats both as dual interfaces: declaration order sets
 * the vtable slot each call uses, and reordering or inserting members would invoke a different
 * native method. PreserveSig is not set, so a failing HRESULT surfaces as a COMException and the
 * native out-value becomes the return value.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMAdmin
{
	/// Summary description for ICatalogCollection.
	[System.Runtime.InteropServices.TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[System.Runtime.InteropServices.Guid("6EB22872-8A19-11D0-81B6-00A0C9231C29")]
	[System.Runtime.InteropServices.ComImport]
	public interface ICatalogCollection : IEnumerable
	{
		/// <summary>
		/// DispId -4 is the standard new-enumerator member; the custom marshaler wraps the native
		/// variant enumerator as an IEnumerator, which lets foreach work over the collection.
		/// </summary>
		[System.Runtime.InteropServices.TypeLibFunc(System.Runtime.InteropServices.TypeLibFuncFlags.FRestricted)]
		[System.Runtime.InteropServices.DispId(-4)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		new IEnumerator GetEnumerator();
		/// <summary>
		/// The index is passed by value as a 32-bit integer.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1610743811)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		void Remove([In] int lIndex);
		/// <summary>
		/// The new item comes back as an IDispatch marshalled to a plain object, so callers must
		/// cast it to a declared interface such as ICatalogObject before using typed members.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1610743812)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		object Add();
		[System.Runtime.InteropServices.DispId(2)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		void Populate();
		[System.Runtime.InteropServices.DispId(3)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		int SaveChanges();
		/// <summary>
		/// The name is marshalled as a BSTR, and the key is marshalled as a VARIANT, so it must be
		/// a value that converts to one.
		/// </summary>
		[System.Runtime.InteropServices.DispId(4)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		object GetCollection([In, MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrCollName, [In, MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object varObjectKey);
		[System.Runtime.InteropServices.DispId(9)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		object GetUtilInterface();
		/// <summary>
		/// The array goes out as a SAFEARRAY of VARIANT, so each element must convert to a VARIANT.
		/// </summary>
		[System.Runtime.InteropServices.DispId(12)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		void PopulateByKey([In, MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] object[] psaKeys);
		[System.Runtime.InteropServices.DispId(13)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		void PopulateByQuery([In, MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrQueryString, [In] int lQueryType);
	}

	/// Summary description for ICatalogObject.
	[System.Runtime.InteropServices.TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[System.Runtime.InteropServices.Guid("6EB22871-8A19-11D0-81B6-00A0C9231C29")]
	[System.Runtime.InteropServices.ComImport]
	public interface ICatalogObject
	{
		/// <summary>
		/// The property name is sent as a BSTR.
		/// </summary>
		[System.Runtime.InteropServices.DispId(4)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		bool IsPropertyReadOnly([In, MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrPropName);
		[System.Runtime.InteropServices.DispId(6)]
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		bool IsPropertyWriteOnly([In, MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrPropName);
	}

}
