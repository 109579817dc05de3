/*
 * Builds one filtered order query with dealer and zone data attached, computes summary figures
 * over it, and returns one page of orders sorted by order date. Every filter narrows the same
 * IQueryable, so the statistics and the page all see the same filtered set. Each statistic runs as
 * its own database query. The pending and back-order figures add a window of the last 60 days. The
 * approved and rejected figures split on whether the approval timestamp falls today or earlier, in
 * UTC.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using System.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public partial class OrderRepository : Repository<Order>, IOrderRepository, IRepository<Order>
    {
        public async Task<(IEnumerable<Order> orders, int totalCount, int pendingCount, decimal totalValue, int approvedCount, int rejectedCount, int backOrderCount)> GetOrdersWithStatsAsync(OrderFilterDto filter, Guid? salesExecutiveId = null)
        {
            // The includes only load related entities for the returned page; they do not change
            // the counts.
            IQueryable<Order> query = _context.Orders.Include(o => o.Dealer)
                .Include(o => o.PriceZone)
                .Include(o => o.Zone)
                .Include(o => o.TseZone);

            // A Guid.Empty id skips this filter entirely. A null id enters the block, but the null
            // check inside the lambda then lets every order through.
            if (salesExecutiveId != Guid.Empty)
            {
                query = query.Where(o => salesExecutiveId == null || o.EmployeeId == salesExecutiveId.ToString());
            }

            // Case-insensitive substring match, done by lowering both sides; orders with no order
            // number never match.
            if (!string.IsNullOrEmpty(filter.OrderNo))
                query = query.Where(o => o.OrderNo != null && o.OrderNo.ToLower().Contains(filter.OrderNo.ToLower()));
            if (filter.OrderDate.HasValue)
                query = query.Where(o => o.OrderDate == filter.OrderDate.Value);
            if (!string.IsNullOrEmpty(filter.DealerCode))
                query = query.Where(o => o.DealerCode != null && o.DealerCode.ToLower().Contains(filter.DealerCode.ToLower()));

            // Filtering 
            if (!string.IsNullOrEmpty(filter.CustomerCode))
                query = query.Where(o => o.DealerCode == filter.CustomerCode);
            if (!string.IsNullOrEmpty(filter.OrderBy))
                query = query.Where(o => o.RedisApprovedBy == filter.OrderBy);
            if (!string.IsNullOrEmpty(filter.BrandCode))
                query = query.Where(o => o.BrandCode == filter.BrandCode);
            if (!string.IsNullOrEmpty(filter.LineType))
                query = query.Where(o => o.LineType == filter.LineType);
            if (!string.IsNullOrEmpty(filter.BillType))
                query = query.Where(o => o.BillType == filter.BillType);
            if (!string.IsNullOrEmpty(filter.Division))
                query = query.Where(o => o.Division == filter.Division);
            // Both a null and an empty GUID mean that no price-zone filter is applied.
            if (filter.PriceZoneId.HasValue && filter.PriceZoneId != Guid.Empty)
                query = query.Where(o => o.PriceZoneId == filter.PriceZoneId);
            if (!string.IsNullOrEmpty(filter.ZoneCode))
                query = query.Where(o => o.ZoneCode == filter.ZoneCode);
            if (!string.IsNullOrEmpty(filter.TseCode))
                query = query.Where(o => o.TseCode == filter.TseCode);
            if (!string.IsNullOrEmpty(filter.Industry))
                query = query.Where(o => o.Industry == filter.Industry);
            if (!string.IsNullOrEmpty(filter.OrderCategory))
                query = query.Where(o => o.OrderCategory == filter.OrderCategory);
            if (filter.OrderStatus?.Any() == true)
            {
                var orderStatus = filter.OrderStatus;
                // Copied to a local so the provider translates it as a parameter; an order matches
                // when its status is the requested one.
                query = query.Where(o => o.OrderStatus == orderStatus);
            }
            if (!string.IsNullOrEmpty(filter.Platform))
                query = query.Where(o => o.Platform == filter.Platform);
            if (!string.IsNullOrEmpty(filter.MarketingPerson))
                query = query.Where(o => o.MarketingPerson == filter.MarketingPerson);
            // Both bounds are inclusive and test the approval timestamp, so orders that were never
            // approved drop out once either bound is given.
            if (filter.FromDate.HasValue)
                query = query.Where(o => o.RedisApprovedDateTime >= filter.FromDate.Value);
            if (filter.ToDate.HasValue)
                query = query.Where(o => o.RedisApprovedDateTime <= filter.ToDate.Value);
            // The cutoff keeps the current time of day, 60 days back in UTC, while today is
            // midnight UTC of the current date.
            var cutoff = DateTime.UtcNow.AddDays(-60);

            var today = DateTime.UtcNow.Date;

            // Stats

            var pendingQuery = query.Where(o => o.ReadinessPercentage < 100 && o.OrderDate >= cutoff);

            // Pending means readiness below 100 and an order date on or after the cutoff.
            int pendingCount = await pendingQuery.CountAsync();

            // The value total sums TaxableAmount over that same pending subset only.
            decimal totalValue = await pendingQuery.SumAsync(o => o.TaxableAmount);

            int approvedCount = await query.CountAsync(o => o.RedisApprovedDateTime.HasValue && o.RedisApprovedDateTime.Value >= today);

            int rejectedCount = await query.CountAsync(o => o.RedisApprovedDateTime.HasValue && o.RedisApprovedDateTime.Value < today);

            int backOrderCount = await query.CountAsync(o => o.BackorderQuantity > 0 && o.OrderDate >= cutoff);

            // Orders + TotalCount
            query = query.OrderBy(o => o.OrderDate);

            // The total comes from loading the whole filtered, sorted list and counting it in
            // memory.
            var totalCount = (await query.ToListAsync()).Count;
            // For example, PageNumber 3 with PageSize 20 gives skip 40, so rows 41 to 60 are
            // returned; PageNumber 1 skips nothing.
            var skip = (filter.PageNumber - 1) * filter.PageSize;
            // Paging runs after sorting by OrderDate, so each page has a defined order, though
            // orders sharing a date have no fixed order among themselves.
            var orders = await query.Skip(skip).Take(filter.PageSize).ToListAsync();

            return (orders, totalCount, pendingCount, totalValue, approvedCount, rejectedCount, backOrderCount);
        }
    }
}
