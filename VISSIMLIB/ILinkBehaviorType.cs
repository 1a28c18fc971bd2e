using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	// Summary: A link behavior type. 

	[ComImport]
	[Guid("335F9593-7F65-4D2C-861E-9E8B3D1FA858")]
	[TypeIdentifier]
	public interface ILinkBehaviorType : ILinkBehaviorTypeBase
	{
		/// <summary>
		/// Gets or sets an attribute of the link behavior type.
		/// </summary>
		///
		/// <value>The value of the attribute of the link behavior type.</value>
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
