using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BeadLotUpdater.Model;

namespace BeadLotUpdater.Parser
{
    /// <summary>
    /// Class used for Fc Bead file parsing
    /// </summary>
    public class FcBeadFileParser
    {
        #region Private Constants

        /// <summary>
        /// Tokens that stand for a comma, line feed, carriage return or double quote inside a cell.
        /// Cells are split on raw commas first, and RestoreSpecialCharacters turns the tokens back
        /// into characters afterwards.
        /// </summary>
        private const string ReplacementComma = "|^~^$^~^$^~^Comma^~^$^~^$^~^|";
        private const string ReplacementNewLine = "|^~^$^~^$^~^New^~^$^~^$^~^Line^~^$^~^$^~^|";
        private const string ReplacementCarriageReturn = "|^~^$^~^$^~^Carriage^~^$^~^$^~^Return^~^$^~^$^~^|";
        private const string ReplacementQuote = "|^~^$^~^$^~^Quote^~^$^~^$^~^|";
        /// <summary>
        /// Expected row labels. Kit rows carry them in column 0 and lot rows in column 1, and they
        /// are compared exactly, with no trimming or case folding.
        /// </summary>
        private const string LotId = "Lot ID";
        private const string KitBeadProduct = "Bead Product";
        private const string KitPartNumber = "Part Number";
        private const string KitExpirationDate = "Expiration Date";
        private const string KitRegulatoryStatus = "Reg Status";
        private const string KitNumberOfFluors = "Number of Fluors in kit";
        private const string Version = "BLF Version";
        private const string ProductPartName = "Part Name";
        private const string ProductPartNumber = "Part No.";
        private const string ProductExpirationDate = "Exp. Date";
        private const string ProductAbd = "ABD";
        private const string ProductPrimaryLaser = "Primary Laser";
        private const string ProductPrimaryFilter = "Primary Filter";
        private const string Laser = "Laser";
        private const string Filter = "Filter";
        private const string SpillOverFactor = "SOF";
        private const int IndProductName = 1;
        private const int IndBeadLotFileVersion = 2;
        private const int IndKitLotId = 3;
        private const int IndKitProductName = 4;
        private const int IndKitPartNumber = 5;
        private const int IndKitExpirationDate = 6;
        private const int IndRegulatoryStatus = 7;
        private const int IndNumberOfFluorochrome = 8;
        private const int IndPartName = 10;
        private const int IndPartNumber = 11;
        private const int IndLotId = 12;
        private const int IndExpirationDate = 13;
        private const int IndAbd = 14;
        private const int IndPrimaryLaser = 15;
        private const int IndPrimaryFilter = 16;
        private const int IndSofTableHeader = 18;
        /// <summary>
        /// Line where lot rows begin. The expression IndDataStart - 7 used throughout gives 2, the
        /// first data column of a lot row.
        /// </summary>
        private const int IndDataStart = 9;

        #endregion

        /// <summary>
        /// Restore special characer back to original text
        /// </summary>
        /// <param name="stringToBeModified">modified text</param>
        /// <returns>Original text</returns>
        private static string RestoreSpecialCharacters(string stringToBeModified)
        {
            // Each token is distinct and none can be formed by a restored character, so the
            // replacement order has no effect. Text with no tokens comes back unchanged.
            stringToBeModified = stringToBeModified.Replace(ReplacementComma, ",")
                .Replace(ReplacementNewLine, "\n")
                .Replace(ReplacementCarriageReturn, "\r")
                .Replace(ReplacementQuote, "\"");
            return stringToBeModified;
        }

        private static void PopulateFcbKit(int lineNumber, string readString, FcBeadKit kit)
        {
            try
            {
                // Empty entries are kept so that column positions stay fixed; for example, "Lot
                // ID,," gives three cells.
                string[] lineArray = readString.Split(new[] { "," }, StringSplitOptions.None);

                switch (lineNumber)
                {
                    case IndKitLotId:
                        if (!Equals(lineArray[0], LotId))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }
                        kit.KitLotId = RestoreSpecialCharacters(lineArray[1]);
                        break;
                    case IndKitProductName:
                        if (!Equals(lineArray[0], KitBeadProduct))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }
                        kit.KitName = RestoreSpecialCharacters(lineArray[1]);
                        break;
                    case IndKitPartNumber:
                        if (!Equals(lineArray[0], KitPartNumber))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }
                        break;
                    case IndKitExpirationDate:
                        if (!Equals(lineArray[0], KitExpirationDate))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }

