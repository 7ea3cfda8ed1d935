/*
 * Reads and writes Game records in a LiteDB collection, reporting results as status codes. The
 * codes are 0 on success, 2302 for a LiteDB exception, 2304 when a record is not found, 2305 for
 * missing detection data and 2306 for an empty executable location. Lookups use TitleId, while
 * Update and Delete go through LiteDB's document id. The detection helpers chain:
 * GetExecutableLocation calls GetTelvirixGameDetectionStatus, which calls Get, and each passes the
 * inner error code up unchanged.
 */
using System.Collections.Generic;
using TELVIRIX.Common;
using TELVIRIX.Data.Database.Interfaces;
using TELVIRIX.Data.Database.Models;
using TELVIRIX.Extensions;
using LiteDB;

#pragma warning disable S4136

namespace TELVIRIX.Data.Database.Collections
{
    /// <summary>
    ///     <para>
    ///         Stores individual data of games.
    ///     </para>
    /// </summary>
    internal class GamesCollection : ICollection<Game, int>
    {
        public LiteDatabase Connection { get; }

        public GamesCollection(LiteDatabase connection)
        {
            Connection = connection;
        }

        public nint Get(out Game? game, int id)
        {
            // FindOne returns the first record whose TitleId matches, or null, which maps to 2304.
            game = Connection.GetCollection<Game>().FindOne(s => s.TitleId == id);

            return game == null ? 2304 : 0;
        }

        public IEnumerable<Game> GetAll() => Connection.GetCollection<Game>().FindAll();

        public IEnumerable<Game> GetAllDetected() => Connection.GetCollection<Game>().Find(x => x.Detected);

        public nint Add(Game item)
        {
            var collection = Connection.GetCollection<Game>();

            try
            {
                collection.Insert(item);
                // Runs after every insert; LiteDB only builds the TitleId index when it does not
                // already exist.
                collection.EnsureIndex(x => x.TitleId);
            }
            catch (LiteException e)
            {
                Logger.Error("Unable to add Game record");
                Logger.Error(e.Message);
                return 2302;
            }

            Logger.Verbose($"Game record Added - ({item.TitleId}) {item.TitleName}");

            return 0;
        }

        public nint Update(Game item)
        {
            var collection = Connection.GetCollection<Game>();

            try
            {
                // LiteDB returns false when no document has the item's id, which is reported as
                // not found (2304) rather than as an exception.
                if (collection.Update(item))
                {
                    Logger.Verbose($"Game record Updated - ({item.TitleId}) {item.TitleName}");
                    return 0;
                }

                Logger.Warning("Unable to update Game record - record not found");
                return 2304;
            }
            catch (LiteException e)
            {
                Logger.Error("Unable to update Game record");
                Logger.Error(e.Message);
                return 2302;
            }
        }

        /// <summary>
        /// Tries Update first and falls back to Add when Update reports an error status. For
        /// example, a new game gets 2304 from Update and is then inserted, returning Add's code.
        /// </summary>
        public nint AddOrUpdate(Game item)
        {
            var result = Update(item);
            return result.IsError() ? Add(item) : result;
        }

        /// <summary>
        /// Passes TitleId to the id-based overload, which hands it to LiteDB's Delete as the
        /// document id.
        /// </summary>
        public nint Remove(Game item) => Remove(item.TitleId);

        public nint Remove(int id)
        {
            var collection = Connection.GetCollection<Game>();
            try
            {
                if (collection.Delete(id))
                    return 0;
                Logger.Error($"Unable to remove Game record - '{id}' does not exists");
                return 2304;
            }
            catch (LiteException e)
            {
                Logger.Error("Unable to remove Game record");
                Logger.Error(e.Message);
                return 2302;
            }
        }

        public nint GetAllTelvirixGameDetectionActions(out List<TelvirixGameDetection>? detectionActions, int titleId)
        {
            detectionActions = null;

            var result = Get(out var game, titleId);

            if (result.IsError())
                return result;

            // A success from Get means FindOne found a record, so game is non-null here.
            detectionActions = game!.TelvirixGameDetectionActions;

            // A null or empty action list is reported as 2305.
            if (detectionActions?.Count > 0)
                return 0;

            Logger.Error($"No Telvirix Game Detection Actions found for {titleId} in database");
            return 2305;
        }

        public nint GetTelvirixGameDetectionStatus(out TelvirixGameDetectionStatus? status, int titleId)
        {
            status = null;

            var result = Get(out var game, titleId);

            if (result.IsError())
                return result;

            status = game!.TelvirixGameDetectionStatus;

            if (status != null)
                return 0;

            Logger.Error($"Missing TELVIRIXGameDetection record for {titleId} in database");
            return 2305;
        }

        public nint GetExecutableLocation(out string? location, int titleId)
        {
            location = null;

            var result = GetTelvirixGameDetectionStatus(out var status, titleId);

            // Passes on the lookup's error code; location stays null.
            if (result.IsError() || status == null)
                return result;

            location = status.ExecutableLocation;

            // Whitespace-only paths count as empty and return 2306.
            if (string.IsNullOrWhiteSpace(location))
            {
                Logger.Error($"Empty executable location for {titleId} in database");
                return 2306;
            }

            Logger.Verbose("Game executable - " + location);
            return 0;
        }
    }
}
