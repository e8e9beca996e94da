using System;

namespace BeadLotUpdater.Model
{
    /// <summary>
    /// This is a class used for holding FcBead Lot
    /// </summary>
   public class FcBeadLot
    {
        /// <summary>
        /// Lot Id
        /// </summary>
        public string LotId { get; set; }

        /// <summary>
        /// Fluorochrome Name
        /// </summary>
        public string FluorochromeName { get; set; }

        /// <summary>
        /// Expiration Date
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Abd
        /// </summary>
        public float Abd { get; set; }

        /// <summary>
        /// Primary Laser
        /// </summary>
        public string PrimaryLaser { get; set; }

        /// <summary>
        /// Primary Filter
        /// </summary>
        public string PrimaryFilter { get; set; }

        /// <summary>
        /// SpilloverFactors
        /// </summary>
        public SpilloverFactor SpilloverFactors { get; set; }
    }
}
