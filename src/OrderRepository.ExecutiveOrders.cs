/*
 * Both methods query the orders of one sales executive, narrow them with the same optional fields
 * of an OrderFilterDto, and then run several separate database aggregates over the filtered query.
 * The first returns one page of orders, plus delivered and pending counts, the value of pending
 * items and the total match count, all taken before paging. The second returns order counts and
 * per-day amount totals for the current and previous UTC dates, together with a list of log
 * strings. If any of its queries throws, it returns zeros and the logs. Each method builds its own
 * query from _dbSet; they share no other state.
 */
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using Microsoft.EntityFrameworkCore;
namespace GalreMex.Repositories;

public partial class OrderRepository : Repository<Order>, IOrderRepository
{
    public async Task<(IEnumerable<Order> orders, int DeliveredCount, int PendingCount, decimal ExecutivePendingAmount, int TotalCount, int PageNumber, int PageSize)> GetFilteredOrdersWithCountsAsync(Guid salesExecutiveId, OrderFilterDto filter)
    {
        // The includes load the customer, executive and item products into the returned entities.
        // Each filter below adds another Where, so all the filters that are supplied must match
        // together.
        var query = _dbSet
             .Where(o => o.SalesExecutiveId == salesExecutiveId)
             .Include(o => o.Customer)
             .Include(o => o.SalesExecutive)
             .Include(o => o.OrderItems)
             .ThenInclude(oi => oi.Product) // Include OrderItems for calculating total amount
             .AsQueryable();

        // Apply filters
        if (!string.IsNullOrEmpty(filter.CustomerName))
            query = query.Where(o => o.Customer.Name.Contains(filter.CustomerName));

        // The query already holds one executive's orders, so this filter either keeps all of them
        // or none.
        if (!string.IsNullOrEmpty(filter.SalesExecutiveName))
            query = query.Where(o => o.SalesExecutive.UserName.Contains(filter.SalesExecutiveName));

        if (!string.IsNullOrEmpty(filter.Location))
            query = query.Where(o => o.Customer.Address.Contains(filter.Location));

        if (!string.IsNullOrEmpty(filter.OrderNumber))
            query = query.Where(o => o.OrderNumber.Contains(filter.OrderNumber));

        if (!string.IsNullOrEmpty(filter.AreaName))
            query = query.Where(o => o.Customer.AreaName.Contains(filter.AreaName));

        if (!string.IsNullOrEmpty(filter.ProductName))
            query = query.Where(o => o.OrderItems.Any(oi => oi.Product.Name.Contains(filter.ProductName)));

        // The date bounds apply only when setOrderDate is true. Both bounds are inclusive and
        // compare date parts, so a ToDate of the 10th keeps an order placed at 23:59 that day.
        // Giving only one bound leaves the other side open.
        if (filter.setOrderDate)
        {
            if (filter.FromDate.HasValue)
                query = query.Where(o => o.OrderDate.Date >= filter.FromDate.Value.Date);

            if (filter.ToDate.HasValue)
                query = query.Where(o => o.OrderDate.Date <= filter.ToDate.Value.Date);
        }



        // Status is an exact match, so a Status of "Pending" makes deliveredCount below zero.
        if (!string.IsNullOrEmpty(filter.Status))
        {
            query = query.Where(o => o.Status == filter.Status);
        }


        // Apply SortBy filter
        if (!string.IsNullOrEmpty(filter.SortBy))
        {
            // SortBy is matched without regard to case and both sorts are ascending. Any other
            // value leaves the row order unspecified, which also leaves paging order unspecified.
            switch (filter.SortBy.ToLower())
            {
                case "deliverydate":
                    query = query.OrderBy(o => o.DeliveryDate);
                    break;
                case "createdtime":
                    query = query.OrderBy(o => o.CreatedAt);
                    break;
                default:
                    break; // No sorting
            }
        }

        // Get counts
        var deliveredCount = await query.CountAsync(o => o.Status == "Delivered");
        // Each count is its own database query over the filtered set before paging. The pending
        // amount that follows sums Quantity times UnitPrice over the items of pending orders, not
        // the orders' TotalAmount.
        var pendingCount = await query.CountAsync(o => o.Status == "Pending");

        // Calculate ExecutivePendingAmount
        var executivePendingAmount = await query
            .Where(o => o.Status == "Pending")
            .SelectMany(o => o.OrderItems)
            .SumAsync(oi => oi.Quantity * oi.UnitPrice);

        // The total is taken before Skip and Take, so it counts every match and not just the page.
        var totalCount = await query.CountAsync();

        // Apply pagination
        query = query.Skip((filter.PageNumber - 1) * filter.PageSize)
                     .Take(filter.PageSize);

        // Page 3 with PageSize 20 skips 40 rows and returns rows 41 to 60. Page 1 skips none.
        var result = await query.ToListAsync();
        // PageNumber and PageSize are echoed unchanged from the filter.
        return (result, deliveredCount, pendingCount, executivePendingAmount, totalCount, filter.PageNumber, filter.PageSize);
    }


