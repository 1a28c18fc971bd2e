using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VISSIMLIB
{
	[ComImport]
	[Guid("7C44BB8A-8CDE-4850-A717-69944F956140")]
	[TypeIdentifier]
	public interface IEvaluation : IEvaluationBase
	{
		/// <summary>
		/// Gets or sets an attribute of the Evaluation object.
		/// </summary>
		///
		/// <value>The corresponding value of the attribute.</value>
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
