/*
 * The evaluations a network's evaluation settings switch on and off.
 */
namespace VHelper
{
    public enum EvaluationKind
    {
        LinkEvaluation,
        DataCollection,
        NodeEvaluation,
        TravelTime,
        Queue
    }
}
