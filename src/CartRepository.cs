/*
 * Manages cart rows for one user at a time, on top of the generic Repository base. Every lookup,
 * removal and update by cart id also filters on user id, so a row is only found when it belongs to
 * the given user. Quantity changes recompute the stored total from the row's own prices.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class CartRepository : Repository<Cart>, ICartRepository
    {
        /// <summary>
        /// The same context handed to the base class, kept here to query the Cart set directly.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public CartRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        public async Task<IEnumerable<Cart>> GetCartItemsByUserIdAsync(Guid userId)
        {
            // Loads product and user with each row, oldest first.
            return await _context.Cart
                .Include(c => c.Product)
                .Include(c => c.User)
                .Where(c => c.UserId == userId)
                .OrderBy(c => c.CreatedAt)
                .ToListAsync();
        }

        public async Task<Cart?> GetCartItemByUserAndProductAsync(Guid userId, Guid productId)
        {
            return await _context.Cart
                .Include(c => c.Product)
                .FirstOrDefaultAsync(c => c.UserId == userId && c.ProductId == productId);
        }

        public async Task<Cart?> GetCartItemByIdAndUserAsync(Guid cartId, Guid userId)
        {
            return await _context.Cart
                .Include(c => c.Product)
                .FirstOrDefaultAsync(c => c.CartId == cartId && c.UserId == userId);
        }

        public async Task<bool> RemoveCartItemAsync(Guid cartId, Guid userId)
        {
            var cartItem = await _context.Cart
                .FirstOrDefaultAsync(c => c.CartId == cartId && c.UserId == userId);

            // Also false when the id exists but belongs to another user.
            if (cartItem == null)
                return false;

            _context.Cart.Remove(cartItem);
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<bool> ClearCartAsync(Guid userId)
        {
            var cartItems = await _context.Cart
                .Where(c => c.UserId == userId)
                .ToListAsync();

            // An empty cart counts as success; saving with no changes would write zero rows and
            // return false.
            if (!cartItems.Any())
                return true;

            _context.Cart.RemoveRange(cartItems);
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<bool> UpdateCartItemQuantityAsync(Guid cartId, Guid userId, int quantity)
        {
            var cartItem = await _context.Cart
                .FirstOrDefaultAsync(c => c.CartId == cartId && c.UserId == userId);

            if (cartItem == null)
                return false;

            cartItem.Quantity = quantity;
            cartItem.UpdatedAt = DateTime.UtcNow;
            
            // Recalculate total price
            var unitPrice = cartItem.DiscountedPrice ?? cartItem.Price;
            // The discounted price wins when set: price 50, discount 40, quantity 3 gives 120.
            // Quantity is not range-checked here.
            cartItem.TotalPrice = unitPrice * quantity;

            // Update marks every column modified, not just the changed ones.
            _context.Cart.Update(cartItem);
            return await _context.SaveChangesAsync() > 0;
        }
    }
}
