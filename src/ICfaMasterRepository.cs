/*
 * Adds one listing call for CfaMaster records to the generic repository.
 */
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface ICfaMasterRepository : IRepository<CfaMaster>
    {
        Task<IEnumerable<CfaMaster>> GetAllCfaMastersAsync();
    }
}
