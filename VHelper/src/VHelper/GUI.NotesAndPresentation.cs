namespace VHelper
{
    public class GUI
    {
        /// <summary>
        /// GUI notes text.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// GUI attributes for Sequence Presentation.
        /// </summary>
        public SequencePresentation SequencePresentation { get; set; }
    }

}
