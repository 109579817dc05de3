/*
 * Reads TmInventory rows through the shared context and skips rows flagged IsDeleted in every
 * query. Rows can be looked up by TmCode alone, by TmCode and ProductCode, or by one exact batch.
 * The class keeps its own reference to the context it also passes to the base repository.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class TmInventoryRepository : Repository<TmInventory>, ITmInventoryRepository
    {
        private readonly ApplicationDbContext _context;

        public TmInventoryRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns every live batch of one product for one TmCode, ordered by BatchNo, or an empty
        /// list if none match.
        /// </summary>
        public async Task<IEnumerable<TmInventory>> GetInventoryByTmCodeAndProductCodeAsync(string tmCode, string productCode)
        {
            return await _context.TmInventories
                .Where(i => i.TmCode == tmCode 
                    && i.ProductCode == productCode 
                    && !i.IsDeleted)
                .OrderBy(i => i.BatchNo)
                .ToListAsync();
        }

        /// <summary>
        /// Sorts by ProductCode and then BatchNo, so each product's batches come out grouped
        /// together.
        /// </summary>
        public async Task<IEnumerable<TmInventory>> GetInventoryByTmCodeAsync(string tmCode)
        {
            return await _context.TmInventories
                .Where(i => i.TmCode == tmCode && !i.IsDeleted)
                .OrderBy(i => i.ProductCode)
                .ThenBy(i => i.BatchNo)
                .ToListAsync();
        }

        /// <summary>
        /// Returns null when no live row matches; no ordering is applied if several do.
        /// </summary>
        public async Task<TmInventory?> GetInventoryByBatchAsync(string tmCode, string productCode, string batchNo)
        {
            return await _context.TmInventories
                .Where(i => i.TmCode == tmCode 
                    && i.ProductCode == productCode 
                    && i.BatchNo == batchNo
                    && !i.IsDeleted)
                .FirstOrDefaultAsync();
        }
    }
}
