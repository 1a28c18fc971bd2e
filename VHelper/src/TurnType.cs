/*
 * The turn an approach lane serves (ApproachDistance.GetTurnType); no caller names a member yet.
 */
public enum TurnType
{
}
