/*
 * Pairs a file name with the file's raw bytes for transfer.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class CSVFile
    {
        public string FileName { get; set; }

        public byte[] FileContent { get; set; }
    }
}
