/*
 * Turns records of any type, or a list of CSV files, into a byte array, and does so without
 * awaiting.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public interface IDataExportService
    {
        public byte[] ConvertDataRecordsToByteStream<T>(T records);
        public byte[] SaveZip(List<CSVFile> files);

    }
}
