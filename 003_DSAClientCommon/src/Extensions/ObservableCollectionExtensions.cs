using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DSAClientCommon.Extensions
{
    /// <summary>
    /// Used to extend ObservableCollection to include an AddRange method
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> @this, IEnumerable<T> toAdd)
        {
            foreach (var element in toAdd)
            {
                @this.Add(element);
            }
        }
    }
}
