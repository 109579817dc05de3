/*
 * Builds one page of non-deleted orders, with their customer, the customer's creating sales
 * executive, the shipping address and the approving user loaded, plus totals for the filtered set.
 * Access is scoped first: a Doctor sees only their own orders, and anyone else sees orders of
 * customers created by themselves or by staff whose field-master rows list their mobile number.
 * Date, customer, status, location and search filters then narrow the query. Revenue and approval
 * counts are read from that slice before the approval and payment filters apply, so those two
 * filters never change the totals. Counting, sorting and paging come last.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;


namespace GalreMex.Repositories;

/// <summary>
/// Repository for Order entity with specialized queries
/// </summary>
public partial class OrderRepository : Repository<Order>, IOrderRepository
{
    /// <inheritdoc/>
    public async Task<(IEnumerable<Order> Orders, int TotalCount, int Pages, decimal TotalRevenue, int PendingCount, int CompletedCount, int RejectedCount)> GetAllAsync(Guid? salesExecutiveId, OrderFilterDto filter)
    {
        // Base query with includes
        var query = _context.Orders
            .Include(o => o.User)
                .ThenInclude(u => u.CreatedBySalesExecutive)
            .Include(o => o.ShippingAddress)
            .Include(o => o.ApprovedByUser)
            .Where(o => !o.IsDeleted);

        // A null id applies no scoping, so every non-deleted order passes this stage.
        if (salesExecutiveId.HasValue)
        {
            // Only the role and mobile number are read, because they alone decide which scoping
            // branch runs.
            var requestingUser = await _context.Users
                .Where(u => u.UserId == salesExecutiveId.Value)
                .Select(u => new { u.UserRole, u.MobileNumber })
                .FirstOrDefaultAsync();

            // A user id that matches no row is not treated as a Doctor. It falls into the
            // field-staff branch with a null mobile number, which matches no field-master row.
            if (requestingUser != null && requestingUser.UserRole == "Doctor")
            {
                // A Doctor is scoped to the orders they placed, not to customers they created.
                query = query.Where(o => o.UserId == salesExecutiveId.Value);
            }
            else
            {
                // The field-master query keeps the territory-level employee code even when the
                // mobile number matches at the regional, zonal or business-unit level, so a
                // higher-level manager reaches every territory employee under them.
                var mobile = requestingUser?.MobileNumber;

                // Find all reporting employees (EMPCODEs) where this user's mobile is TM, RM, ZM or BU
                var reportingEmpCodes = _context.FieldMasters
                    .Where(fm => mobile != null && (fm.TmMobNo == mobile || fm.RmMobNo == mobile || fm.ZmMobNo == mobile || fm.BuMobNo == mobile))
                    .Select(fm => fm.TmEmpCode)
                    .Distinct();

                // Find Sales Executives in the reportingEmpCodes list or the requesting user themselves
                var salesExecutiveUserIds = _context.Users
                    .Where(u => u.UserId == salesExecutiveId.Value || 
                               (u.EmpCode != null && reportingEmpCodes.Contains(u.EmpCode)))
                    .Select(u => u.UserId);

                // Both lookups stay unexecuted queries, so the whole scope is sent as nested IN
                // subqueries in one statement. Orders whose customer has no creating sales
                // executive are excluded.
                query = query.Where(o => o.User != null && 
                                         o.User.CreatedBySalesExecutiveId.HasValue && 
                                         salesExecutiveUserIds.Contains(o.User.CreatedBySalesExecutiveId.Value));
            }
        }

        // Apply additional dynamic filters if present
        if (filter != null)
        {
            // 1. Date Range Filters (Supporting different range targets)
            if (filter.OrderDateStart.HasValue)
            {
                // The start bound is compared as given, including any time part.
                query = query.Where(o => o.OrderDate >= filter.OrderDateStart.Value);
            }
            if (filter.OrderDateEnd.HasValue)
            {
                // The end bound is widened to one tick before the next day, so a midnight end
                // value includes that whole day; an end value with a time of day is extended by a
                // day less one tick.
                query = query.Where(o => o.OrderDate <= filter.OrderDateEnd.Value.AddDays(1).AddTicks(-1));
            }

            if (filter.DeliveryDateStart.HasValue)
            {
                // The stored delivery date, or UpdatedAt for an order delivered without one, is
                // the delivery time here, so any delivery-date bound also limits results to
                // Delivered orders.
                query = query.Where(o => o.OrderStatus == "Delivered" && (o.DeliveryDate ?? o.UpdatedAt) >= filter.DeliveryDateStart.Value);
            }
            if (filter.DeliveryDateEnd.HasValue)
            {
                // Uses the same whole-day widening as the order-date end bound.
                query = query.Where(o => o.OrderStatus == "Delivered" && (o.DeliveryDate ?? o.UpdatedAt) <= filter.DeliveryDateEnd.Value.AddDays(1).AddTicks(-1));
            }

            // 2. Status & Account Filters
            if (filter.CustomerId.HasValue)
            {
                // Narrows to a single customer, on top of the access scope.
                query = query.Where(o => o.UserId == filter.CustomerId.Value);
            }
            if (!string.IsNullOrEmpty(filter.OrderStatus))
            {
                // Compared as an exact string; an empty value skips the filter.
                query = query.Where(o => o.OrderStatus == filter.OrderStatus);
            }

            // 3. Discovery & Location Filters
            if (!string.IsNullOrEmpty(filter.State))
            {
                // Substring match on the state. Orders without a shipping address are dropped
                // whenever this filter is set.
                query = query.Where(o => o.ShippingAddress != null && o.ShippingAddress.State.Contains(filter.State));
            }
            if (!string.IsNullOrEmpty(filter.City))
            {
                query = query.Where(o => o.ShippingAddress != null && o.ShippingAddress.City.Contains(filter.City));
            }
            if (!string.IsNullOrEmpty(filter.SearchTerm))
            {
                // The term is lowercased once and matched against lowercased columns. The mobile
                // number is matched as stored.
                var term = filter.SearchTerm.ToLower();
                query = query.Where(o => o.OrderNumber.ToLower().Contains(term)
                    || (o.User != null && o.User.FullName != null && o.User.FullName.ToLower().Contains(term))
                    || (o.User != null && o.User.MobileNumber != null && o.User.MobileNumber.Contains(term))
                    || (o.ShippingAddress != null && o.ShippingAddress.City != null && o.ShippingAddress.City.ToLower().Contains(term))
                    || (o.LRNumber != null && o.LRNumber.ToLower().Contains(term))
                    || (o.User != null && o.User.CreatedBySalesExecutive != null && o.User.CreatedBySalesExecutive.FullName != null && o.User.CreatedBySalesExecutive.FullName.ToLower().Contains(term)));
            }
        }

        // Global summary for the filtered slice
        var summaryData = await query.Select(o => new { o.PaymentStatus, o.ApprovalStatus, o.TotalAmount }).ToListAsync();
        // Only orders with PaymentStatus Completed add their TotalAmount to the revenue total.
        var totalRevenue = summaryData.Sum(x => x.PaymentStatus == "Completed" ? x.TotalAmount : 0);
        // Pending counts every approval status other than Approved or Rejected, null included.
        var pendingCount = summaryData.Count(x => x.ApprovalStatus != "Approved" && x.ApprovalStatus != "Rejected");
        var completedCount = summaryData.Count(x => x.ApprovalStatus == "Approved");
        var rejectedCount = summaryData.Count(x => x.ApprovalStatus == "Rejected");

        // Dynamic filters
        if (filter != null)
        {
            // Applied after the summary, so the pending, approved and rejected counts describe the
            // set before this filter.
            if (!string.IsNullOrEmpty(filter.ApprovalStatus))
                query = query.Where(o => o.ApprovalStatus == filter.ApprovalStatus);

            if (!string.IsNullOrEmpty(filter.PaymentStatus))
            {
                // "Received" and "Due" match in any case and map to the stored Completed and
                // Pending values. Any other text must equal the stored value exactly.
                if (filter.PaymentStatus.Equals("Received", StringComparison.OrdinalIgnoreCase))
                    query = query.Where(o => o.PaymentStatus == "Completed");
                else if (filter.PaymentStatus.Equals("Due", StringComparison.OrdinalIgnoreCase))
                    query = query.Where(o => o.PaymentStatus == "Pending");
                else
                    query = query.Where(o => o.PaymentStatus == filter.PaymentStatus);
            }
        }

        // The count covers all filters but ignores paging, and it drives the page count.
        var totalCount = await query.CountAsync();

        // Pagination defaults
        int page = filter?.PageNumber > 0 ? filter.PageNumber : 1;
        // A null filter, zero or a negative value falls back to page 1 and a size of 10.
        int pageSize = filter?.PageSize > 0 ? filter.PageSize : 10;

        // Sorting Mapping
        if (!string.IsNullOrEmpty(filter?.SortColumn))
        {
            // Any direction other than "desc", null included, sorts ascending.
            var isDesc = string.Equals(filter.SortDirection, "desc", StringComparison.OrdinalIgnoreCase);
            // Column names match in any case.
            switch (filter.SortColumn.ToLower())
            {
                case "orderdate":
                    query = isDesc ? query.OrderByDescending(o => o.OrderDate) : query.OrderBy(o => o.OrderDate);
                    break;
                case "ordernumber":
                    query = isDesc ? query.OrderByDescending(o => o.OrderNumber) : query.OrderBy(o => o.OrderNumber);
                    break;
                // Orders without a customer sort as an empty name.
                case "customername":
                    query = isDesc 
                        ? query.OrderByDescending(o => o.User != null ? o.User.FullName : "") 
                        : query.OrderBy(o => o.User != null ? o.User.FullName : "");
                    break;
                case "totalamount":
                    query = isDesc ? query.OrderByDescending(o => o.TotalAmount) : query.OrderBy(o => o.TotalAmount);
                    break;
                case "orderstatus":
                    query = isDesc ? query.OrderByDescending(o => o.OrderStatus) : query.OrderBy(o => o.OrderStatus);
                    break;
                case "updatedat":
                // An unrecognised column name sorts by UpdatedAt instead of failing.
                default:
                    query = isDesc ? query.OrderByDescending(o => o.UpdatedAt) : query.OrderBy(o => o.UpdatedAt);
                    break;
            }
        }
        else
        {
            // With no sort column given, the newest orders come first.
            query = query.OrderByDescending(o => o.OrderDate);
        }

        // Page 3 with size 10 skips 20 rows and takes rows 21 to 30. A page past the end returns
        // an empty list.
        var orders = await query
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync();

        // The page count rounds up: 25 orders at size 10 give 3 pages, and no matching orders give
        // 0.
        return (orders, totalCount, (int)Math.Ceiling((double)totalCount / pageSize), totalRevenue, pendingCount, completedCount, rejectedCount);
    }
}
