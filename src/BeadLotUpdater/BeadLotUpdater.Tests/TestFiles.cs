/*
 * Helpers shared by the tests. They find and read the example files copied to the output folder,
 * strip and recompute checksum lines, and create and query SQLite database files by folder. A
 * checksum line is ChecksumUtility.CheckSum, a comma and the uppercase hex MD5 of the UTF-8 body
 * before it, ended by a newline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BeadLotUpdater.Parser;
using Microsoft.Data.Sqlite;

namespace BeadLotUpdater.Tests
{
    /// <summary>
    /// The example bead lot files, files made from them, and stand-in databases made from Schema.sql.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// The name of the database file inside a database folder. Query opens it, and ProgramTests
        /// deletes it.
        /// </summary>
        internal const string DatabaseFile = "LANBEREX.Simplexity.SqlDb.sqlite";

        internal static string ExamplePath(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Examples", name);
        }

        internal static string ExampleText(string name)
        {
            return File.ReadAllText(ExamplePath(name));
        }

        /// <summary>
        /// The lines of an example file before its checksum line.
        /// </summary>
        internal static string ExampleBody(string name)
        {
            string text = ExampleText(name);
            // The text is cut at the first occurrence of the checksum label. Without one, IndexOf
            // returns -1 and Substring throws.
            return text.Substring(0, text.IndexOf(ChecksumUtility.CheckSum, StringComparison.Ordinal));
        }

        internal static string WithChecksum(string body)
        {
            return body + ChecksumUtility.CheckSum + "," + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(body))) + "\n";
        }

        /// <summary>
        /// A new folder that holds the application database, made from Schema.sql.
        /// </summary>
        internal static string CreateDatabase()
        {
            // Each call makes a new, uniquely named temp folder, so no two tests share a database.
            string folder = Directory.CreateTempSubdirectory().FullName;
            Query(folder, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            return folder;
        }

        internal static List<string[]> Query(string folder, string sql)
        {
            var rows = new List<string[]>();
            // Pooling=False makes disposing close the file, so the child process and later deletes
            // don't meet a pooled handle.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, DatabaseFile) + ";Pooling=False"))
            {
                connection.Open();
                // A script of several statements is run in full. Schema.sql, UPDATE and DROP
                // return no rows and give an empty list.
                using (var reader = new SqliteCommand(sql, connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Every cell becomes an invariant-culture string, so rows can be compared
                        // as string arrays.
                        rows.Add(Enumerable.Range(0, reader.FieldCount)
                            .Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToArray());
                    }
                }
            }

            return rows;
        }
    }
}
