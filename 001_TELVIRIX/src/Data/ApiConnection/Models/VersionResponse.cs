/*
 * Body of the data-version request; GetMasterJsonVersion reads only this integer.
 */
namespace TELVIRIX.Data.ApiConnection.Models
{
    public class VersionResponse
    {
        public int Version { get; set; }
    }
}
