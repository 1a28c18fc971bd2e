/// <summary>
/// Holds an immutable set of text style values: two strings, optional minimum and maximum sizes, an
/// emphasis flag and a suffix. All are fixed in the constructor and read back through getters.
/// Nothing checks the two sizes against each other.
/// </summary>
internal sealed class TextStyleSpec
{
	// Fields
	[global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly string primary;

	[global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly string secondary;

	/// <summary>
	/// Null means the spec gives no value, and readers must handle that case themselves.
	/// </summary>
	[global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly int? minSize;

	[global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly int? maxSize;

	[global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly bool isEmphasized;

	[global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly string suffix;

	// Constructors
	internal TextStyleSpec(string primary, string secondary, int? minSize, int? maxSize, bool isEmphasized, string suffix)
	{
		this.primary = primary;
		this.secondary = secondary;
		this.minSize = minSize;
		this.maxSize = maxSize;
		this.isEmphasized = isEmphasized;
		this.suffix = suffix;
	}

	// Methods
	internal string GetPrimary()
	{
		return this.primary;
	}

	internal string GetSecondary()
	{
		return this.secondary;
	}

	internal int? GetMinSize()
	{
		return this.minSize;
	}

	internal int? GetMaxSize()
	{
		return this.maxSize;
	}

	internal bool GetIsEmphasized()
	{
		return this.isEmphasized;
	}

	internal string GetSuffix()
	{
		return this.suffix;
	}
}
