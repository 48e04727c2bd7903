using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using BRANELOR.Dashboard.WebApp.Shared;
using CsvHelper;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    /// <summary>
    /// Writes record lists as CSV with CsvHelper and bundles CSV files into one zip.
    /// </summary>
    public class DataExportService : IDataExportService
    {
        /// <summary>
        /// T is a list of records: one header line from the record's properties, then one line
        /// per record.
        /// </summary>
        public byte[] ConvertDataRecordsToByteStream<T>(T records)
        {
            using var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csv.WriteRecords((IEnumerable)records);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// One zip entry per file, named by its FileName.
        /// </summary>
        public byte[] SaveZip(List<CSVFile> files)
        {
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    using var entry = zip.CreateEntry(file.FileName).Open();
                    entry.Write(file.FileContent);
                }
            }
            return stream.ToArray();
        }
    }
}
