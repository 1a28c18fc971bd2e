using System.Collections.Generic;

namespace VHelper
{
    /// <summary>
    /// A class to return a VISSIM network diagnostic results
    /// </summary>
    public class VISSIMDiagnosticIssues : List<ReviewIssue>
    {

    }
}
