/*
 * Adds per-user address listing, a nullable default lookup and a default setter; the setter takes
 * the user id along with the address id.
 */
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface IShippingAddressRepository : IRepository<ShippingAddress>
    {
        Task<IEnumerable<ShippingAddress>> GetByUserIdAsync(Guid userId);
        Task<ShippingAddress?> GetDefaultAddressAsync(Guid userId);
        Task<bool> SetDefaultAddressAsync(Guid addressId, Guid userId);
    }
}
