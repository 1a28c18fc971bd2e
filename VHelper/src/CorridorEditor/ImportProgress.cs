namespace CorridorEditor
{
    /// <summary>
    /// 路径导入进度：路径类型、当前文件（名称、序号、文件总数）、当前记录与记录总数，以及百分比。
    /// </summary>
    internal sealed class ImportProgress
    {
        public string PathType { get; set; }

        public string FileName { get; set; }

        public int FileIndex { get; set; }

        public int FileCount { get; set; }

        public int RecordIndex { get; set; }

        public int RecordCount { get; set; }

        public int Percent { get; set; }
    }
}
