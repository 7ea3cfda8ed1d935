/*
 * Base for data providers; it keeps the configuration from which ApiDataProvider reads
 * DownloadMode and database credentials.
 */
using TELVIRIX.Common;
namespace TELVIRIX.Data;

internal abstract class DataProvider
{
    internal TelvirixConfiguration TelvirixConfiguration { get; }

    private protected DataProvider(TelvirixConfiguration telvirixConfiguration)
    {
        TelvirixConfiguration = telvirixConfiguration;
    }
}
