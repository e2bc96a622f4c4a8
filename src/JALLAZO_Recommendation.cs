namespace IxneLio.Model
{
    public class JALLAZO_Recommendation
    {
        /// <summary>
        /// The comparison this recommendation is based on, or null for a general one.
        /// </summary>
        public ComparisonInfo BasedOn { get; private set; }
        public string Text { get; set; }
        public string Url { get; set; }

        public JALLAZO_Recommendation(ComparisonInfo basedOn)
        {
            BasedOn = basedOn;
        }
    }
}
