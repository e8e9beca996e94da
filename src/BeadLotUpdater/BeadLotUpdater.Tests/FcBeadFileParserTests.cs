/*
 * Tests the bead lot parser on example files and on texts made from them, through two paths:
 * FcBeadReader, which gives lot and spillover entities, and FcBeadFileParser.ImportFcbKit, which
 * gives the kit model. Each edited text gets a newly computed checksum from
 * TestFiles.WithChecksum, so only the rule under test fails; an edit without one trips the
 * checksum check instead. Import wraps a string in a UTF-8 stream, because both parsers read
 * streams.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BeadLotUpdater.Model;
using BeadLotUpdater.Parser;
using Xunit;

namespace BeadLotUpdater.Tests
{
    /// <summary>
    /// Reading bead lot files, and the rules that a file must follow.
    /// </summary>
    public class FcBeadFileParserTests
    {
        /// <summary>
        /// This message says "due to", while the version-line message says "because"; each is
        /// matched exactly.
        /// </summary>
        private const string FormatNotValid = "Import failed due to file format is not valid!";

        /// <summary>
        /// The kit's and the lot's values of an example file, its spillover factors among them.
        /// </summary>
        [Fact]
        public void ReadFromFile_GivesTheKitsAndTheLotsValues()
        {
            FcBeadReader.ReadFromFile(TestFiles.ExamplePath("FITC.bls"), out var fcBeadLotEntities, out var sofs);

            // The entity's LotId joins the kit lot and the fluorochrome lot with a slash: K1001
            // and F2001 give K1001/F2001.
            Assert.Equal("K1001/F2001", Assert.Single(fcBeadLotEntities).LotId);
            SpilloverFactor sof = Assert.Single(sofs);
            Assert.Equal(("FITC", "K1001/F2001"), (sof.Name, sof.LotId));
            // Each factor is formatted with the invariant culture, so 21.5 keeps its dot under any
            // locale.
            Assert.Equal(new[] { "Blue 525/40 100", "Blue 585/42 21.5", "Red 660/10 0.4" },
                sof.Factors.Select(f => f.Laser + " " + f.Filter + " " + f.Factor.ToString(CultureInfo.InvariantCulture)));

            FcBeadKit kit = Import(TestFiles.ExampleText("FITC.bls"));

            Assert.Equal(("FC Beads 1-Color FITC", "K1001", new DateTime(2027, 12, 31)),
                (kit.KitName, kit.KitLotId, kit.KitExpirationDate));
            FcBeadLot lot = Assert.Single(kit.FcBeadLots);
            Assert.Equal(("FITC", "F2001", new DateTime(2027, 11, 30), 52000f, "Blue", "525/40"),
                (lot.FluorochromeName, lot.LotId, lot.ExpirationDate, lot.Abd, lot.PrimaryLaser, lot.PrimaryFilter));
        }

        /// <summary>
        /// A checksum that doesn't match, and a second line that isn't the version line.
        /// </summary>
        [Fact]
        public void ImportFcbKit_RefusesAWrongChecksumAndAMissingVersionLine()
        {
            // The first text changes a factor and keeps the old checksum. The second gets a new
            // checksum, so only its version label is wrong.
            string tampered = TestFiles.ExampleText("FITC.bls").Replace("21.5", "31.5");
            string noVersion = TestFiles.WithChecksum(TestFiles.ExampleBody("FITC.bls").Replace("BLF Version", "BLX Version"));

            Assert.Equal("Import failed because checksum operation failed!",
                Assert.Throws<Exception>(() => Import(tampered)).Message);
            Assert.Equal("Import failed because file format is not valid!",
                Assert.Throws<Exception>(() => Import(noVersion)).Message);
        }

        /// <summary>
        /// A wrong label in the kit's header, and one in the product table.
        /// </summary>
        [Fact]
        public void ImportFcbKit_RefusesWrongLabels()
        {
            // Each pair swaps one label, and the commas hold the match to that cell alone.
            foreach (var (label, wrongLabel) in new[] { ("Bead Product,", "Bead Name,"), (",Part No.,", ",Part Num.,") })
            {
                string text = TestFiles.WithChecksum(TestFiles.ExampleBody("FITC.bls").Replace(label, wrongLabel));

                Assert.Equal(FormatNotValid, Assert.Throws<Exception>(() => Import(text)).Message);
            }
        }

        /// <summary>
        /// ImportFcbKit reads a kit with two fluorochromes; FcBeadReader refuses it.
        /// </summary>
        [Fact]
        public void TwoFluorochromes_AreReadButRefused()
        {
            string[] lines = TestFiles.ExampleBody("FITC.bls").Split('\n');
            string text = TestFiles.WithChecksum(string.Join("\n", lines.Select((line, index) =>
                index < 9 || line.Length == 0 ? line : line + "," + (index == 9 ? "PE" : line.Split(',').Last()))));

            Assert.Equal(new[] { "FITC", "PE" }, Import(text).FcBeadLots.Select(lot => lot.FluorochromeName));
            // The same text that ImportFcbKit accepts makes ReadFromStream throw, so the
            // one-fluorochrome rule is kept by the reader.
            Assert.Equal("One flurochrome per bead lot file is required!", Assert.Throws<Exception>(() =>
                FcBeadReader.ReadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)), out _, out _)).Message);
        }

        /// <summary>
        /// Empty cells: Exp. Date becomes DateTime.MinValue's date, ABD 40000, and an SOF 100.
        /// </summary>
        [Fact]
        public void EmptyCells_GetTheirDefaults()
        {
            // Each Replace empties one cell: the lot's expiration date (the kit's stays), the ABD
            // value, and the value of the Blue 585/42 factor row.
            string text = TestFiles.WithChecksum(TestFiles.ExampleBody("FITC.bls")
                .Replace(",Exp. Date,12/31/2027,11/30/2027", ",Exp. Date,12/31/2027,")
                .Replace(",ABD,,52000", ",ABD,,")
                .Replace("Blue,585/42,0,21.5", "Blue,585/42,0,"));

            FcBeadLot lot = Assert.Single(Import(text).FcBeadLots);

            // Factors[1] is the Blue 585/42 row, whose 21.5 was blanked, and 100 is what an empty
            // factor becomes.
            Assert.Equal((DateTime.MinValue.Date, 40000f, 100.0),
                (lot.ExpirationDate, lot.Abd, lot.SpilloverFactors.Factors[1].Factor));
        }

        private static FcBeadKit Import(string text)
        {
            return FcBeadFileParser.ImportFcbKit(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }
    }
}
