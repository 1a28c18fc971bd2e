/*
 * Settable data holder for one vehicle signal group's settings. It is identified by ID and Name
 * and carries integer timings plus recall, start-up and dual-entry flags.
 */
namespace VHelper
{
    public class VehicleSignalGroup
    {
        public VehicleSignalGroup()
        {
        }

        public int Amber { get; set; }

        public int CoordPriorityMinGreen { get; set; }

        public int CoordRecoveryMinGreen { get; set; }

        public bool DualEntry { get; set; }

        public int FreeRunPriorityMinGreen { get; set; }

        public int ID { get; set; }

        public int MaxGreen1 { get; set; }

        public int MaxGreen2 { get; set; }

        public int MaxGreen3 { get; set; }

        public bool MaxRecall { get; set; }

        public int MinGreen { get; set; }

        public bool MinRecall { get; set; }

        /// <summary>
        /// Name is the only reference property and stays null until set. Every other property
        /// defaults to 0 or false.
        /// </summary>
        public string Name { get; set; }

        public int RedClearance { get; set; }

        public bool StartUp { get; set; }

        public int VehExtension { get; set; }

        public int Yellow { get; set; }
    }
}  // namespace VHelper
