/*
 * Adds inventory lookups that narrow step by step: rows for a tmCode, then rows for a tmCode and
 * product code, then a single nullable row also keyed by batch number.
 */
using DorveLia_Models.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalreMex.Repositories
{
    public interface ITmInventoryRepository : IRepository<TmInventory>
    {
        Task<IEnumerable<TmInventory>> GetInventoryByTmCodeAndProductCodeAsync(string tmCode, string productCode);
        Task<IEnumerable<TmInventory>> GetInventoryByTmCodeAsync(string tmCode);
        Task<TmInventory?> GetInventoryByBatchAsync(string tmCode, string productCode, string batchNo);
    }
}
