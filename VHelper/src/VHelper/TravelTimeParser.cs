/*
 * Holds one travel time evaluation record and turns it into a semicolon-separated row, while
 * ToTitleString supplies the matching header so both can be written as lines of one delimited
 * table.
 */
namespace VHelper
{
    public class TravelTimeEvalResult
    {
        private string simRun;
        private long id;
        private int startTime;
        private int endTime;
        private long vehicles;
        private double travelTime;
        private double distance;

        public string SimRun { get => simRun; set => simRun = value; }
        public long ID { get => id; set => id = value; }
        public int StartTime { get => startTime; set => startTime = value; }
        public int EndTime { get => endTime; set => endTime = value; }
        public long Vehicles { get => vehicles; set => vehicles = value; }
        public double TravelTime { get => travelTime; set => travelTime = value; }
        public double Distance { get => distance; set => distance = value; }

        /// <summary>
        /// Returns a fixed header whose column order matches ToString field for field, so a change
        /// to either must be made in both.
        /// </summary>
        public string ToTitleString()
        {
            return "SimRun;ID;StartTime;EndTime;Vehicles;TravelTime;Distance";
        }

        public override string ToString()
        {
            // The numbers go through parameterless ToString, so they use the current culture's
            // format.
            return SimRun + ";" + ID.ToString() + ";" + StartTime.ToString() + ";" + EndTime.ToString() + ";" + Vehicles.ToString() + ";" + TravelTime.ToString() + ";" + Distance.ToString();
        }



    }


}
