/*
 * A count-fit control made from a corridor count target (CountFitSolver.SolveFit builds one per
 * target; lost, written from that caller): the target's name, value and path indices; a locked
 * target is a hard control, as a locked matrix cell is in the network fit.
 */
using System.Linq;

namespace VHelper
{
    internal sealed partial class CountFitControl
    {
        public CountFitControl()
        {
        }

        public CountFitControl(TargetDescriptor target)
        {
            Name = target.Name;
            Target = target.Target;
            VariableIndices = target.GetIndices().ToList();
            IsHard = target.IsLocked();
        }
    }
}
