/*
 * Checks a round trip through DatabaseUpdater: an example file is parsed by FcBeadReader, its lots
 * and spillover factors are stored in a new database, and both are then read back and compared
 * with what the parser gave.
 */
using System;
using System.Linq;
using BeadLotUpdater.Database;
using BeadLotUpdater.Parser;
using Xunit;

namespace BeadLotUpdater.Tests
{
    /// <summary>
    /// Lots and spillover factors read back from the database, with DefaultConnection from testhost.dll.config.
    /// </summary>
    public class DatabaseUpdaterTests
    {
        /// <summary>
        /// What PopulateFcBeadLots and PopulateSpilloverFactors store, GetFcBeadLots and GetSpilloverFactors read back.
        /// </summary>
        [Fact]
        public void StoredLotsAndSpilloverFactors_ReadBack()
        {
            // The working folder is switched to the new database folder before DatabaseUpdater is
            // built, since the database is looked for in the working folder.
            Environment.CurrentDirectory = TestFiles.CreateDatabase();
            FcBeadReader.ReadFromFile(TestFiles.ExamplePath("PE.bls"), out var fcBeadLotEntities, out var sofs);
            var databaseUpdater = new DatabaseUpdater();

            Assert.True(databaseUpdater.PopulateFcBeadLots(fcBeadLotEntities));
            Assert.True(databaseUpdater.PopulateSpilloverFactors(sofs));

            // Assert.Single checks that the new database holds exactly one lot and returns it, so
            // its four stored fields can be compared in one tuple.
            var lot = Assert.Single(databaseUpdater.GetFcBeadLots());
            var expectedLot = fcBeadLotEntities[0];
            Assert.Equal((expectedLot.LotId, expectedLot.FluorochromeName, expectedLot.ExpirationDate, expectedLot.BeadLotFileContent),
                (lot.LotId, lot.FluorochromeName, lot.ExpirationDate, lot.BeadLotFileContent));
            var sof = Assert.Single(databaseUpdater.GetSpilloverFactors());
            Assert.Equal((sofs[0].Name, sofs[0].LotId), (sof.Name, sof.LotId));
            // Factors are compared as ordered sequences, so they must read back in the order they
            // were parsed.
            Assert.Equal(sofs[0].Factors.Select(f => (f.Laser, f.Filter, f.Factor)), sof.Factors.Select(f => (f.Laser, f.Filter, f.Factor)));
        }
    }
}
