/*
 * A COM interop view of the MSHTML element interface that exposes only outerHTML, read and written
 * as a BSTR through IDispatch.
 */
namespace mshtml
{
	using System;
	using System.Runtime.InteropServices;

	[ComImport, TypeIdentifier, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IHTMLElement
	{
		string outerHTML
		{
			[DispId(-2147417084)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(-2147417084)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
}
