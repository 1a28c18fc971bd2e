namespace VHelper
{
  /// <summary>
  /// Persisted Excel import settings for one observed-data source.
  /// </summary>
  public class AutoGenerateExcelImportSettings
  {
    #region XML serialized members

    public string SourceKey { get; set; } = string.Empty;

    public string FilePath { get; set; } = string.Empty;

    public string WorksheetName { get; set; } = string.Empty;

    public string RangeAddress { get; set; } = string.Empty;

    #endregion // XML serialized members
  }
}
