/*
 * Builds order statistics for one doctor and pending totals for a batch of doctors, both reading
 * `_context.Orders` and skipping soft-deleted rows. The single-doctor method narrows the query by
 * an optional date range, loads a small projection once, then works out counts, sums and dates in
 * memory. The batch method groups and sums in the database, then gives every requested ID an
 * entry, using zero where no rows matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories;

public partial class OrderRepository : Repository<Order>, IOrderRepository
{
    /// <summary>
    /// Gets order statistics for a doctor
    /// </summary>
    public async Task<(int TotalOrders, int DeliveredOrders, int PendingOrders, int ProcessingOrders, int ShippedOrders, int ActiveOrders, decimal TotalValue, (decimal PaidAmount, DateTime? LastPaidDate, DateTime? FirstOrderDate, decimal PendingAmount, string? RecentOrderNumber, DateTime? RecentOrderDate, int TotalPendingApproval, (int ApprovedCount, int RejectedCount)) FinancialSummary)> GetDoctorOrderStatisticsAsync(Guid doctorId, DateTime? startDate = null, DateTime? endDate = null)
    {
        // Every later filter is added to this base query, so soft-deleted orders and other
        // doctors' orders never reach the projection.
        var query = _context.Orders.Where(o => o.UserId == doctorId && !o.IsDeleted);

        if (startDate.HasValue)
        {
            // Dropping the time part means a start of 14:30 still includes that day's orders from
            // midnight.
            var startOfDay = startDate.Value.Date; // Normalize to start of day
            query = query.Where(o => o.OrderDate >= startOfDay);
        }
        if (endDate.HasValue)
        {
            // Normalize endDate to the last tick of its day, so the whole end day is inclusive.
            var endOfDay = endDate.Value.Date.AddDays(1).AddTicks(-1);
            // For example, an end of 10:00 on some day becomes 23:59:59.9999999 of that same day.
            query = query.Where(o => o.OrderDate <= endOfDay);
        }

        // Fetch all needed data in one query to optimize performance
        var orders = await query
            .Select(o => new
            {
                o.OrderStatus,
                o.ApprovalStatus,
                o.PaidAmount,
                o.PendingAmount,
                o.TotalAmount,
                o.OrderDate,
                o.OrderNumber,
                o.PaymentStatus
            })
            .ToListAsync();

        // Calculate statistics in memory
        var totalOrders = orders.Count;
        // The status strings are compared exactly, so an order with any other status counts only
        // toward totalOrders.
        var deliveredOrders = orders.Count(o => o.OrderStatus == "Delivered");
        var pendingOrders = orders.Count(o => o.OrderStatus == "Pending");
        var processingOrders = orders.Count(o => o.OrderStatus == "Processing");
        var shippedOrders = orders.Count(o => o.OrderStatus == "Shipped");
        var activeOrders = orders.Count(o => o.OrderStatus == "Pending" || o.OrderStatus == "Processing" || o.OrderStatus == "Shipped");
        var totalPaidAmount = orders.Sum(o => o.PaidAmount);
        // Orders whose approval was rejected are left out of the pending amount and total value,
        // but their PaidAmount still counts in totalPaidAmount.
        var pendingAmount = orders.Where(o => o.ApprovalStatus != "Rejected").Sum(o => o.PendingAmount);
        var totalValue = orders.Where(o => o.ApprovalStatus != "Rejected").Sum(o => o.TotalAmount);
        
        // The Any check is needed because First throws on an empty list, so no orders gives null
        // here.
        var firstOrderDate = orders.Any() ? orders.OrderBy(o => o.OrderDate).First().OrderDate : (DateTime?)null;
        // This is the date of the newest order with a positive paid amount, not a payment time.
        // The DateTime? cast makes FirstOrDefault return null rather than DateTime.MinValue.
        var lastPaidDate = orders.Where(o => o.PaidAmount > 0).OrderByDescending(o => o.OrderDate).Select(o => (DateTime?)o.OrderDate).FirstOrDefault();
        var recentOrder = orders.OrderByDescending(o => o.OrderDate).FirstOrDefault();
        var recentOrderNumber = recentOrder?.OrderNumber;
        var recentOrderDate = recentOrder?.OrderDate;
        var totalPendingApproval = orders.Count(o => o.ApprovalStatus == "Pending");
        var approvedCount = orders.Count(o => o.ApprovalStatus == "Approved");
        var rejectedCount = orders.Count(o => o.ApprovalStatus == "Rejected");

        return (
            totalOrders,
            deliveredOrders,
            pendingOrders,
            processingOrders,
            shippedOrders,
            activeOrders,
            totalValue,
            (totalPaidAmount, lastPaidDate, firstOrderDate, pendingAmount, recentOrderNumber, recentOrderDate, totalPendingApproval, (approvedCount, rejectedCount))
        );
    }

    /// <summary>
    /// Gets pending amounts for multiple doctors by their user IDs
    /// Optimized: Single query with GroupBy
    /// </summary>
    public async Task<Dictionary<Guid, decimal>> GetPendingAmountsByUserIdsAsync(IEnumerable<Guid> doctorIds)
    {
        // This filters on OrderStatus, not ApprovalStatus as the statistics method does.
        var pendingAmounts = await _context.Orders
            .Where(o => doctorIds.Contains(o.UserId) && !o.IsDeleted && o.OrderStatus != "Cancelled" && o.OrderStatus != "Rejected")
            .GroupBy(o => o.UserId)
            .Select(g => new { UserId = g.Key, PendingAmount = g.Sum(o => o.PendingAmount) })
            .ToListAsync();

        var result = pendingAmounts.ToDictionary(x => x.UserId, x => x.PendingAmount);
        
        // Ensure all doctorIds are in result (with 0 if not found)
        var finalResult = new Dictionary<Guid, decimal>();
        foreach (var doctorId in doctorIds)
        {
            // A duplicated ID just overwrites the same key, and an ID with no matching orders maps
            // to 0.
            finalResult[doctorId] = result.ContainsKey(doctorId) ? result[doctorId] : 0;
        }

        return finalResult;
    }
}