                        // A blank or whitespace date becomes 1/1/0001: the minimum date is
                        // formatted with the invariant culture so that Convert.ToDateTime below
                        // parses it back the same way.
                        if (lineArray[1].Trim().Equals(String.Empty))
                        {
                            DateTime dt = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month,
                                DateTime.MinValue.Day);
                            lineArray[1] = dt.ToString(CultureInfo.InvariantCulture);
                        }
                        kit.KitExpirationDate = Convert.ToDateTime(lineArray[1], CultureInfo.InvariantCulture);
                        break;
                    case IndRegulatoryStatus:
                        if (!Equals(lineArray[0], KitRegulatoryStatus))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }

                        break;
                    case IndNumberOfFluorochrome:
                        if (!Equals(lineArray[0], KitNumberOfFluors))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception from this method, including an index out of range for a row
                // without a comma, is replaced by this one message, and the inner exception is
                // discarded.
                throw new Exception("Import failed due to file format is not valid!");
            }
        }

        private static void PopulateFcbBeadLot(int lineNumber, string readString, FcBeadKit kit)
        {
            try
            {
                string[] lineArray = readString.Split(new[] { "," }, StringSplitOptions.None);

                switch (lineNumber)
                {
                    case IndPartName:
                        // Lot rows carry their label in column 1, and column 0 is not checked.
                        if (!Equals(lineArray[1], ProductPartName))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }

                        // Builds one lot per cell and then keeps only cells from column 2 on; the
                        // column 2 lot gets an empty name, which marks it as the placeholder. For
                        // ",Part Name,,FITC" the list holds a nameless lot followed by a FITC lot.
                        kit.FcBeadLots = lineArray
                            .Select((cont, index) => new FcBeadLot
                            { FluorochromeName = index == IndDataStart - 7 ? String.Empty : RestoreSpecialCharacters(cont) })
                            .Where((cont, index) => index >= IndDataStart - 7).ToList();
                        break;
                    case IndPartNumber:
                        if (!Equals(lineArray[1], ProductPartNumber))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }
                        break;
                    case IndLotId:
                        if (!Equals(lineArray[1], LotId))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }

                        // Values map to lots by position. A row with more data cells than there
                        // are lots throws and is reported as a format error, and a shorter row
                        // leaves the remaining lots without a lot ID.
                        lineArray = lineArray.Where((c, index) => index >= IndDataStart - 7).ToArray();
                        for (int index = 0; index < lineArray.Length; index++)
                        {
                            kit.FcBeadLots[index].LotId = RestoreSpecialCharacters(lineArray[index]);
                        }

                        break;
                    case IndExpirationDate:
                        if (!Equals(lineArray[1], ProductExpirationDate))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }
                        lineArray = lineArray.Where((c, index) => index >= IndDataStart - 7).ToArray();
                        for (int index = 0; index < lineArray.Length; index++)
                        {
                            // Blank per-lot dates get the same 1/1/0001 treatment as the kit
                            // expiration date.
                            if (lineArray[index].Trim().Equals(String.Empty))
                            {
                                DateTime dt = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month,
                                    DateTime.MinValue.Day);
                                lineArray[index] = dt.ToString(CultureInfo.InvariantCulture);
                            }
                            kit.FcBeadLots[index].ExpirationDate =
                                Convert.ToDateTime(lineArray[index], CultureInfo.InvariantCulture);
                        }
                        break;
                    case IndAbd:
                        // The whole ABD row, label check included, is skipped when the Part Name
                        // row created no lots. The count here still includes the placeholder lot.
                        if (kit.FluorochromeCount != 0)
                        {
                            if (!Equals(lineArray[1], ProductAbd))
                            {
                                throw new Exception("Import failed due to file format is not valid!");
                            }
                            lineArray = lineArray.Where((c, index) => index >= IndDataStart - 7).ToArray();
                            for (int index = 0; index < lineArray.Length; index++)
                            {
                                // A blank ABD cell defaults to 0 for the placeholder column and to
                                // 40000 for a real lot. A filled cell is parsed with the invariant
                                // culture, so "12.5" reads as 12.5 in any locale.
                                kit.FcBeadLots[index].Abd = string.IsNullOrEmpty(lineArray[index].Trim())
                                    ? index != 0
                                        ? float.Parse("40000", CultureInfo.InvariantCulture)
                                        : float.Parse("0.0", CultureInfo.InvariantCulture)
                                    : float.Parse(lineArray[index].Trim(), CultureInfo.InvariantCulture);
                            }
                        }
                        break;
                    case IndPrimaryLaser:
                        if (!Equals(lineArray[1], ProductPrimaryLaser))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }
                        lineArray = lineArray.Where((c, index) => index >= IndDataStart - 7).ToArray();
                        for (int index = 0; index < lineArray.Length; index++)
                        {
                            // Escape tokens are restored in laser names; the placeholder lot
                            // receives whatever text column 2 holds.
                            kit.FcBeadLots[index].PrimaryLaser = RestoreSpecialCharacters(lineArray[index]);
                        }

                        break;
                    case IndPrimaryFilter:
                        if (!Equals(lineArray[1], ProductPrimaryFilter))
                        {
                            throw new Exception("Import failed due to file format is not valid!");
                        }

                        lineArray = lineArray.Where((c, index) => index >= IndDataStart - 7).ToArray();
                        for (int index = 0; index < lineArray.Length; index++)
                        {
                            kit.FcBeadLots[index].PrimaryFilter = RestoreSpecialCharacters(lineArray[index]);
                        }
                        break;
                }

                if (lineNumber == IndSofTableHeader)
                {
                    if (Equals(lineArray[0], Laser) && Equals(lineArray[1], Filter) &&
                        Equals(lineArray[3], SpillOverFactor))
                        return;
                    throw new Exception("Import failed due to file format is not valid!");
                }

                // Rows with two or fewer cells, such as a blank line, are skipped. Every other row
                // after the header needs a cell for each lot; otherwise the index throws and
                // becomes a format error.
                if (lineNumber > IndSofTableHeader && lineArray.Length > IndDataStart - 7)
                {
                    for (int index = 0; index < kit.FcBeadLots.Count; index++)
                    {
                        // The spillover holder is created on the first table row, so it stays null
                        // for a file that has no rows past the header.
                        if (kit.FcBeadLots[index].SpilloverFactors == null)
                        {
                            kit.FcBeadLots[index].SpilloverFactors =
                                new SpilloverFactor { Factors = new List<SpilloverFactorEntry>() };
                        }

                        // Only an exactly empty cell is defaulted, not a whitespace one: it
                        // becomes 0 for the placeholder lot and 100 for a named lot. For example,
                        // the row "Blue,530/30,," with lots [placeholder, FITC] gives factors 0
                        // and 100.
                        if (lineArray[index + IndDataStart - 7] == string.Empty)
                        {
                            if (kit.FcBeadLots[index].FluorochromeName == string.Empty)
                            {
                                lineArray[index + IndDataStart - 7] = "0";
                            }
                            else
                            {
                                lineArray[index + IndDataStart - 7] = "100";
                            }
                        }

                        // Each row adds one entry per lot with that row's laser and filter, so
                        // every lot's factor list follows the order of the table rows.
                        kit.FcBeadLots[index].SpilloverFactors.Factors.Add(new SpilloverFactorEntry
                        {
                            Filter = RestoreSpecialCharacters(lineArray[1]),
                            Laser = RestoreSpecialCharacters(lineArray[0]),
                            Factor = Double.Parse(lineArray[index + IndDataStart - 7], CultureInfo.InvariantCulture)
                        });
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("Import failed due to file format is not valid!");
            }
        }

        /// <summary>
        /// Import FcBeadLot file
        /// </summary>
        /// <param name="fcbKitStreamToBeImported">Input Stream</param>
        /// <returns>An instance of <see cref="FcBeadKit"/></returns>
        public static FcBeadKit ImportFcbKit(Stream fcbKitStreamToBeImported)
        {
            int lineCounter = 0;
            string readString = string.Empty;
            FcBeadKit fcKit = new FcBeadKit();

            //Check version & checksum
            fcbKitStreamToBeImported.Seek(0, SeekOrigin.Begin);
            StreamReader streamReader = new StreamReader(fcbKitStreamToBeImported);
            while (!streamReader.EndOfStream)
            {
                lineCounter++;
                readString = streamReader.ReadLine();
                if (lineCounter.Equals(IndBeadLotFileVersion))
                {
                    if (
                        readString != null && readString.Substring(0, Version.Length)
                            .Equals(Version))
                    {
                        if (!ChecksumUtility.TestChecksum(fcbKitStreamToBeImported))
                        {
                            throw new Exception("Import failed because checksum operation failed!");
                        }
                        break;
                    }
                    throw new Exception("Import failed because file format is not valid!");
                }
            }

            //Fill FluoroChromeLot
            lineCounter = 0;
            fcbKitStreamToBeImported.Seek(0, SeekOrigin.Begin);
            // A fresh reader is needed because the first reader buffered ahead, and seeking the
            // stream does not clear that buffer.
            streamReader = new StreamReader(fcbKitStreamToBeImported);
            while (!streamReader.EndOfStream)
            {
                lineCounter++;
                readString = streamReader.ReadLine();

                // The checksum line ends parsing, so nothing after it reaches the populate
                // methods.
                if (readString.Contains(ChecksumUtility.CheckSum))
                {
                    break;
                }
                if (lineCounter < IndDataStart)
                {
                    PopulateFcbKit(lineCounter, readString, fcKit);
                }
                else
                {
                    PopulateFcbBeadLot(lineCounter, readString, fcKit);
                }
            }
            // Drops the placeholder lot built from column 2, so FluorochromeCount afterwards
            // counts only real data columns.
            fcKit.FcBeadLots.RemoveAt(0);
            return fcKit;
        }
    }
}
