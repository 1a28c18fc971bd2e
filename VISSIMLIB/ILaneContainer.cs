using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: An object container for individual lanes.

	[ComImport]
	[Guid("86E79CC1-2B31-4E36-914B-20493C429168")]
	[TypeIdentifier]
	public interface ILaneContainer : ILaneContainerBase
	{
		/// <summary>
		///  Gets a lane based on its unique key. 
		/// </summary>

		[IndexerName("ItemByKey")]
		[DispId(0x60040000)]
		ILane this[[In, MarshalAs(UnmanagedType.Struct)] object Key]
		{
			[DispId(0x60040000)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
