using System;

namespace BeadLotUpdater.Model
{
    /// <summary>
    /// One entry per fluorochrome. LotId holds the combined "kitLot/lot" value, and
    /// BeadLotFileContent holds the whole file text.
    /// </summary>
    public class FcBeadLotEntity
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
        /// FCBeadLot file content
        /// </summary>
        public string BeadLotFileContent { get; set; }
    }
}
