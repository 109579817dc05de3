using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public partial class OrderRepository:Repository<Order>, IOrderRepository
    {
        #region GetDashboardData
        /// <summary>
        /// Get dashboard data for order repository, together with the paid totals of the previous period
        /// The previous period is derived from the date filter, or is the previous calendar month when no filter is given
        /// </summary>
        /// <param name="salesExecutiveId">Optional sales executive ID to filter orders</param>
        /// <param name="filter">Optional date range filter</param>
        /// <returns>Tuple containing order statistics, states, trend and the previous period's order count and paid amount</returns>
        public async Task<(int totalOrders, int totalDelivered, int totalInProgress, int totalProcessing, int totalShipped, decimal totalSales, decimal pendingAmount, (decimal purchaseAmount, int totalPurchase, int totalPurchaseDelivered, decimal pendingPurchaseAmount, int approvedPurchase, IEnumerable<string> states))> GetDashboardData(Guid? salesExecutiveId = null, DateRangeFilter? filter = null)
        {
            // Now is read once, so the open-ended duration and the default month both use the same
            // instant.
            var now = DateTime.UtcNow;
            DateTime? currentPeriodStart = filter?.OrderDateStart;
            DateTime? currentPeriodEnd = filter?.OrderDateEnd;

            // Get the user's role and mobile number for filtering (role from DB, not from filter)
            var salesExecutive = await _context.Users
                .Where(u => u.UserId == salesExecutiveId)
                .Select(u => new { u.UserRole, u.MobileNumber })
                .FirstOrDefaultAsync();

            var userRole = salesExecutive?.UserRole;
            var mobileNumber = salesExecutive?.MobileNumber;

            // Doctor: sees only their own orders, not those of assigned sales
            bool isDoctor = !string.IsNullOrEmpty(userRole) &&
                (userRole.Equals("Doctor", StringComparison.OrdinalIgnoreCase));
            // This stays null only for the Doctor role. Every other path sets it before the
            // non-null assertions in the order filters.
            IQueryable<Guid>? salesExecutiveUserIds = null;

            if (!isDoctor)
            {
                // Get all sales executive codes that report to this user (from FieldMaster)
                var reportingEmpCodes = _context.FieldMasters
                    .Where(fm => mobileNumber != null && (fm.TmMobNo == mobileNumber || fm.RmMobNo == mobileNumber || fm.ZmMobNo == mobileNumber || fm.BuMobNo == mobileNumber))
                    .Select(fm => fm.TmEmpCode)
                    .Distinct();

                // The caller's own id is included alongside the reporting staff, so users the
                // caller created directly are also counted.
                salesExecutiveUserIds = _context.Users
                    .Where(u => u.UserId == salesExecutiveId || (u.EmpCode != null && reportingEmpCodes.Contains(u.EmpCode)))
                    .Select(u => u.UserId);
            }

            DateTime previousPeriodStart;
            DateTime previousPeriodEnd;

            // Previous period derived from the filter; without a filter it is the previous calendar month
            if (currentPeriodStart.HasValue || currentPeriodEnd.HasValue)
            {
                if (currentPeriodStart.HasValue && currentPeriodEnd.HasValue)
                {
                    // Both bounds are set, so the previous period has the same length in whole
                    // days and ends one second before the current start. For example, 1 Jan to 10
                    // Jan gives 9 + 1 = 10 days, so the previous period runs from 22 Dec to 31 Dec
                    // 23:59:59.
                    var duration = (currentPeriodEnd.Value - currentPeriodStart.Value).Days + 1;
                    previousPeriodEnd = currentPeriodStart.Value.AddSeconds(-1);
                    previousPeriodStart = currentPeriodStart.Value.AddDays(-duration);
                }
                else if (currentPeriodStart.HasValue)
                {
                    // With only a start date, the current period is measured up to now, so a start
                    // ten days ago gives an 11-day previous period.
                    var duration = (now - currentPeriodStart.Value).Days + 1;
                    previousPeriodEnd = currentPeriodStart.Value.AddSeconds(-1);
                    previousPeriodStart = currentPeriodStart.Value.AddDays(-duration);
                }
                else
                {
                    const int previousPeriodDays = 30;
                    // With only an end date, the previous window runs from 30 days before that end
                    // to one day before it.
                    previousPeriodEnd = currentPeriodEnd!.Value.AddDays(-1);
                    previousPeriodStart = currentPeriodEnd.Value.AddDays(-previousPeriodDays);
                }
            }
            else
            {
                // With no filter the previous period is the whole previous calendar month. For
                // example, if now is 15 March, the period runs from 1 February 00:00:00 to 28 or
                // 29 February 23:59:59.
                var currentMonthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                previousPeriodStart = currentMonthStart.AddMonths(-1);
                previousPeriodEnd = currentMonthStart.AddSeconds(-1);
            }

            // Build base query with sales executive filter
            IQueryable<Order> baseQuery = _context.Orders
                .Include(o => o.User)
                .Include(o => o.ShippingAddress)
                .Where(o => !o.IsDeleted && o.ApprovalStatus != "Rejected");

            if (isDoctor)
            {
                // Doctor: only own orders
                baseQuery = baseQuery.Where(o => o.UserId == salesExecutiveId);
            }
            else
            {
                // Orders of users created by this sales executive or by those reporting to them
                baseQuery = baseQuery.Where(o =>
                    o.User != null &&
                    o.User.CreatedBySalesExecutiveId.HasValue &&
                    salesExecutiveUserIds!.Contains(o.User.CreatedBySalesExecutiveId.Value)
                );
            }

            // Data for the selected period only
            if (currentPeriodStart.HasValue)
            {
                var startOfDay = currentPeriodStart.Value.Date;
                baseQuery = baseQuery.Where(o => o.OrderDate >= startOfDay);
            }
            if (currentPeriodEnd.HasValue)
            {
                // The end date is pushed to the last tick of its day so that orders later on that
                // day still count. The start date, by contrast, is snapped to midnight.
                var endOfDay = currentPeriodEnd.Value.Date.AddDays(1).AddTicks(-1);
                baseQuery = baseQuery.Where(o => o.OrderDate <= endOfDay);
            }
            var filteredQuery = ApplyDateRangeFilter(baseQuery, filter);

            // Single aggregation for selected period only
            var currentStats = await filteredQuery
                .Select(o => new
                {
                    o.OrderStatus,
                    o.PaidAmount,
                    o.PendingAmount,
                    o.TotalAmount,
                    o.OrderDate,
                    o.ApprovalStatus,
                    o.ApprovedDate,
                    o.CreatedAt,
                    State = o.ShippingAddress != null ? o.ShippingAddress.State : null
                })
                .ToListAsync();

            // Query for previous period data (same user filters as current period)
            // Use separate query instance to avoid any potential conflicts
            IQueryable<Order> previousQuery = _context.Orders
                .Include(o => o.User)
                .Include(o => o.ShippingAddress)
                .Where(o => !o.IsDeleted && o.ApprovalStatus != "Rejected" && o.OrderDate >= previousPeriodStart && o.OrderDate <= previousPeriodEnd);

            // This applies the same audience rule as the current-period query, so the two periods
            // can be compared.
            if (isDoctor)
            {
                // Doctor: only own orders for previous period
                previousQuery = previousQuery.Where(o => o.UserId == salesExecutiveId);
            }
            else
            {
                previousQuery = previousQuery.Where(o =>
                    o.User != null &&
                    o.User.CreatedBySalesExecutiveId.HasValue &&
                    salesExecutiveUserIds!.Contains(o.User.CreatedBySalesExecutiveId.Value)
                );
            }

            previousQuery = ApplyDateRangeFilter(previousQuery, filter);

            // Previous period paid amount - select only what we need
            var previousPaidAmountStats = await previousQuery
                .Select(o => new
                {
                    o.PaidAmount,
                    o.OrderDate
                })
                .ToListAsync();

            // Calculate current period stats
            var totalOrders = currentStats.Count;
            var totalDelivered = currentStats.Count(o => o.OrderStatus == "Delivered");
            // Processing orders are counted both here and in totalProcessing, so the separate
            // status counts may add up to more than totalOrders.
            var totalInProgress = currentStats.Count(o => o.OrderStatus == "Pending" || o.OrderStatus == "Processing");
            var totalProcessing = currentStats.Count(o => o.OrderStatus == "Processing");
            var totalShipped = currentStats.Count(o => o.OrderStatus == "Shipped");
            var totalSales = currentStats.Sum(o => o.PaidAmount);
            // Only approved orders add to the pending amount, while totalSales sums PaidAmount
            // over every non-rejected order.
            var pendingAmount = currentStats.Where(x=>x.ApprovalStatus == "Approved").Sum(o => o.PendingAmount);
            // Empty and null states are dropped. Duplicates collapse to one entry, and the rest
            // are sorted with the default string comparer.
            var states = currentStats
                .Where(o => !string.IsNullOrEmpty(o.State))
                .Select(o => o.State!)
                .Distinct()
                .OrderBy(s => s)
                .ToList();

            // Calculate average trend percentage over the current orders
            var salesTrend = 0;
            // This guard avoids dividing by zero when the period has no orders, in which case the
            // trend stays 0.
            if (totalOrders > 0)
            {
                // This is integer division, so the average percentage is truncated toward zero.
                // For example, 7 / 2 gives 3.
                salesTrend = currentStats.Sum(CalculatePercentageChange) / totalOrders;
            }

            var previousTotalOrders = previousPaidAmountStats.Count;
            var previousPaidAmount = previousPaidAmountStats.Sum(o => o.PaidAmount);

            return (totalOrders, totalDelivered, totalInProgress, totalProcessing, totalShipped, totalSales, pendingAmount, (totalSales, totalOrders, previousTotalOrders, previousPaidAmount, salesTrend, states.AsEnumerable()));
        }
        #endregion

        /// <summary>
        /// Keeps orders delivered within the filter's delivery range, by the rule of
        /// GetOrdersWithFiltersAsync; the order-date bounds are left to the caller.
        /// </summary>
        private static IQueryable<Order> ApplyDateRangeFilter(IQueryable<Order> query, DateRangeFilter? filter)
        {
            if (filter?.DeliveryDateStart.HasValue == true)
            {
                var start = filter.DeliveryDateStart.Value;
                query = query.Where(o => o.OrderStatus == "Delivered" && (o.DeliveryDate ?? o.UpdatedAt) >= start);
            }
            if (filter?.DeliveryDateEnd.HasValue == true)
            {
                var end = filter.DeliveryDateEnd.Value.AddDays(1).AddTicks(-1);
                query = query.Where(o => o.OrderStatus == "Delivered" && (o.DeliveryDate ?? o.UpdatedAt) <= end);
            }
            return query;
        }

        /// <summary>
        /// One order's paid share of its total as a whole percentage; 0 for a zero total.
        /// </summary>
        private static int CalculatePercentageChange(dynamic order)
        {
            decimal total = order.TotalAmount;
            decimal paid = order.PaidAmount;
            return total == 0 ? 0 : (int)(paid / total * 100);
        }
    }
}
