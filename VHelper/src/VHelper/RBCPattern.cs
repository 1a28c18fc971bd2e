/*
 * One timing pattern of a ring-barrier controller shown in the property grid: its number, the
 * max-green and permissive modes, the cycle length and offset in seconds, and whether force-offs
 * are explicit.
 */
namespace VHelper
{
    public class RBCPattern
    {
        public RBCPattern() { }

        public int ID { get; set; }
        public string MaxGreenMode { get; set; }
        public double CycleLength { get; set; }
        public double Offset { get; set; }
        public string PermissiveMode { get; set; }
        public bool UseExplicitForceOffs { get; set; }
    }
}
