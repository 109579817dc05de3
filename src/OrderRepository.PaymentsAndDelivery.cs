/*
 * Adds payment and delivery queries and one delivery update to the order repository, all through
 * the shared _context database context. It sums unpaid balances per doctor, lists the shipping
 * cities of orders from users created by a sales executive or by users linked to them through
 * field master records, checks whether a user still owes money on any order, and writes delivery
 * details to one order. Soft-deleted orders are skipped throughout, and the read queries also
 * ignore orders whose approval status is "Rejected".
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public partial class OrderRepository : Repository<Order>, IOrderRepository
    {
        public async Task<Dictionary<Guid, decimal>> GetDoctorsOutstandingPaymentsAsync(IEnumerable<Guid> doctorIds)
        {
            // The ids are materialized once so the same list serves both the database Contains
            // filter and the loop below.
            var doctorsList = doctorIds.ToList();

            // Fetch all orders for these doctors in one query
            var doctorOrders = await _context.Orders
                .Where(o => doctorsList.Contains(o.UserId) && !o.IsDeleted && o.ApprovalStatus != "Rejected")
                .Select(o => new { o.UserId, o.TotalAmount, o.PaidAmount })
                .ToListAsync();

            var pendingAmounts = new Dictionary<Guid, decimal>();

            // Looping over the requested ids gives a doctor with no matching orders an entry of 0,
            // because Sum over an empty sequence is 0. A duplicate id just rewrites the same key.
            foreach (var userId in doctorsList)
            {
                decimal outstandingTotal = doctorOrders
                    .Where(o => o.UserId == userId)
                    .Sum(o => o.TotalAmount - o.PaidAmount);

                // The stored value is what is left to pay, e.g. orders of 500 paid 300 and of 200
                // paid 200 give 200 for that doctor.
                pendingAmounts[userId] = outstandingTotal;
            }

            return pendingAmounts;
        }

        /// <summary>
        /// reportingEmpCodes and salesExecutiveUserIds are never executed on their own. They stay
        /// queryable and are folded into the final order query as subqueries. If the executive has
        /// no mobile number, the field master filter matches nothing, so only users created by the
        /// executive count. A matched field master row adds its TmEmpCode whichever of its four
        /// mobile columns matched.
        /// </summary>
        public async Task<IEnumerable<string>> GetCitiesByStateForSalesExecutiveAsync(Guid salesExecutiveId, string state)
        {
            // Get mobile number of the Sales Executive
            var mobileNumber = await _context.Users
                .Where(u => u.UserId == salesExecutiveId)
                .Select(u => u.MobileNumber)
                .FirstOrDefaultAsync();

            // Get EmpCodes for any reporting manager (TM, RM, ZM, BU) with this mobile number
            var reportingEmpCodes = _context.FieldMasters
                .Where(fm => mobileNumber != null && (fm.TmMobNo == mobileNumber || 
                             fm.RmMobNo == mobileNumber || 
                             fm.ZmMobNo == mobileNumber || 
                             fm.BuMobNo == mobileNumber))
                .Select(fm => fm.TmEmpCode)
                .Distinct();

            // Get all SalesExecutive User IDs that match these EmpCodes
            var salesExecutiveUserIds = _context.Users
                .Where(u => u.UserId == salesExecutiveId || (u.EmpCode != null && reportingEmpCodes.Contains(u.EmpCode)))
                .Select(u => u.UserId);

            // Each city appears once, sorted, and only for shipping addresses whose State equals
            // the given state.
            return await _context.Orders
                .Include(o => o.User)
                .Include(o => o.ShippingAddress)
                .Where(o => o.User != null && o.User.CreatedBySalesExecutiveId.HasValue && 
                           salesExecutiveUserIds.Contains(o.User.CreatedBySalesExecutiveId.Value) && 
                           !o.IsDeleted && 
                           o.ApprovalStatus != "Rejected" &&
                           o.ShippingAddress != null &&
                           o.ShippingAddress.State == state)
                .Select(o => o.ShippingAddress.City)
                .Distinct()
                .OrderBy(city => city)
                .ToListAsync();
        }

        /// <summary>
        /// Returns true when the user has any non-deleted, non-rejected order with PendingAmount
        /// above zero. When excludeOrderId is given, that order is left out.
        /// </summary>
        public async Task<bool> HasPendingPaymentsAsync(Guid userId, Guid? excludeOrderId = null)
        {
            // Debug: Log the query parameters
            System.Diagnostics.Debug.WriteLine($"[HasPendingPaymentsAsync] Checking for userId: {userId}, excludeOrderId: {excludeOrderId}");
            
            var query = _context.Orders
                .Where(o => o.UserId == userId && 
                           !o.IsDeleted && 
                           o.PendingAmount > 0 &&
                           o.ApprovalStatus != "Rejected"); // Only consider approved or pending orders

            // Exclude specific order if provided
            if (excludeOrderId.HasValue)
            {
                // The extra Where narrows the filter above rather than replacing it.
                query = query.Where(o => o.OrderId != excludeOrderId.Value);
            }

            // Debug: Get raw data before query evaluation
            var rawOrders = query.Select(o => new { o.OrderId, o.OrderNumber, o.PendingAmount, o.UserId }).ToList();
            System.Diagnostics.Debug.WriteLine($"[HasPendingPaymentsAsync] Found {rawOrders.Count} orders matching criteria");
            foreach (var order in rawOrders)
            {
                System.Diagnostics.Debug.WriteLine($"  - Order: {order.OrderNumber}, PendingAmount: {order.PendingAmount}, UserId: {order.UserId}");
            }
            
            // The result rests only on whether this query returns at least one row.
            var pendingOrders = await query
                .Select(o => new { o.OrderId, o.OrderNumber, o.PendingAmount })
                .ToListAsync();
            
            var result = pendingOrders.Any();
            System.Diagnostics.Debug.WriteLine($"[HasPendingPaymentsAsync] Final result: {result}");
            
            return result;
        }

        /// <summary>
        /// Returns false when the order does not exist or is soft-deleted. Otherwise it overwrites
        /// status, LR number and delivery date with the given values, so a null deliveryDate clears
        /// the date. It also stamps UpdatedAt in UTC.
        /// </summary>
        public async Task<bool> UpdateDeliveryStatusAsync(Guid orderId, string orderStatus, string lrNumber, DateTime? deliveryDate)
        {
            var order = await _context.Orders.FirstOrDefaultAsync(o => o.OrderId == orderId && !o.IsDeleted);
            if (order == null) return false;

            order.OrderStatus = orderStatus;
            order.LRNumber = lrNumber;
            order.DeliveryDate = deliveryDate;
            order.UpdatedAt = DateTime.UtcNow;

            _context.Orders.Update(order);
            // Returns true only when SaveChangesAsync reports at least one written row.
            return await _context.SaveChangesAsync() > 0;
        }
    }
}
