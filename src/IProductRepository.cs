using DorveLia_Models.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalreMex.Repositories
{
    /// <summary>
    /// Product reads, with per-customer-code stock available.
    /// </summary>
    public interface IProductRepository : IRepository<Product>
    {
        Task<IEnumerable<Product>> GetActiveProductsAsync();
        Task<Product?> GetProductByIdAsync(Guid productId);
        /// <summary>
        /// Each product comes with a list pairing a batch number and its quantity, merged over the given codes.
        /// </summary>
        Task<IEnumerable<(Product Product, List<(string BatchNo, int Qty)> Stock)>> GetProductsWithInventoryAsync(IEnumerable<string> customerCodes);
    }
}
