namespace IxneLio.Model
{
    /// <summary>
    /// One Windows 11 requirement compared with the value found on this computer.
    /// </summary>
    public class ComparisonInfo
    {
        public string Title { get; set; }
        public string DescShort { get; set; }
        public string ValueCurrent { get; set; }
        public string ValueGoal { get; set; }
        /// <summary>
        /// True when met, false when not met, null when uncertain.
        /// </summary>
        public bool? ValueReached { get; set; }
        public string InfoUrl { get; set; }
    }
}
