using Microsoft.EntityFrameworkCore;
using GalreMex.Repositories;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public partial class OrderRepository : Repository<Order>, IOrderRepository
    {
        /// <summary>
        /// Null salesExecutiveId applies no role scoping and null filter applies no narrowing, so
        /// calling with both null returns every non-deleted order, newest first.
        /// </summary>
        public async Task<IEnumerable<Order>> GetOrdersWithFiltersAsync(Guid? salesExecutiveId, OrderFilterDto? filter)
        {
            var query = _context.Orders
                .Include(o => o.User)
                    .ThenInclude(u => u.CreatedBySalesExecutive)
                .Include(o => o.ShippingAddress)
                .Include(o => o.ApprovedByUser)
                .Where(o => !o.IsDeleted);

            // Role-based filtering for SalesExecutive
            if (salesExecutiveId.HasValue)
            {
                // Reads only role and mobile number; an unknown id gives null here, which falls
                // through to the manager branch with a null mobile number that matches no row.
                var salesExecutive = await _context.Users
                    .Where(u => u.UserId == salesExecutiveId.Value)
                    .Select(u => new { u.UserRole, u.MobileNumber })
                    .FirstOrDefaultAsync();

                // Role comparison is exact and case-sensitive, so any other spelling is treated as
                // a manager.
                if (salesExecutive?.UserRole == "Doctor")
                {
                    // Doctor sees only their own orders
                    query = query.Where(o => o.UserId == salesExecutiveId.Value);
                }
                else
                {
                    // SE/TM/RM/SM/ZM/BU: get EmpCodes of users who report directly to this person
                    var mobileNumber = salesExecutive?.MobileNumber;
                    // Kept as an IQueryable so it and the user lookup below compose into one SQL
                    // statement with the orders query rather than being loaded into memory.
                    var reportingEmpCodes = _context.FieldMasters
                        .Where(fm => mobileNumber != null && (
                            fm.TmMobNo == mobileNumber ||
                            fm.RmMobNo == mobileNumber ||
                            fm.ZmMobNo == mobileNumber ||
                            fm.BuMobNo == mobileNumber))
                        .Select(fm => fm.TmEmpCode)
                        .Distinct();

                    // Find all users whose EmpCode is in that list (SE reporting to this person)
                    // OR the person's own userId (their own created orders)
                    var salesExecutiveUserIds = _context.Users
                        .Where(u =>
                            u.UserId == salesExecutiveId.Value ||
                            (u.EmpCode != null && reportingEmpCodes.Contains(u.EmpCode)))
                        .Select(u => u.UserId);

                    // SE/TM/RM/SM/ZM/BU see orders placed by doctors created by those users
                    query = query.Where(o =>
                        o.User != null &&
                        o.User.CreatedBySalesExecutiveId.HasValue &&
                        salesExecutiveUserIds.Contains(o.User.CreatedBySalesExecutiveId.Value));
                }
            }

            if (filter != null)
            {
                // Date Range Filter
                if (filter.OrderDateStart.HasValue)
                {
                    query = query.Where(o => o.OrderDate >= filter.OrderDateStart.Value);
                }
                if (filter.OrderDateEnd.HasValue)
                {
                    // Makes the end date inclusive for the whole day: an end of 2024-03-10 00:00
                    // becomes 2024-03-10 23:59:59.9999999.
                    query = query.Where(o => o.OrderDate <= filter.OrderDateEnd.Value.AddDays(1).AddTicks(-1));
                }

                // Delivery Date Range Filter (applies for Delivered status)
                if (filter.DeliveryDateStart.HasValue)
                {
                    // The stored delivery date is compared, or UpdatedAt for an order delivered
                    // without one; non-delivered orders are always excluded.
                    query = query.Where(o => o.OrderStatus == "Delivered" && (o.DeliveryDate ?? o.UpdatedAt) >= filter.DeliveryDateStart.Value);
                }
                if (filter.DeliveryDateEnd.HasValue)
                {
                    // Same whole-day inclusive end as the order date filter.
                    query = query.Where(o => o.OrderStatus == "Delivered" && (o.DeliveryDate ?? o.UpdatedAt) <= filter.DeliveryDateEnd.Value.AddDays(1).AddTicks(-1));
                }

                // Customer Filter
                if (filter.CustomerId.HasValue)
                {
                    query = query.Where(o => o.UserId == filter.CustomerId.Value);
                }

                // Order Status Filter
                if (!string.IsNullOrEmpty(filter.OrderStatus))
                {
                    query = query.Where(o => o.OrderStatus == filter.OrderStatus);
                }

                // Payment Status Filter
                if (!string.IsNullOrEmpty(filter.PaymentStatus))
                {
                    // The labels Received and Due map to the stored values Completed and Pending,
                    // matched ignoring case; any other value must match the stored status exactly.
                    if (filter.PaymentStatus.Equals("Received", StringComparison.OrdinalIgnoreCase))
                    {
                        query = query.Where(o => o.PaymentStatus == "Completed");
                    }
                    else if (filter.PaymentStatus.Equals("Due", StringComparison.OrdinalIgnoreCase))
                    {
                        query = query.Where(o => o.PaymentStatus == "Pending");
                    }
                    else
                    {
                        query = query.Where(o => o.PaymentStatus == filter.PaymentStatus);
                    }
                }

                // State Filter
                if (!string.IsNullOrEmpty(filter.State))
                {
                    // Substring match; case sensitivity follows the database collation, unlike the
                    // lowercased search term below.
                    query = query.Where(o => o.ShippingAddress != null && o.ShippingAddress.State.Contains(filter.State));
                }

                // City Filter
                if (!string.IsNullOrEmpty(filter.City))
                {
                    query = query.Where(o => o.ShippingAddress != null && o.ShippingAddress.City.Contains(filter.City));
                }

                // Search Term (optional - searches order number, customer name, mobile)
                if (!string.IsNullOrEmpty(filter.SearchTerm))
                {
                    // Lowercased on both sides so the search ignores case; mobile numbers are
                    // compared as-is.
                    var searchTerm = filter.SearchTerm.ToLower();
                    query = query.Where(o =>
                        o.OrderNumber.ToLower().Contains(searchTerm) ||
                        (o.User != null && o.User.FullName != null && o.User.FullName.ToLower().Contains(searchTerm)) ||
                        (o.User != null && o.User.MobileNumber != null && o.User.MobileNumber.Contains(searchTerm)) ||
                        (o.ShippingAddress != null && o.ShippingAddress.City != null && o.ShippingAddress.City.ToLower().Contains(searchTerm))
                    );
                }
            }

            // Ordering is applied last so it covers every filter above, and the query runs only
            // here.
            return await query.OrderByDescending(o => o.OrderDate).ToListAsync();
        }
    }
}
