using LiteDB;
using System;
using System.Collections.Generic;

namespace TELVIRIX.Data.Database.Interfaces
{
    internal interface ICollection<TModel, in TKey> where TModel : class
    {
        LiteDatabase Connection { get; }
        /// <summary>
        /// Get an item from a collection
        /// </summary>
        /// <param name="model">The found item</param>
        /// <param name="id">The ID of the item to find</param>
        /// <remarks>
        /// The item cannot be serialized by LiteDB if it has no public accessors/accesors do not have public getters and setters
        /// </remarks>
        /// <returns></returns>
        nint Get(out TModel model, TKey id);
        nint Add(TModel item);
        nint Update(TModel item);
        nint AddOrUpdate(TModel item);
        nint Remove(TKey id);
    }
}
