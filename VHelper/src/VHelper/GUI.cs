/*
 * Holds notes text and a sequence presentation setting, both null until assigned.
 */
namespace VHelper
{
    public class GUI
    {
        public GUI()
        {

        }

        public string Notes { get; set; }
        public SequencePresentation SequencePresentation { get; set; }
    }
}
