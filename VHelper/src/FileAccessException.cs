 /*
  * Sealed exception marking a failed file read or write, keeping the original cause.
  */
 using System;


#region FileAccessException class - FileAccessException

internal sealed class FileAccessException : System.Exception

{
	#region Constructors

	/// <summary>
	/// InnerException holds ex for callers.
	/// </summary>
	public FileAccessException(string msg, System.Exception ex) : base(msg, ex)
	{}

	#endregion // Constructors
}

#endregion // class FileAccessException
