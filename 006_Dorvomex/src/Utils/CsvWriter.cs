/*
 * Writes rows of doubles to a comma-separated text file, with an optional header row, and writes
 * raw bytes to a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Dorvomex.Utils
{
    public static class CsvWriter
    {
        public static void Write(List<List<double>> features,
                                 List<string> columnNames, string fileName)
        {
            var lines = new List<string>();
            var headers = String.Join(",", columnNames);
            lines.Add(headers);
            lines = AddFeatures(lines, features);
            File.WriteAllLines(fileName, lines);
        }

        public static void Write(List<List<double>> features,
                                 string fileName)
        {
            var lines = new List<string>();
            lines = AddFeatures(lines, features);
            File.WriteAllLines(fileName, lines);
        }

        public static List<string> AddFeatures(List<string> lines, List<List<double>> features)
        {
            foreach (var feature in features)
            {
                var stringFeatures = new List<string>();
                foreach (var f in feature)
                {
                    // Each value is rounded to 15 decimals and converted to decimal before
                    // invariant-culture formatting, so the separator is always a point. A NaN, an
                    // infinity or a value outside decimal's range throws OverflowException.
                    var replaced = ((decimal)Math.Round(f, 15)).ToString(CultureInfo.InvariantCulture);
                    stringFeatures.Add(replaced);
                }

                var joined = string.Join(",", stringFeatures);
                lines.Add(joined);
            }

            return lines;
        }

        public static void Write(byte[] image, string fileName)
        {
            File.WriteAllBytes(fileName, image);
        }
    }
}
