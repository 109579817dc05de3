using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    /// <summary>
    /// A user's live (not soft-deleted) addresses, at most one of them the default.
    /// </summary>
    public class ShippingAddressRepository : Repository<ShippingAddress>, IShippingAddressRepository
    {
        public ShippingAddressRepository(ApplicationDbContext context) : base(context)
        {
        }

        /// <summary>
        /// The default address comes first.
        /// </summary>
        public async Task<IEnumerable<ShippingAddress>> GetByUserIdAsync(Guid userId)
        {
            return await _dbSet
                .Where(a => a.UserId == userId && !a.IsDeleted)
                .OrderByDescending(a => a.IsDefault)
                .ToListAsync();
        }

        public async Task<ShippingAddress?> GetDefaultAddressAsync(Guid userId)
        {
            return await _dbSet
                .FirstOrDefaultAsync(a => a.UserId == userId && a.IsDefault && !a.IsDeleted);
        }

        /// <summary>
        /// Clears the user's other defaults; false when the address is not the user's.
        /// </summary>
        public async Task<bool> SetDefaultAddressAsync(Guid addressId, Guid userId)
        {
            var addresses = await _dbSet
                .Where(a => a.UserId == userId && !a.IsDeleted)
                .ToListAsync();

            if (!addresses.Any(a => a.ShippingAddressId == addressId))
                return false;

            foreach (var address in addresses)
                address.IsDefault = address.ShippingAddressId == addressId;

            await _context.SaveChangesAsync();
            return true;
        }
    }
}
