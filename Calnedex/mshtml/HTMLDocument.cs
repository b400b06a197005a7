namespace mshtml
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The members of the browser's document that the program reads. The Guid and DispIds must
	/// match the COM interface exactly for calls to reach the right member.
	/// </summary>
	[ComImport, TypeIdentifier, Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface HTMLDocument
	{
		IHTMLElement body
		{
			[DispId(1004)]
			get;
		}

		IHTMLElement documentElement
		{
			[DispId(1075)]
			get;
		}

		[DispId(1088)]
		IHTMLElement getElementById([In, MarshalAs(UnmanagedType.BStr)] string v);
	}
}
