/*
 * Named JSON text kept in LiteDB under its Name, with a version and a UTC download time.
 * InitialMasterJson builds a MasterJson record with version 0 and the earliest possible date, so
 * the five-minute freshness shortcut never applies to it.
 */
using LiteDB;

namespace TELVIRIX.Data.Database.Models;

internal class JsonStorage
{
    [BsonId]
    public string Name { get; set; }
    public DateTime DownloadDate { get; set; } = DateTime.UtcNow;
    public string Content { get; set; }
    public int Version { get; set; }

    public JsonStorage(string name, string content, int version)
    {
        Name = name;
        Content = content;
        Version = version;
    }

    public static JsonStorage InitialMasterJson(string content)
    {
        var json = new JsonStorage("MasterJson", content, 0) 
            { DownloadDate = DateTime.MinValue };
        return json;
    }
}
