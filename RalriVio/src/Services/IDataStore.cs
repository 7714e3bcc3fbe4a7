/*
 * Generic async store keyed by a string id. Add, update and delete report success as a bool, and
 * forceRefresh is false by default.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
