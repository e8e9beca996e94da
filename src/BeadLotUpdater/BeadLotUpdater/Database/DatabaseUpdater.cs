/*
 * Reads and writes bead lot and spillover factor rows in a SQL Server database reached through the
 * "DefaultConnection" connection string, and checks that this database exists and stores a new
 * enough version. The two Populate methods each open one connection and, for every incoming
 * record, first query it through the matching existence check, skipping a record whose lot and
 * name already have a row and inserting it otherwise. The version check runs as a chain:
 * IsSupportedDatabaseVersion calls GetCurrentApplicationVersion, which first calls
 * ApplicationDatabaseExists. Errors inside the try blocks are logged and turned into false, null
 * or the rows read so far, instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using BeadLotUpdater.Helper;
using BeadLotUpdater.Model;
using NLog;

namespace BeadLotUpdater.Database
{
    public class DatabaseUpdater
    {
        /// <summary>
        /// Only ApplicationDatabaseExists uses this name; the version query in
        /// GetCurrentApplicationVersion spells the same name inline, so both must change together.
        /// </summary>
        private const string DatabaseName = "LANBEREX.Simplexity.SqlDb";

        /// <summary>
        /// Read from configuration on every access. A missing "DefaultConnection" entry makes the
        /// indexer return null and this property throw, and every caller builds its connection
        /// outside its try block.
        /// </summary>
        internal static string ConnectionString => ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;

        /// <summary>
        /// Expression-bodied, so the logger is fetched again on each use.
        /// </summary>
        private ILogger _log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Is the application database Supported?
        /// </summary>
        /// <returns>true if version is compatible</returns>
        public bool IsSupportedDatabaseVersion()
        {
            var dbVersion = GetCurrentApplicationVersion();
            // A null version (no database or no connection) yields false. Version.CompareTo ranks
            // an unset component below zero, so a stored "1.2" is less than a required "1.2.0".
            return dbVersion != null && dbVersion.CompareTo(FcBeadUpdaterConstants.MinimalRequiredVersion) >= 0;
        }

        /// <summary>
        /// Populate the local database
        /// </summary>
        /// <param name="fcBeadLots">fc bead lots</param>
        /// <returns>True:success, false:fail</returns>
        public bool PopulateFcBeadLots(IList<FcBeadLotEntity> fcBeadLots)
        {
            // The using disposes the connection on every exit, including the early return from the
            // catch.
            using (var connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                    // An empty list inserts nothing and returns true; a null list throws inside
                    // the try and returns false.
                    foreach (var beadLot in fcBeadLots)
                    {
                        // The check reuses this open connection. It disposes its reader before
                        // returning, which lets the insert below run on the same connection. If
                        // the check itself fails it reports false, so an insert is still
                        // attempted.
                        if (IsBeadLotExist(connection, beadLot.LotId, beadLot.FluorochromeName))
                        {
                            _log.Info("FcBead:"+beadLot.FluorochromeName+",Lot:"+beadLot.LotId+",already exists");
                            // A duplicate is skipped, not treated as an error, so a rerun over the
                            // same lots still returns true.
                            continue;
                        }

                        // Each insert commits on its own with no transaction, so rows added before
                        // a later failure stay in the table even though the method returns false.
                        var command = new SqlCommand(
                            @"INSERT INTO [FcBeadLot] " +
                            "(LotId, FluorochromeName, ExpirationDate, BeadLotFileContent) " +
                            "VALUES (@Val1, @Val2, @Val3, @Val4)", connection);
                        command.Parameters.AddWithValue("@Val1", beadLot.LotId);
                        command.Parameters.AddWithValue("@Val2", beadLot.FluorochromeName);
                        command.Parameters.AddWithValue("@Val3", beadLot.ExpirationDate);
                        command.Parameters.AddWithValue("@Val4", beadLot.BeadLotFileContent);
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        _log.Info("Added FcBead:" + beadLot.FluorochromeName + ",Lot:" + beadLot.LotId + ".");
                    }
                }
                catch (Exception e)
                {
                    // The first failing record ends the loop; records after it are not tried.
                    _log.Warn(e, "PopulateFcBeadLots execution failed");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Populate the local database
        /// </summary>
        /// <param name="spilloverFactors">spillover factors</param>
        /// <returns>True:success, false:fail</returns>
        public bool PopulateSpilloverFactors(IList<SpilloverFactor> spilloverFactors)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                    foreach (var sf in spilloverFactors)
                    {
                        // The spillover Name is matched against the Name column through the
                        // check's fluorochromeName parameter.
                        if (IsSpilloverFactorExist(connection, sf.LotId, sf.Name))
                        {
                            _log.Info("SpilloverFactor for FcBead:" + sf.Name + ",Lot:" + sf.LotId + ",already exists");
                            continue;
                        }

                        var command = new SqlCommand(
                            @"INSERT INTO [SpilloverFactor] " +
                            "(Name, LotId, Factors) " +
                            "VALUES (@Val1, @Val2, @Val3)", connection);
                        command.Parameters.AddWithValue("@Val1", sf.Name);
                        command.Parameters.AddWithValue("@Val2", sf.LotId);
                        // Factors are stored as JSON text. GetSpilloverFactors reads them back as
                        // a List of SpilloverFactorEntry, so the stored shape must deserialize to
                        // that type.
                        var json = JsonSerialize.ToJson(sf.Factors, false);
                        command.Parameters.AddWithValue("@Val3", json);
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        _log.Info("Added SpilloverFactor for FcBead:" + sf.Name + ",Lot:" + sf.LotId );
                    }
                }
                catch (Exception e)
                {
                    _log.Warn(e, "PopulateSpilloverFactors execution failed");
                    return false;
                }
            }

            return true;
        }

        internal List<FcBeadLotEntity> GetFcBeadLots()
        {
            var fcBeadLots = new List<FcBeadLotEntity>();

            using (var connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                    // Columns are later read by name, so a renamed column fails at read time
                    // rather than here.
                    var command = new SqlCommand(@"SELECT * FROM [FcBeadLot]", connection);
                    command.CommandType = CommandType.Text;
                    using (var dataReader = command.ExecuteReader())
                    {
                        if (dataReader.HasRows)
                        {
                            while (dataReader.Read())
                            {
                                var fcBeadLot = new FcBeadLotEntity
                                {
                                    LotId = dataReader["LotID"].ToString(),
                                    FluorochromeName = dataReader["FluorochromeName"].ToString(),
                                    ExpirationDate = DateTime.Parse(dataReader["ExpirationDate"].ToString()),
                                    BeadLotFileContent = dataReader["BeadLotFileContent"].ToString()
                                };

                                fcBeadLots.Add(fcBeadLot);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // On failure the rows read so far are returned, so callers cannot tell an
                    // empty table from a failed read.
                    _log.Warn(e, "GetFcBeadLots execution failed");
                }
            }


            return fcBeadLots;
        }

        internal List<SpilloverFactor> GetSpilloverFactors()
        {
            var spilloverFactors = new List<SpilloverFactor>();

            using (var connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                    var command = new SqlCommand(@"SELECT * FROM [SpilloverFactor]", connection);
                    command.CommandType = CommandType.Text;
                    using (var dataReader = command.ExecuteReader())
                    {
                        if (dataReader.HasRows)
                        {
                            while (dataReader.Read())
                            {
                                // If the JSON cannot be deserialized, the exception stops the loop
                                // and the rows read before it are returned.
                                var sfs = JsonSerialize.FromJson<List<SpilloverFactorEntry>>(dataReader["Factors"].ToString());
                                var spilloverFactor = new SpilloverFactor
                                {
                                    Name = dataReader["Name"].ToString(),
                                    LotId = dataReader["LotID"].ToString(),
                                    Factors = sfs
                                };

                                spilloverFactors.Add(spilloverFactor);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // As in GetFcBeadLots, a failure returns the partial list.
                    _log.Error(e, "GetFcBeadLots execution failed");
                }
            }


            return spilloverFactors;
        }


        /// <summary>
        /// Check DB for existing lot
        /// </summary>
        /// <param name="connection">db connection</param>
        /// <param name="lotId">bead lot id</param>
        /// <param name="fluorochromeName">fc bead name</param>
        /// <returns>true: exists, false: not exists</returns>
        internal bool IsBeadLotExist(SqlConnection connection, string lotId, string fluorochromeName)
        {
            // The Populate callers pass an open connection. A closed one is opened here, outside
            // the try, so an open failure reaches the caller.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            var commandText = @"SELECT * FROM [FcBeadLot] WHERE LotId = @LotId AND FluorochromeName = @FluorochromeName";
            try
            {
                var command = new SqlCommand(commandText, connection);
                // A null is replaced so the parameter always carries a value; a null lot id
                // therefore matches rows whose LotId is an empty string.
                command.Parameters.AddWithValue("@LotId", lotId ?? string.Empty);
                command.Parameters.AddWithValue("@FluorochromeName", fluorochromeName ?? string.Empty);

                using (var result = command.ExecuteReader())
                {
                    // Any number of matching rows counts as existing; the rows themselves are not
                    // read.
                    return result.HasRows;
                }
            }
            catch (Exception e)
            {
                // A failed query is reported as absent, so the caller goes on to try the insert.
                _log.Warn(e, "Query FcBeadLot failed");
            }
            return false;
        }

        /// <summary>
        /// Check DB for existing sps
        /// </summary>
        /// <param name="connection">db connection</param>
        /// <param name="lotId">bead lot id</param>
        /// <param name="fluorochromeName">fc bead name</param>
        /// <returns>true: exists, false: not exists</returns>
        internal bool IsSpilloverFactorExist(SqlConnection connection, string lotId, string fluorochromeName)
        {
            // Same pattern as IsBeadLotExist: opening happens outside the try and propagates to
            // the caller.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            var commandText = @"SELECT * FROM [SpilloverFactor] WHERE LotId = @LotId AND Name = @Name";
            try
            {
                var command = new SqlCommand(commandText, connection);
                command.Parameters.AddWithValue("@LotId", lotId ?? string.Empty);
                // A null name becomes an empty string, matching only rows with an empty Name.
                command.Parameters.AddWithValue("@Name", fluorochromeName ?? string.Empty);

                using (var result = command.ExecuteReader())
                {
                    return result.HasRows;
                }
            }
            catch (Exception e)
            {
                _log.Warn(e, "Query SpilloverFactor failed");
            }
            return false;
        }
        /// <summary>
        /// Returns the current version, as recorded within the application database.
        /// Returns null if the database does not exist.
        /// Returns FcBeadUpdaterConstants.InitialReleaseVersion if the database exists, but doesn't store version info (no ApplicationInfo table)
        ///
        /// This method may throw an exception if there are general database reading errors.
        /// </summary>
        /// <returns>the version stored within the database</returns>
        public Version GetCurrentApplicationVersion()
        {
            // ApplicationDatabaseExists also returns false when it cannot connect, so an
            // unreachable server gives null here too.
            if (!ApplicationDatabaseExists())
            {
                return null;
            }
            using (var connection = new SqlConnection(ConnectionString))
            {
                Version version = null;

                // The three-part name reads the table in that database whatever catalog the
                // connection string selects.
                var command = new SqlCommand("SELECT [Version] FROM [LANBEREX.Simplexity.SqlDb].[dbo].[ApplicationInfo]", connection);
                try
                {
                    connection.Open();
                    var reader = command.ExecuteReader();
                    // Only the first row is read. An existing but empty table is treated as the
                    // initial release.
                    if (reader.Read())

                    {
                        // Unparsable text makes Version.Parse throw; the general catch below
                        // leaves version null.
                        version = Version.Parse(reader[0].ToString());
                    }

                    else
                    {
                        version = FcBeadUpdaterConstants.InitialReleaseVersion;
                    }
                    reader.Close();

                }
                catch (SqlException e)
                {
                    // Every SqlException, not only a missing ApplicationInfo table, maps to the
                    // initial release version.
                    version = FcBeadUpdaterConstants.InitialReleaseVersion;
                    _log.Warn(e, "ApplicationInfo table does not exist");
                }
                catch (Exception e)
                {
                    // Other errors leave version null, which IsSupportedDatabaseVersion treats as
                    // unsupported.
                    _log.Warn(e, "Error executing GetCurrentApplicationVersion()");


                }

                return version;
            }

        }

        /// <summary>
        /// Is an existing Simplexity DB?
        /// </summary>
        /// <returns>true else false</returns>
        public bool ApplicationDatabaseExists()
        {
            using (var connection = new SqlConnection(ConnectionString))
            {

                try
                {

                    // db_id yields NULL for an unknown database name, and ExecuteScalar returns
                    // that as DBNull.Value.
                    using (var command = new SqlCommand("SELECT db_id('" + DatabaseName + "')", connection))
                    {
                        connection.Open();
                        return (command.ExecuteScalar() != DBNull.Value);
                    }

                }
                catch (Exception e)
                {
                    _log.Warn(e, "Cannot connect to application database.");
                    // Connection or query failures are reported as a missing database.
                    return false;
                }

            }

        }
    }
}
