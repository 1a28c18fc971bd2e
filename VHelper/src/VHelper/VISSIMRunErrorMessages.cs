/*
 * Names a List of RunRecord and adds nothing, so it behaves exactly as that list.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace VHelper
{
    public class VISSIMRunErrorMessages : List<RunRecord>
    {

    }
}
