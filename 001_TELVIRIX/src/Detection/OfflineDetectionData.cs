namespace TELVIRIX.Detection;

/// <summary>
///     The master data shipped inside the library (a few games in the catalogue's own shape), which seeds a new
///     database so that games can be listed and detected before the catalogue service has ever been reached.
/// </summary>
internal static class OfflineDetectionData
{
    private const string MasterJsonResourceName = "TELVIRIX.MasterData.json";

    /// <summary>
    ///     Reads the embedded master JSON.
    /// </summary>
    /// <returns>The master JSON, or null if the library holds none.</returns>
    internal static string? ReadEmbeddedMasterJsonFile()
    {
        using Stream? stream = typeof(OfflineDetectionData).Assembly.GetManifestResourceStream(MasterJsonResourceName);
        if (stream == null)
        {
            Logger.Error("Embedded master data not found");
            return null;
        }

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
