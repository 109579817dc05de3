/*
 * Repository for State rows that adds one read returning all states sorted by StateName. Every
 * other operation comes from the generic base.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class StateRepository : Repository<State>, IStateRepository
    {
        public StateRepository(ApplicationDbContext context) : base(context)
        {
        }

        public async Task<IEnumerable<State>> GetAllStatesAsync()
        {
            return await _dbSet.OrderBy(s => s.StateName).ToListAsync();
        }
    }
}
