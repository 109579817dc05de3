/*
 * Lists all CFA master rows through the base repository's _dbSet.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class CfaMasterRepository : Repository<CfaMaster>, ICfaMasterRepository
    {
        public CfaMasterRepository(ApplicationDbContext context) : base(context)
        {
        }

        public async Task<IEnumerable<CfaMaster>> GetAllCfaMastersAsync()
        {
            // Loads every row, sorted ascending by name.
            return await _dbSet.OrderBy(c => c.CfaName).ToListAsync();
        }
    }
}
