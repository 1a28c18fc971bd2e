/// <summary>
/// Holds one boundary input record: a disposition, an input ID, a link ID, start and end times,
/// volume, composition and notes. Three private fields are reached only through get/set method
/// pairs. DispositionLabel turns Disposition into display text, showing any value other than
/// Preserved or Removed as "Original".
/// </summary>
public sealed class ReplayRecord
{
	private long rowNumber;

	private bool isAutoImport;

	private string autoImportRunToken;

	public Views.BoundaryState Disposition { get; set; }

	public string InputID { get; set; }

	public long GetLinkId()
	{
		return rowNumber;
	}

	public void SetLinkId(long value)
	{
		rowNumber = value;
	}

	public long LinkID { get; set; }

	public float StartTime { get; set; }

	public float EndTime { get; set; }

	public double Volume { get; set; }

	public int Composition { get; set; }

	public bool GetFlag()
	{
		return isAutoImport;
	}

	public void SetFlag(bool value)
	{
		isAutoImport = value;
	}

	public string GetLabel()
	{
		return autoImportRunToken;
	}

	public void SetLabel(string value)
	{
		autoImportRunToken = value;
	}

	public string Notes { get; set; }

	public string DispositionLabel
	{
		get
		{
			return Disposition switch
			{
				Views.BoundaryState.Preserved => "Preserved",
				Views.BoundaryState.Removed => "Removed",
				_ => "Original",
			};
		}
	}
}
