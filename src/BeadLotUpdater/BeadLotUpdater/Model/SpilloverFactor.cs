using System.Collections.Generic;

namespace BeadLotUpdater.Model
{
    /// <summary>
    /// This object holds Spillover Factor information
    /// </summary>
    [System.Serializable]
    public class SpilloverFactor
    {
        /// <summary>
        /// Fluorochrome Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Lot Id
        /// </summary>
        public string LotId { get; set; }

        /// <summary>
        /// All Spillover Factors
        /// </summary>
        public List<SpilloverFactorEntry> Factors
        {
            // The parser creates this on the first spillover table row and then adds one entry per
            // laser/filter row, in file order.
            get;
            set;
        }
    }
}
