/*
 * Exercises CartRepository's list, lookup, quantity, remove and clear operations on seeded cart
 * lines. It checks that prices come from the discounted price when one is set. It also checks that
 * every operation is scoped to the id and user pair, so another user's line is never changed.
 * Results are read back through fresh contexts where the database value matters.
 */
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    public class CartRepositoryTests : DbTest
    {
        private readonly User _user = NewUser();
        private readonly Product _first = new() { ProductId = Guid.NewGuid(), ProductCode = "P1", Name = "First", CreatedAt = DateTime.UtcNow };
        private readonly Product _second = new() { ProductId = Guid.NewGuid(), ProductCode = "P2", Name = "Second", CreatedAt = DateTime.UtcNow };

        /// <summary>
        /// Builds a quantity-one line whose TotalPrice is the discounted price when given, else the
        /// price (100 with 90 gives 90). CreatedAt lies minutesAgo in the past so ordering can be
        /// checked.
        /// </summary>
        private Cart Line(User user, Product product, decimal price, decimal? discounted, int minutesAgo) => new()
        {
            CartId = Guid.NewGuid(), UserId = user.UserId, ProductId = product.ProductId, Quantity = 1,
            Price = price, DiscountedPrice = discounted, TotalPrice = discounted ?? price, CreatedAt = DateTime.UtcNow.AddMinutes(-minutesAgo)
        };

        [Fact]
        public async Task A_users_cart_lists_changes_removes_and_clears_lines()
        {
            var newer = Line(_user, _first, 100m, null, 1);
            var older = Line(_user, _second, 80m, null, 5);
            Db.AddRange(_user, _first, _second, newer, older);
            await Db.SaveChangesAsync();
            var cart = new CartRepository(NewContext());

            var lines = (await cart.GetCartItemsByUserIdAsync(_user.UserId)).ToList();
            // The older line (five minutes ago) is expected before the newer one (one minute ago),
            // so lines are listed oldest first.
            Assert.Equal(new[] { older.CartId, newer.CartId }, lines.Select(l => l.CartId));
            // The Product navigation is expected to be loaded with each line.
            Assert.Equal("Second", lines[0].Product.Name);
            Assert.Equal(newer.CartId, (await cart.GetCartItemByUserAndProductAsync(_user.UserId, _first.ProductId))!.CartId);
            Assert.Equal("First", (await cart.GetCartItemByIdAndUserAsync(newer.CartId, _user.UserId))!.Product.Name);

            Assert.True(await cart.UpdateCartItemQuantityAsync(newer.CartId, _user.UserId, 3));
            // Quantity 3 at price 100 with no discount gives TotalPrice 300, read back through a
            // new context.
            Assert.Equal(300m, (await new CartRepository(NewContext()).GetCartItemByIdAndUserAsync(newer.CartId, _user.UserId))!.TotalPrice);
            Assert.True(await cart.RemoveCartItemAsync(older.CartId, _user.UserId));
            Assert.Single(await new CartRepository(NewContext()).GetCartItemsByUserIdAsync(_user.UserId));
            Assert.True(await cart.ClearCartAsync(_user.UserId));
            Assert.Empty(await new CartRepository(NewContext()).GetCartItemsByUserIdAsync(_user.UserId));
            // Clearing an already empty cart still returns true.
            Assert.True(await cart.ClearCartAsync(_user.UserId));
        }

        [Fact]
        public async Task Quantity_uses_the_discounted_price_and_another_users_line_is_untouched()
        {
            var other = NewUser();
            var discounted = Line(_user, _first, 100m, 90m, 1);
            var othersLine = Line(other, _second, 50m, null, 1);
            Db.AddRange(_user, other, _first, _second, discounted, othersLine);
            await Db.SaveChangesAsync();
            var cart = new CartRepository(Db);

            Assert.True(await cart.UpdateCartItemQuantityAsync(discounted.CartId, _user.UserId, 2));
            // Two units at the discounted 90 give 180, not 200. This is read from the tracked
            // instance because the repository shares Db.
            Assert.Equal(180m, discounted.TotalPrice);
            // The line exists but belongs to another user, so the id and user pair does not match
            // and false is returned.
            Assert.False(await cart.UpdateCartItemQuantityAsync(othersLine.CartId, _user.UserId, 9));
            Assert.False(await cart.RemoveCartItemAsync(othersLine.CartId, _user.UserId));
            Assert.Null(await cart.GetCartItemByIdAndUserAsync(othersLine.CartId, _user.UserId));
            var kept = (await new CartRepository(NewContext()).GetCartItemByIdAndUserAsync(othersLine.CartId, other.UserId))!;
            // The other user's line keeps quantity 1 after the refused update.
            Assert.Equal(1, kept.Quantity);
        }
    }
}
