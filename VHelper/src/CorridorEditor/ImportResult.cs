using System.Collections.Generic;

namespace CorridorEditor
{
    /// <summary>
    /// 路径导入结果：成功与失败的文件数、导入的决策数与路径数，以及失败文件的消息。
    /// </summary>
    internal sealed class ImportResult
    {
        private readonly List<string> messages = new List<string>();

        public int SucceededCount { get; set; }

        public int FailedCount { get; set; }

        public int DecisionCount { get; set; }

        public int RouteCount { get; set; }

        public List<string> GetMessages()
        {
            return messages;
        }
    }
}
