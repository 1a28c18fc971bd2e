// TEMPORARY (closure branch only): empty declarations so the model closure reaches the body stage.
// Each one is replaced by its real class; this file never lands on main.
using System.Collections.Generic;
internal static class Utils { }
internal class CorridorMatrices { }
namespace VHelper { public class Statistics { } }
public class PathItem { }
public class Model2D3DDistribution { }
internal class BuildContext { }
internal class VisualSource { }
