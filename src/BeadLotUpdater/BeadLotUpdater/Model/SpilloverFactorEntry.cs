namespace BeadLotUpdater.Model
{
    /// <summary>
    /// This object holds Spillover Factor entry information
    /// </summary>
    [System.Serializable] 
    public class SpilloverFactorEntry
    {
        /// <summary>
        ///     Gets or sets laser name
        /// </summary>
        public string Laser { get; set; }

        /// <summary>
        ///     Gets or sets the filter name
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating the spill over factor
        /// </summary>
        public double Factor { get; set; }
    }
}
