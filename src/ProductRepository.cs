/*
 * Reads products while hiding soft-deleted rows, listing the newest first, and overrides the base
 * repository's `GetAllAsync` and `GetByIdAsync` with the same filter.
 * `GetProductsWithInventoryAsync` loads all active products and runs one raw PostgreSQL query that
 * nets stock per code, product and batch. It then pairs each product in memory with its batches
 * that have stock left.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;
using DorveLia_Models.DTOs;
using GalreMex.Data;

namespace GalreMex.Repositories;

public class ProductRepository : Repository<Product>, IProductRepository
{
    public ProductRepository(ApplicationDbContext context) : base(context)
    {
    }

    public async Task<IEnumerable<Product>> GetActiveProductsAsync()
    {
        return await _dbSet
            .Where(p => !p.IsDeleted)
            .OrderByDescending(p => p.CreatedAt)
            .ToListAsync();
    }

    public async Task<Product?> GetProductByIdAsync(Guid productId)
    {
        return await _dbSet
            .Where(p => p.ProductId == productId && !p.IsDeleted)
            .FirstOrDefaultAsync();
    }

    public override async Task<IEnumerable<Product>> GetAllAsync()
    {
        return await _dbSet
            .Where(p => !p.IsDeleted)
            .OrderByDescending(p => p.CreatedAt)
            .ToListAsync();
    }

    /// <summary>
    /// A soft-deleted product returns null, the same as a missing id.
    /// </summary>
    public override async Task<Product?> GetByIdAsync(Guid id)
    {
        return await _dbSet
            .Where(p => p.ProductId == id && !p.IsDeleted)
            .FirstOrDefaultAsync();
    }

    public async Task<IEnumerable<(Product Product, List<(string BatchNo, int Qty)> Stock)>> GetProductsWithInventoryAsync(IEnumerable<string> customerCodes)
    {
        // Null or empty codes return an empty result before any database call.
        if (customerCodes == null || !customerCodes.Any())
        {
            return Enumerable.Empty<(Product, List<(string BatchNo, int Qty)>)>();
        }

        var codes = customerCodes.ToList();
        
        var products = await _dbSet
            .Where(p => !p.IsDeleted)
            .OrderByDescending(p => p.CreatedAt)
            .ToListAsync();

        // The array is bound once as `@codes` and matched with `= ANY` in both branches of the
        // query.
        var codesParam = new Npgsql.NpgsqlParameter("codes", codes.ToArray());
       
        // The first branch expands each order's `cartdetails` JSON into rows, keeps only 'SELF'
        // lines, maps the orderer to an employee code, and negates the summed quantities. The
        // second branch sums `tminventory` stock, and the outer query adds the two per code,
        // product and batch. For example, stock of 10 with 3 ordered yields 7; 10 stock with 10
        // ordered nets 0 and is dropped by HAVING.
        var inventories = await _context.Database
            .SqlQueryRaw<InventorySummaryDto>(@"
                WITH Combined_Inventory AS (
                    SELECT us.empcode AS tmcode, x.""ProductCode"" as productcode, x.""BatchNo"" as batchno, SUM(x.""Quantity"") * -1 as qty
                    FROM orders o
                    CROSS JOIN LATERAL jsonb_to_recordset(o.cartdetails) AS x(""ProductCode"" text, ""BatchNo"" text, ""Quantity"" int, ""OrderBySelfCnf"" text)
                    LEFT OUTER JOIN users us ON o.orderedby = us.userid
                    WHERE o.isdeleted = false AND us.empcode = ANY(@codes) AND x.""OrderBySelfCnf"" = 'SELF'
                    GROUP BY us.empcode, x.""ProductCode"", x.""BatchNo""
                    
                    UNION ALL
                    
                    SELECT tmcode, productcode, batchno, SUM(qty) as qty
                    FROM tminventory
                    WHERE isdeleted = false AND tmcode = ANY(@codes)
                    GROUP BY tmcode, productcode, batchno
                )
                SELECT tmcode, productcode, batchno, CAST(SUM(qty) AS BIGINT) as qty
                FROM Combined_Inventory
                WHERE batchno IS NOT NULL AND batchno <> ''
                GROUP BY tmcode, productcode, batchno
                HAVING SUM(qty) > 0", codesParam)
            .ToListAsync();

        // Rows are matched by `ProductCode` alone, so each code's batch appears as its own entry.
        // Products without stock get an empty list, and the BIGINT quantity is narrowed to int.
        return products.Select(product => (
            product,
            inventories
                .Where(inv => inv.ProductCode == product.ProductCode && inv.Qty > 0)
                .Select(inv => (inv.BatchNo, (int)inv.Qty))
                .ToList()
        )).ToList();
    }
}
