/*
 * Extends the generic Cart repository with per-user cart queries and edits. Every method here that
 * takes a cart id also takes the user id, so each of those calls names the owner too.
 */
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface ICartRepository : IRepository<Cart>
    {
        Task<IEnumerable<Cart>> GetCartItemsByUserIdAsync(Guid userId);
        Task<Cart?> GetCartItemByUserAndProductAsync(Guid userId, Guid productId);
        Task<Cart?> GetCartItemByIdAndUserAsync(Guid cartId, Guid userId);
        Task<bool> RemoveCartItemAsync(Guid cartId, Guid userId);
        Task<bool> ClearCartAsync(Guid userId);
        Task<bool> UpdateCartItemQuantityAsync(Guid cartId, Guid userId, int quantity);
    }
}
