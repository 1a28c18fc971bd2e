using System;
using System.Collections.Generic;
using VHelper;

public sealed class NodeEvaluation
{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string name;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private List<NodeEvalResult> results;

		public string GetName()
		{
			return this.name;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		public List<NodeEvalResult> GetResults()
		{
			return this.results;
		}

		public void SetResults(List<NodeEvalResult> value)
		{
			this.results = value;
		}

		public Boolean HasResults()
		{
			Boolean result = this.GetResults() != null && this.GetResults().Count > 0;
			return result;
		}

		public NodeEvalResult GetFirstResult()
		{
			NodeEvalResult result = (this.HasResults()) ? this.GetResults()[0] : null;
			return result;
		}

		public NodeEvalResult GetLastResult()
		{
			NodeEvalResult result = (this.HasResults()) ? this.GetResults()[this.GetResults().Count - 1] : null;
			return result;
		}

		public NodeEvaluation()
		{
			this.SetResults(new List<NodeEvalResult>());
		}
}
