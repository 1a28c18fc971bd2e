using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: A driving behavior.

	[ComImport]
	[Guid("E9C88994-50C0-43D7-B6F3-C267B78061FE")]
	[TypeIdentifier]
	public interface IDrivingBehavior : IDrivingBehaviorBase
	{
		/// <summary>
		/// Gets or sets an attribute of the driving behavior.
		/// </summary>
		///
		/// <value>The value of the attribute of the driving behavior.</value>
		[IndexerName("AttValue")]
		[DispId(0x60020000)]
		object this[[In, MarshalAs(UnmanagedType.BStr)] string Attribut]
		{
			[DispId(0x60020000)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[DispId(0x60020000)]
			[param: In, MarshalAs(UnmanagedType.Struct)]
			set;
		}
	}
}
