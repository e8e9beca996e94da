/*
 * Holds the bead lot file folder name, a wildcard search pattern for bead lot files, and two
 * Version values parsed once when the type initializes.
 */
using System;

namespace BeadLotUpdater.Model
{
    /// <summary>
    /// Constants for Bead lot Updater
    /// </summary>
    public static class FcBeadUpdaterConstants
    {
        public const string FcBeadLotFileFolder = "FcBeadLotFiles";
        public const string BeadLotFileExtension = "*.bls";
        public static Version InitialReleaseVersion = Version.Parse("1.0.0.36");
        public static Version MinimalRequiredVersion = Version.Parse("1.1.6.0");
    }
}