    /// <summary>
    /// Returns summary figures over the filtered orders of one executive. On failure it returns
    /// zeros, with the error message and stack trace added to the logs.
    /// </summary>
    public async Task<(
    int TotalOrders,
    int TotalOrdersYesterday,
    int PendingOrders,
    int DeliveredOrders,
    decimal TotalAmount,
    decimal TotalAmountYesterday,
    IEnumerable<string> Logs)>
    GetOrderSummaryAsync(Guid salesExecutiveId, OrderFilterDto filter)
    {
        // Applies the same filter rules as the paged method, so both results cover the same orders
        // for the same filter.
        var query = _dbSet
            .Where(o => o.SalesExecutiveId == salesExecutiveId)
            .Include(o => o.OrderItems)
            .ThenInclude(oi => oi.Product)
            .Include(o => o.Customer)
            .Include(o => o.SalesExecutive)
            .AsQueryable();

        // Apply additional filters
        if (!string.IsNullOrEmpty(filter.CustomerName))
            query = query.Where(o => o.Customer.Name.Contains(filter.CustomerName));

        if (!string.IsNullOrEmpty(filter.SalesExecutiveName))
            query = query.Where(o => o.SalesExecutive.UserName.Contains(filter.SalesExecutiveName));

        if (!string.IsNullOrEmpty(filter.Location))
            query = query.Where(o => o.Customer.Address.Contains(filter.Location));

        if (!string.IsNullOrEmpty(filter.OrderNumber))
            query = query.Where(o => o.OrderNumber.Contains(filter.OrderNumber));

        if (!string.IsNullOrEmpty(filter.AreaName))
            query = query.Where(o => o.Customer.AreaName.Contains(filter.AreaName));

        if (!string.IsNullOrEmpty(filter.ProductName))
            query = query.Where(o => o.OrderItems.Any(oi => oi.Product.Name.Contains(filter.ProductName)));

        if (filter.setOrderDate)
        {
            if (filter.FromDate.HasValue)
                query = query.Where(o => o.OrderDate.Date >= filter.FromDate.Value.Date);

            if (filter.ToDate.HasValue)
                query = query.Where(o => o.OrderDate.Date <= filter.ToDate.Value.Date);
        }

        if (!string.IsNullOrEmpty(filter.Status))
        {
            query = query.Where(o => o.Status == filter.Status);
        }

        // Utilize UTC for current and yesterday dates
        var currentDateUtc = DateTime.UtcNow.Date;
        // Today and yesterday are UTC calendar dates, and they are compared with the date part of
        // OrderDate as it is stored.
        var yesterdayUtc = currentDateUtc.AddDays(-1);

        // Define logs
        var logs = new List<string>();

        // Logging utility
        void Log(string message) => logs.Add($"[Log {DateTime.UtcNow}]: {message}");

        // Retrieve orders as part of a single query for aggregations
        var aggregationQuery = query
            .Select(o => new
            {
                o.OrderNumber,
                o.TotalAmount,
                o.OrderDate,
                o.Status,
                o.DeliveryDate,
                o.CreatedAt,
                o.AgencyName
            })
            .AsNoTracking(); // Improves performance by disabling change tracking

        // Only the database calls sit inside the try. Each step logs before and after it runs, so
        // on failure the last "Fetching" entry shows which step threw.
        try
        {
            // Total Orders Count (all-time)
            Log("Fetching total orders count.");
            // Counts every order left after the filters, so a date or status filter narrows this
            // count too.
            var totalOrders = await aggregationQuery.CountAsync();
            Log($"Total Orders Count: {totalOrders}");

            // Total Orders Count for Yesterday (UTC)
            Log("Fetching total orders count for yesterday.");
            // Matches orders whose OrderDate date part equals yesterdayUtc. A date filter that
            // excludes yesterday makes this zero.
            var totalOrdersYesterday = await aggregationQuery
                .CountAsync(o => o.OrderDate.Date == yesterdayUtc);
            Log($"Total Orders Count for Yesterday: {totalOrdersYesterday}");

            // Pending Orders Count
            Log("Fetching pending orders count.");
            var pendingOrders = await aggregationQuery
                .CountAsync(o => o.Status == "Pending");
            Log($"Pending Orders Count: {pendingOrders}");

            // Delivered Orders Count
            Log("Fetching delivered orders count.");
            var deliveredOrders = await aggregationQuery
                .CountAsync(o => o.Status == "Delivered");
            Log($"Delivered Orders Count: {deliveredOrders}");

            // Total Amount for Today and Yesterday
            Log("Fetching total amount for today and yesterday.");
            // Sums the stored TotalAmount of each order per calendar date. It brings back one row
            // per distinct date in the filtered set, and the two wanted dates are picked in
            // memory.
            var amountsByDate = await aggregationQuery
                .GroupBy(o => o.OrderDate.Date)
                .Select(g => new
                {
                    Date = g.Key,
                    TotalAmount = g.Sum(o => o.TotalAmount)
                })
                .ToListAsync();

            // A date with no orders has no group, so the lookup yields null and ?? turns it into
            // 0.
            var totalAmount = amountsByDate.FirstOrDefault(a => a.Date == currentDateUtc)?.TotalAmount ?? 0;
            var totalAmountYesterday = amountsByDate.FirstOrDefault(a => a.Date == yesterdayUtc)?.TotalAmount ?? 0;

            Log($"Total Amount for Today: {totalAmount}, Total Amount for Yesterday: {totalAmountYesterday}");
            // Interpolation uses the anonymous object's ToString, which lists each property name
            // with its value.
            Log($"Result object: {new
            {
                TotalOrders = totalOrders,
                TotalOrdersYesterday = totalOrdersYesterday,
                PendingOrders = pendingOrders,
                DeliveredOrders = deliveredOrders,
                TotalAmount = totalAmount,
                TotalAmountYesterday = totalAmountYesterday,
            }}");
            // Return results along with logs
            return (
                TotalOrders: totalOrders,
                TotalOrdersYesterday: totalOrdersYesterday,
                PendingOrders: pendingOrders,
                DeliveredOrders: deliveredOrders,
                TotalAmount: totalAmount,
                TotalAmountYesterday: totalAmountYesterday,
                Logs: logs
            );
        }
        catch (Exception ex)
        {
            // The zero result of the catch looks the same as an empty result, so the logs are the
            // only sign that an error occurred.
            Log($"Error occurred: {ex.Message}");
            // Append additional exception details to the logs
            logs.Add($"[Exception]: {ex.StackTrace}");

            return (0, 0, 0, 0, 0, 0, logs);
        }
    }
}
