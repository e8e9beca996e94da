using System;
using System.Collections.Generic;
using System.IO;
using BeadLotUpdater.Database;
using BeadLotUpdater.Model;
using BeadLotUpdater.Parser;
using NLog;

namespace BeadLotUpdater
{
    class Program
    {
        /// <summary>
        /// The process exit code: -1 for any failure, 0 for success.
        /// </summary>
        private const int ErrorCode = -1;
        private const int SuccessCode = 0;

        /// <summary>
        /// The logger is resolved again on every access.
        /// </summary>
        private static ILogger _log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        public static int Main(string[] args)
        {
            _log.Info("######Start FCBeadLot Update######");

            _log.Info("Check database version");
            DatabaseUpdater databaseUpdater = new DatabaseUpdater();
            // The database version is checked before any file is read, so an unsupported database
            // leaves everything untouched.
            if (!databaseUpdater.IsSupportedDatabaseVersion())
            {
                _log.Error("Unsupported database version");
                return ErrorCode;
            }

            // The folder is resolved against the application base directory, not the working
            // directory.
            string beadLotFilesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                FcBeadUpdaterConstants.FcBeadLotFileFolder);

            if (!Directory.Exists(beadLotFilesFolder))
            {
                _log.Error("Cannot find bead lot file folder.");
                return ErrorCode;
            }

            string[] beadLotFilePaths =
                Directory.GetFiles(beadLotFilesFolder, FcBeadUpdaterConstants.BeadLotFileExtension);

            if (beadLotFilePaths.Length == 0)
            {
                _log.Error("Cannot find any bead lot files");
                return ErrorCode;
            }

            List<FcBeadLotEntity> allFcBeadLotEntities = new List<FcBeadLotEntity>();
            List<SpilloverFactor> allSpilloverFactors = new List<SpilloverFactor>();
            foreach (var beadLotFilePath in beadLotFilePaths)
            {
                // A file that fails is logged and skipped. The run carries on and can still return
                // success without it.
                try
                {
                    List<FcBeadLotEntity> fcBeadLotEntities;
                    List<SpilloverFactor> sofs;
                    
                    FcBeadReader.ReadFromFile(beadLotFilePath, out fcBeadLotEntities, out sofs);
                    allFcBeadLotEntities.AddRange(fcBeadLotEntities);
                    allSpilloverFactors.AddRange(sofs);
                }
                catch (Exception e)
                {
                    _log.Error(e, e.Message);
                }
            }

            _log.Info("Populate FcBeadLots to database");
            // Lots are written before spillover factors. If this step fails, spillover factors are
            // not attempted.
            if (!databaseUpdater.PopulateFcBeadLots(allFcBeadLotEntities))
            {
                _log.Error("Unable to Populate FcBeadLots to database");
                return ErrorCode;
            }

            _log.Info("Populate SpilloverFactors to database");
            if (!databaseUpdater.PopulateSpilloverFactors(allSpilloverFactors))
            {
                _log.Error("Unable to Populate SpilloverFactors to database");
                return ErrorCode;
            }

            return SuccessCode;
        }
    }
}
