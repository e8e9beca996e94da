using System.Collections.Generic;
using System;

namespace BeadLotUpdater.Model
{
    /// <summary>
    /// Class for holding fc Kit Bead
    /// </summary>
    public class FcBeadKit
    {
        /// <summary>
        /// Gets or Sets the kit name.
        /// </summary>
        public string KitName { get; set; }

        /// <summary>
        /// Gets or Sets the kit LotId.
        /// </summary>
        public string KitLotId { get; set; }

        /// <summary>
        /// Gets or Sets the kit expiratioin date.
        /// </summary>
        public DateTime KitExpirationDate { get; set; }
        
        /// <summary>
        /// Gets the FcbeadLot List
        /// </summary>
        public List<FcBeadLot> FcBeadLots { get; set; }

        /// <summary>
        /// Gets Total number of FlouroChrome
        /// </summary>
        public int FluorochromeCount { get { return FcBeadLots.Count; } }
    }
}
