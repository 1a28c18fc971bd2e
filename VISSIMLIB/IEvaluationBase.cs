namespace VISSIMLIB;

/// <summary>Base of IEvaluation.</summary>
public interface IEvaluationBase
{
}
