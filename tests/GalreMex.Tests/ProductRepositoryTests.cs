/*
 * Checks that ProductRepository reports a TM code's stock per batch as inventory minus what that
 * TM's own live SELF orders have taken. Products, inventory rows and orders with JSON cart lines
 * are saved on the test context. They are then read through a new ProductRepository, so only
 * stored data counts.
 */
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    public class ProductRepositoryTests : DbTest
    {
        [Fact]
        public async Task Stock_is_inventory_less_self_orders_of_the_tm_code()
        {
            var tm = new User { UserId = Guid.NewGuid(), EmpCode = "TM1", MobileNumber = "9000000001", IsActive = true, CreatedAt = DateTime.UtcNow };
            var other = new User { UserId = Guid.NewGuid(), EmpCode = "TM2", MobileNumber = "9000000002", IsActive = true, CreatedAt = DateTime.UtcNow };
            var stocked = new Product { ProductId = Guid.NewGuid(), ProductCode = "P1", Name = "Stocked", CreatedAt = DateTime.UtcNow };
            var empty = new Product { ProductId = Guid.NewGuid(), ProductCode = "P2", Name = "Empty", CreatedAt = DateTime.UtcNow.AddMinutes(-1) };
            Db.AddRange(tm, other, stocked, empty);
            // TM1 holds P1 in three live batches and one deleted batch. P2 is stocked only under
            // TM2.
            Db.TmInventories.AddRange(
                new TmInventory { TmInventoryId = Guid.NewGuid(), TmCode = "TM1", ProductCode = "P1", BatchNo = "B1", Qty = 50 },
                new TmInventory { TmInventoryId = Guid.NewGuid(), TmCode = "TM1", ProductCode = "P1", BatchNo = "B2", Qty = 5 },
                new TmInventory { TmInventoryId = Guid.NewGuid(), TmCode = "TM1", ProductCode = "P1", BatchNo = "", Qty = 9 },
                new TmInventory { TmInventoryId = Guid.NewGuid(), TmCode = "TM1", ProductCode = "P1", BatchNo = "B3", Qty = 7, IsDeleted = true },
                new TmInventory { TmInventoryId = Guid.NewGuid(), TmCode = "TM2", ProductCode = "P2", BatchNo = "B9", Qty = 4 });
            // Only the first order should reduce stock. The second is CNF, the third is deleted,
            // and the fourth was placed by another user.
            Db.Orders.AddRange(
                Order(tm, false, "[{\"ProductCode\":\"P1\",\"BatchNo\":\"B1\",\"Quantity\":12,\"OrderBySelfCnf\":\"SELF\"},{\"ProductCode\":\"P1\",\"BatchNo\":\"B2\",\"Quantity\":5,\"OrderBySelfCnf\":\"SELF\"}]"),
                Order(tm, false, "[{\"ProductCode\":\"P1\",\"BatchNo\":\"B1\",\"Quantity\":3,\"OrderBySelfCnf\":\"CNF\"}]"),
                Order(tm, true, "[{\"ProductCode\":\"P1\",\"BatchNo\":\"B1\",\"Quantity\":20,\"OrderBySelfCnf\":\"SELF\"}]"),
                Order(other, false, "[{\"ProductCode\":\"P1\",\"BatchNo\":\"B1\",\"Quantity\":30,\"OrderBySelfCnf\":\"SELF\"}]"));
            await Db.SaveChangesAsync();

            var result = (await new ProductRepository(NewContext()).GetProductsWithInventoryAsync(new[] { "TM1" })).ToList();

            Assert.Equal(new[] { "P1", "P2" }, result.Select(r => r.Product.ProductCode));
            // B1 is 50 - 12 = 38. B2's 5 - 5 = 0, the blank batch and the deleted B3 leave no
            // entry.
            Assert.Equal(("B1", 38), Assert.Single(result[0].Stock));
            // P2 is still listed, with no stock, since TM1 holds none of it.
            Assert.Empty(result[1].Stock);
            // An empty list of TM codes gives no products at all.
            Assert.Empty(await new ProductRepository(Db).GetProductsWithInventoryAsync(Array.Empty<string>()));
        }

        /// <summary>
        /// Builds an order whose user and orderer are the same person, carrying the given cart
        /// JSON.
        /// </summary>
        private static Order Order(User by, bool deleted, string cart) => new()
        {
            OrderId = Guid.NewGuid(), OrderNumber = Guid.NewGuid().ToString(), UserId = by.UserId, OrderedBy = by.UserId,
            OrderDate = DateTime.UtcNow, CartDetails = cart, IsDeleted = deleted
        };
    }
}
