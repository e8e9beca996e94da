using System;
using System.IO;
using System.Security.Cryptography;

namespace BeadLotUpdater.Parser
{
    /// <summary>
    /// Utility class for delaing with check sum operations
    /// </summary>
    public static class ChecksumUtility
    {
        /// <summary>
        /// Check sum pattern
        /// </summary>
        public const string CheckSum = "|^^|";
        /// <summary>
        /// Comma
        /// </summary>
        public const string Comma = ",";
        /// <summary>
        /// Hyphen
        /// </summary>
        public const string Hyphen = "-";

        /// <summary>
        /// Get Check sum of a stream
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <returns>Checksum string</returns>
        public static string GetChecksum(Stream stream)
        {
            // Rewinds so the hash always covers the whole stream, whatever the caller's position.
            stream.Seek(0, SeekOrigin.Begin);
            var bytes = ToByteArray(stream);
            var md5 = new MD5CryptoServiceProvider();
            // Hex pairs lose their hyphens, so "0A-1B" becomes "0A1B": uppercase hex with no
            // separators.
            return BitConverter.ToString(md5.ComputeHash(bytes)).Replace(Hyphen, string.Empty);
        }

        /// <summary>
        /// Convert stream object to an array of bytes
        /// </summary>
        /// <param name="stream">input stream</param>
        /// <returns>byte array</returns>
        private static byte[] ToByteArray(Stream stream)
        {
            byte[] byArray = new byte[stream.Length];
            stream.Read(byArray, 0, byArray.Length);
            return byArray;
        }

        /// <summary>
        /// Test whether check sum of a stream is matched to what have been defined into the stream
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <returns>A status indicating match or not match</returns>
        public static bool TestChecksum(Stream stream)
        {
            // Rebuilds the text line by line, ending each line with the writer's NewLine, so the
            // hash does not depend on the file's own line endings.
            string line = string.Empty;            
            stream.Seek(0, SeekOrigin.Begin);
            StreamReader streamReader = new StreamReader(stream);
            Stream strm = new MemoryStream();
            StreamWriter writer = new StreamWriter(strm);
            while (!streamReader.EndOfStream)
            {
                line = streamReader.ReadLine();
                if (line.Equals(string.Empty))
                {
                    writer.Write(writer.NewLine);
                }
                else
                {
                    writer.Write(line);
                    writer.Write(writer.NewLine);
                }
                // Only the first line holding the marker counts. That line is still in the writer
                // buffer, not flushed, so the hash covers only the lines before it.
                if (line.Contains(CheckSum))
                {
                    strm.Seek(0, SeekOrigin.Begin);
                    var checksum = GetChecksum(strm);
                    // "|^^|,0A1B,," becomes "0A1B". The comparison is ordinal and case-sensitive,
                    // so any space or lowercase hex fails.
                    line = line.Replace(CheckSum, string.Empty).Replace(Comma, string.Empty);
                    if (checksum.Equals(line))
                    {
                        return true;
                    }
                    return false;
                }
                // Flushing after every line keeps strm complete up to the line before the marker.
                writer.Flush();
            }
            // A stream with no marker line never matches.
            return false;
        }
    }
}
