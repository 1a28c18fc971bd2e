/*
 * Plain holder naming an Excel source key, workbook path, worksheet and range address, each
 * starting as empty rather than null.
 */
using Newtonsoft.Json;

namespace VHelper
{
    /// <summary>The Excel workbook source drawn from in the Auto-generate files window.</summary>
    public class AutoGenerateExcelImportSettings
    {
        public string SourceKey { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
        public string WorksheetName { get; set; } = string.Empty;
        public string RangeAddress { get; set; } = string.Empty;
    }
}
