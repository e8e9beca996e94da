/*
 * Runs the built BeadLotUpdater.dll through dotnet as a child process. Bead lot files are copied
 * into the FcBeadLotFiles folder beside the dll, and a new database folder serves as the working
 * folder. Each test then checks the exit code, the console output and the rows left in the
 * database. PutBeadLotFiles empties and refills the shared folder before a run, and Run waits for
 * the process and returns its exit code with all of its standard output. A successful run exits 0,
 * and a refused one exits with ErrorExitCode.
 */
using System;
using System.Diagnostics;
using System.IO;
using BeadLotUpdater.Model;
using Xunit;

namespace BeadLotUpdater.Tests
{
    /// <summary>
    /// Runs the program as its users do, with FcBeadLotFiles beside it and the database in the working folder.
    /// The tests of one class run one at a time, so each can lay out FcBeadLotFiles as it needs.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The exit code that every refused run is expected to return.
        /// </summary>
        private const int ErrorExitCode = 255;

        /// <summary>
        /// Every test shares this folder beside the program's dll, outside the per-test database
        /// folders.
        /// </summary>
        private static readonly string BeadLotFileFolder =
            Path.Combine(AppContext.BaseDirectory, FcBeadUpdaterConstants.FcBeadLotFileFolder);

        /// <summary>
        /// Both example lots and their factors are stored once; a file with a wrong checksum is skipped.
        /// </summary>
        [Fact]
        public void UpdateRun_StoresEachLotOnce_AndSkipsAFileWithAWrongChecksum()
        {
            string database = TestFiles.CreateDatabase();
            PutBeadLotFiles("FITC.bls", "PE.bls");
            // The changed lot id no longer matches the file's checksum, so this file is refused
            // while the other two load, and the run still exits 0.
            File.WriteAllText(Path.Combine(BeadLotFileFolder, "Tampered.bls"),
                TestFiles.ExampleText("FITC.bls").Replace("F2001", "F2002"));

            var (exitCode, output) = Run(database);

            Assert.Equal(0, exitCode);
            Assert.Contains("Import failed because checksum operation failed!", output);
            // Rows are sorted by LotId. The whole file text is stored as BeadLotFileContent, and
            // Query gives every cell as a string.
            Assert.Equal(new[]
            {
                new[] { "K1001/F2001", "FITC", "2027-11-30 00:00:00", TestFiles.ExampleText("FITC.bls") },
                new[] { "K1002/P3001", "PE", "2028-05-31 00:00:00", TestFiles.ExampleText("PE.bls") }
            }, TestFiles.Query(database, "SELECT LotId, FluorochromeName, ExpirationDate, BeadLotFileContent FROM FcBeadLot ORDER BY LotId"));
            // Each lot's factors are stored as one JSON array in file order, with 100 written as
            // 100.0.
            Assert.Equal(new[]
            {
                new[] { "FITC", "K1001/F2001", "[{\"laser\":\"Blue\",\"filter\":\"525/40\",\"factor\":100.0},{\"laser\":\"Blue\",\"filter\":\"585/42\",\"factor\":21.5},{\"laser\":\"Red\",\"filter\":\"660/10\",\"factor\":0.4}]" },
                new[] { "PE", "K1002/P3001", "[{\"laser\":\"Blue\",\"filter\":\"525/40\",\"factor\":1.8},{\"laser\":\"Blue\",\"filter\":\"585/42\",\"factor\":100.0},{\"laser\":\"Red\",\"filter\":\"660/10\",\"factor\":6.2}]" }
            }, TestFiles.Query(database, "SELECT Name, LotId, Factors FROM SpilloverFactor ORDER BY LotId"));

            (exitCode, output) = Run(database);

            // A second run over the same files reports each lot and its factors as already there
            // and still exits 0. The counts stay at two each.
            Assert.Equal(0, exitCode);
            Assert.Contains("FcBead:PE,Lot:K1002/P3001,already exists", output);
            Assert.Contains("SpilloverFactor for FcBead:PE,Lot:K1002/P3001,already exists", output);
            Assert.Equal(new[] { new[] { "2", "2" } },
                TestFiles.Query(database, "SELECT (SELECT COUNT(*) FROM FcBeadLot), (SELECT COUNT(*) FROM SpilloverFactor)"));
        }

        /// <summary>
        /// A version below 1.1.6.0, no ApplicationInfo table and no database are refused before anything is written.
        /// </summary>
        [Fact]
        public void UnsupportedDatabase_ExitsWithError_AndWritesNothing()
        {
            PutBeadLotFiles("FITC.bls");
            // There are three cases: the version is too low, the table is gone, and a null entry
            // stands for removing the database file itself.
            foreach (string change in new[] { "UPDATE ApplicationInfo SET Version = '1.1.5.0'", "DROP TABLE ApplicationInfo", null })
            {
                string database = TestFiles.CreateDatabase();
                if (change == null)
                {
                    // Deleting the file CreateDatabase made leaves an empty folder, with no
                    // database to open.
                    File.Delete(Path.Combine(database, TestFiles.DatabaseFile));
                }
                else
                {
                    TestFiles.Query(database, change);
                }

                var (exitCode, output) = Run(database);

                Assert.Equal(ErrorExitCode, exitCode);
                Assert.Contains("Unsupported database version", output);
                // Output with no mention of Populate shows that the run stopped before any writing
                // step.
                Assert.DoesNotContain("Populate", output);
            }
        }

        /// <summary>
        /// No FcBeadLotFiles folder, and a folder with no .bls file.
        /// </summary>
        [Fact]
        public void NothingToLoad_ExitsWithError()
        {
            string database = TestFiles.CreateDatabase();
            PutBeadLotFiles();
            // PutBeadLotFiles always creates the folder, so it is deleted here to get the
            // missing-folder case.
            Directory.Delete(BeadLotFileFolder);

            var (exitCode, output) = Run(database);

            Assert.Equal(ErrorExitCode, exitCode);
            Assert.Contains("Cannot find bead lot file folder.", output);

            PutBeadLotFiles();
            // The same content under a .txt name doesn't count, so the folder has no bead lot file
            // to load.
            File.WriteAllText(Path.Combine(BeadLotFileFolder, "FITC.txt"), TestFiles.ExampleText("FITC.bls"));

            (exitCode, output) = Run(database);

            Assert.Equal(ErrorExitCode, exitCode);
            Assert.Contains("Cannot find any bead lot files", output);
        }

        /// <summary>
        /// The folder is deleted with its contents first, so files left by another test never reach
        /// a run. Then each named example is copied in.
        /// </summary>
        private static void PutBeadLotFiles(params string[] names)
        {
            if (Directory.Exists(BeadLotFileFolder))
            {
                Directory.Delete(BeadLotFileFolder, true);
            }

            Directory.CreateDirectory(BeadLotFileFolder);
            foreach (string name in names)
            {
                File.Copy(TestFiles.ExamplePath(name), Path.Combine(BeadLotFileFolder, name));
            }
        }

        private static (int ExitCode, string Output) Run(string workingFolder)
        {
            // Only standard output is redirected, and only it is checked.
            var startInfo = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workingFolder,
                RedirectStandardOutput = true
            };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BeadLotUpdater.dll"));
            using (var process = Process.Start(startInfo))
            {
                // The output is read to the end before WaitForExit, so the child can't block on a
                // full output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
    }
}
