/*
 * Stores named JSON payloads in a LiteDB collection, using the record name as the document id. Get
 * returns 2311 when the name is absent, while Update and Remove return 2303 for a missing record.
 * Any LiteDB exception gives 2302, and success is 0. AddOrUpdate tries Update first and inserts
 * when Update reports an error.
 */
using TELVIRIX.Common;
using TELVIRIX.Data.Database.Interfaces;
using TELVIRIX.Data.Database.Models;
using TELVIRIX.Extensions;
using LiteDB;

namespace TELVIRIX.Data.Database.Collections
{
    /// <summary>
    ///     <para>
    ///         Stores miscellaneous data encoded in JSON to support operations
    ///     </para>
    /// </summary>
    internal class JsonStorageCollection : ICollection<JsonStorage, string>
    {
        public LiteDatabase Connection { get; }

        public JsonStorageCollection(LiteDatabase connection)
        {
            Connection = connection;
        }

        public nint Get(out JsonStorage? storage, string jsonStorageName)
        {
            // FindById treats the storage name as the document id, so this is a direct key lookup.
            storage = Connection.GetCollection<JsonStorage>().FindById(jsonStorageName);

            return storage == null ? 2311 : 0;
        }

        public nint Add(JsonStorage item)
        {
            var collection = Connection.GetCollection<JsonStorage>();

            try
            {
                collection.Insert(item);
                // Only creates the Name index when it is absent; later inserts skip this work.
                collection.EnsureIndex(x => x.Name);
            }
            catch (LiteException e)
            {
                Logger.Error("Unable to add JsonStorage record");
                Logger.Error(e.Message);
                return 2302;
            }

            return 0;
        }

        public nint Update(JsonStorage item)
        {
            var collection = Connection.GetCollection<JsonStorage>();

            try
            {
                // False means no record with that id exists, reported as 2303 rather than Get's
                // 2311.
                if (collection.Update(item))
                    return 0;
                Logger.Warning("Unable to update JsonStorage record");
                return 2303;
            }
            catch (LiteException e)
            {
                Logger.Error("Unable to update JsonStorage record");
                Logger.Error(e.Message);
                return 2302;
            }
        }

        public nint AddOrUpdate(JsonStorage item)
        {
            var result = Update(item);
            // For example, a first save of a new name gets 2303 from Update and is then inserted
            // by Add.
            return result.IsError() ? Add(item) : result;
        }

        public nint Remove(JsonStorage item) => Remove(item.Name);

        public nint Remove(string jsonStorageName)
        {
            var collection = Connection.GetCollection<JsonStorage>();
            try
            {
                // Delete returns false for an unknown name, which is logged and mapped to 2303.
                if (collection.Delete(jsonStorageName))
                    return 0;
                Logger.Error($"Unable to remove JsonStorage record - '{jsonStorageName}' does not exists");
                return 2303;
            }
            catch (LiteException e)
            {
                Logger.Error("Unable to remove JsonStorage record");
                Logger.Error(e.Message);
                return 2302;
            }
        }
    }
}
