/*
 * Adds a single listing call for State rows to the generic repository.
 */
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface IStateRepository : IRepository<State>
    {
        Task<IEnumerable<State>> GetAllStatesAsync();
    }
}
