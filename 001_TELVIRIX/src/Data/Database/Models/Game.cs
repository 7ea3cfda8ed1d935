/*
 * LiteDB document for one title. BsonId makes TitleId the document key, so each title id maps to
 * one stored document. Detected and the detection status are local state that the API merge leaves
 * alone.
 */
using TELVIRIX.Common;
using LiteDB;

namespace TELVIRIX.Data.Database.Models;

internal class Game
{
    [BsonId] 
    public required int TitleId { get; set; }

    public required string TitleName { get; set; }
    public AppType AppType { get; set; }
    public bool Detected { get; set; } = false;
    public TelvirixGameDetectionStatus? TelvirixGameDetectionStatus { get; set; }
    public List<TelvirixGameDetection>? TelvirixGameDetectionActions { get; set; }
    public List<TelvirixGameStartupArgument>? TelvirixGameStartupArguments { get; set; }
}
