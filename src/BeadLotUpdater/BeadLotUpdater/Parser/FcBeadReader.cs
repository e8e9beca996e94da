/*
 * Turns a bead lot file into flat records: one FcBeadLotEntity per lot, carrying the whole file
 * text, and one SpilloverFactor per lot, both keyed by the same combined lot ID. ReadFromFile
 * opens the file and passes it to ReadFromStream, which captures the raw text and then hands the
 * same stream to FcBeadFileParser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeadLotUpdater.Model;

namespace BeadLotUpdater.Parser
{
    public static class FcBeadReader
    {
        public static void ReadFromFile(string fullFileName, out List<FcBeadLotEntity> fcBeadLotEntities,
            out List<SpilloverFactor> sofs)
        {
            ReadFromStream(new FileStream(fullFileName, FileMode.Open, FileAccess.Read), out fcBeadLotEntities, out sofs);
        }

        internal static void ReadFromStream(Stream stream, out List<FcBeadLotEntity> fcBeadLotEntities,
            out List<SpilloverFactor> sofs)
        {
            sofs = new List<SpilloverFactor>();
            fcBeadLotEntities = new List<FcBeadLotEntity>();

            StreamReader sr = new StreamReader(stream);
            // ReadToEnd leaves the stream at its end, but ImportFcbKit seeks back to the start, so
            // the same stream can still be parsed.
            string beadLotFileContent = sr.ReadToEnd();

            FcBeadKit fcbKit = FcBeadFileParser.ImportFcbKit(stream);

            // The count is taken after the placeholder lot is removed, so the file must have
            // exactly one data column.
            if (fcbKit.FluorochromeCount != 1)
            {
                throw new Exception("One flurochrome per bead lot file is required!");
            }

            fcBeadLotEntities = fcbKit.FcBeadLots.Select(fcb => new FcBeadLotEntity
            {
                LotId = CreateComboLotId(fcbKit.KitLotId, fcb.LotId),
                FluorochromeName = fcb.FluorochromeName,
                BeadLotFileContent = beadLotFileContent,
                ExpirationDate = fcb.ExpirationDate
            }).ToList();

            sofs = fcbKit.FcBeadLots.Select(fcb => new SpilloverFactor
            {
                Name = fcb.FluorochromeName,
                LotId = CreateComboLotId(fcbKit.KitLotId, fcb.LotId),
                Factors = fcb.SpilloverFactors.Factors.Select(f =>
                        new SpilloverFactorEntry { Laser = f.Laser, Filter = f.Filter, Factor = f.Factor })
                    .ToList()
            }).ToList();
        }

        /// <summary>
        /// Joins the kit and lot IDs with a slash; for example, "K1" and "L2" give "K1/L2".
        /// </summary>
        internal static string CreateComboLotId(string pouchKitLotId, string lotId)
        {
            return pouchKitLotId + "/" + lotId;
        }
    }
}
