/*
 * Computes an employee's or all employees' order dashboard figures and checks whether a user
 * already has an open order, working on the shared `_context`. `GetDashboardDataAsync` builds one
 * query of non-deleted orders and reuses it for a run of separate count and sum queries, awaited
 * one after another as a single EF Core context needs. The quantity figures repeat the same filter
 * inline and sum each order's `OrderDetails` in a subquery. `HasExistingOrderAsync` stands apart
 * and asks one yes/no question of the orders table.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;
using GalreMex.Data;

namespace GalreMex.Repositories;

public partial class OrderRepository : Repository<Order>, IOrderRepository
{
    public async Task<(int TotalOrders, int RejectedOrders, int InProgress, int CompletedOrders, int TodayOrders, decimal TotalAmount, decimal TodayAmount, (decimal HighestValue, int HighestValueOrders, int HighestQtyOrders, decimal HighestQty, int DailyOrderCap, IEnumerable<string> Categories))> GetDashboardDataAsync(string? employeeId)
    {
        var ordersQuery = _context.Orders.Where(o => !o.IsDeleted);
        
        // A null or empty `employeeId` leaves the query unfiltered, so every figure covers all
        // employees.
        if (!string.IsNullOrEmpty(employeeId))
        {
            ordersQuery = ordersQuery.Where(o => o.EmployeeId == employeeId);
        }

        var totalOrders = await ordersQuery.CountAsync();
        var rejectedOrders = await ordersQuery.CountAsync(o => o.ApprovalStatus == "Rejected");
        // Orders with any other approval status count as neither in progress nor rejected, so the
        // counts need not add up to `totalOrders`.
        var inProgress = await ordersQuery.CountAsync(o => o.ApprovalStatus == "Pending" || o.ApprovalStatus == "Approved");
        var completedOrders = await ordersQuery.CountAsync(o => o.OrderStatus == "Completed");
        // Today is the UTC calendar date, and only the date part of `CreatedAt` is compared with
        // it; a null `CreatedAt` never counts as today.
        var today = DateTime.UtcNow.Date;
        var todayOrders = await ordersQuery.CountAsync(o => o.CreatedAt != null && o.CreatedAt.Value.Date == today);

        var totalAmount = await ordersQuery.SumAsync(o => o.PendingAmount + o.FulfilledAmount);
        // The cast to `decimal?` makes the sum over no matching rows come back as null, which `??
        // 0` turns into zero.
        var todayAmount = await ordersQuery
            .Where(o => o.CreatedAt != null && o.CreatedAt.Value.Date == today)
            .SumAsync(o => (decimal?)(o.PendingAmount + o.FulfilledAmount)) ?? 0;

        // The selected employee's order with the highest PendingAmount + FulfilledAmount
        var maxOrder = await ordersQuery
            .OrderByDescending(o => o.PendingAmount + o.FulfilledAmount)
            .Select(o => new { Amount = o.PendingAmount + o.FulfilledAmount })
            .FirstOrDefaultAsync();

        // With no orders at all, `maxOrder` is null and the highest value falls back to 0.
        var highestValue = maxOrder?.Amount ?? 0;

        // Count orders with this highest value
        var highestValueOrders = await ordersQuery.CountAsync(o => (o.PendingAmount + o.FulfilledAmount) == highestValue);

        // Get the maximum order with respect to qty
        var maxQtyOrder = await _context.Orders
            .Where(o => !o.IsDeleted && (string.IsNullOrEmpty(employeeId) || o.EmployeeId == employeeId))
            .OrderByDescending(o => _context.OrderDetails.Where(od => od.OrderId == o.OrderId).Sum(od => od.Quantity))
            .Select(o => new 
            { 
                TotalQuantity = _context.OrderDetails.Where(od => od.OrderId == o.OrderId).Sum(od => od.Quantity),
                OrderId = o.OrderId
            })
            .FirstOrDefaultAsync();

        // The highest sum of quantities over one order's details, which the count below matches.
        var highestQty = maxQtyOrder?.TotalQuantity ?? 0;

        // Count orders with this highest quantity
        var highestQtyOrders = await _context.Orders
            .Where(o => !o.IsDeleted && (string.IsNullOrEmpty(employeeId) || o.EmployeeId == employeeId))
            .CountAsync(o => _context.OrderDetails.Where(od => od.OrderId == o.OrderId).Sum(od => od.Quantity) == highestQty);

        // The cap is the number of orders tied at the highest value, or 1 when none match; for
        // example, two orders each totalling 500 give a cap of 2.
        var dailyOrderCap = highestValueOrders > 0 ? highestValueOrders : 1;

        // When any order exists, the top-value order matches its own total, so "Highest Order
        // Value" is added whenever the filtered set is non-empty.
        var categories = new List<string>();
        if (highestValueOrders > 0) categories.Add("Highest Order Value");
        if (highestQtyOrders > 0) categories.Add("Highest Quantity");

        return (
            TotalOrders: totalOrders,
            RejectedOrders: rejectedOrders,
            InProgress: inProgress,
            CompletedOrders: completedOrders,
            TodayOrders: todayOrders,
            TotalAmount: totalAmount,
            TodayAmount: todayAmount,
            HighestAmounts: (highestValue, highestValueOrders, highestQtyOrders, highestQty, dailyOrderCap, Categories: categories.AsEnumerable())
        );
    }

    /// <summary>
    /// Returns true when the user has a non-deleted order with money still pending that is neither
    /// rejected nor cancelled.
    /// </summary>
    public async Task<bool> HasExistingOrderAsync(Guid userId, Guid? excludeOrderId = null)
    {
        var query = _context.Orders
            .Where(o => o.UserId == userId 
                && o.PendingAmount > 0 
                && !o.IsDeleted 
                && o.ApprovalStatus != "Rejected"
                && o.OrderStatus != "Cancelled");

        // The given order is skipped so that it does not count as an existing order against
        // itself.
        if (excludeOrderId.HasValue)
        {
            query = query.Where(o => o.OrderId != excludeOrderId.Value);
        }

        return await query.AnyAsync();
    }
}
