/*
 * Maps one movement at a node, from one element to another, onto a code.
 */
namespace VHelper
{
	public sealed class ArterialTurnMovementCode
	{
		public long NodeId { get; set; }
		public long FromElementId { get; set; }
		public long ToElementId { get; set; }
		public string Code { get; set; }
	}
}
