/*
 * Checks the dashboard figures that OrderRepository returns for sales staff, managers, employee
 * codes and doctors, using the staff and doctor rows seeded by OrderTestBase. Each test adds
 * orders through AddOrder, changes some of them and saves again, then compares the returned counts
 * and sums as tuples, reaching nested groups through Item8. The expected numbers show which orders
 * each figure takes in. Rejected, inactive, deleted or other executives' orders are left out of
 * some figures and kept in others.
 */
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    /// <summary>
    /// Sales and doctor dashboards (J22, J23).
    /// </summary>
    public class OrderDashboardTests : OrderTestBase
    {
        [Fact]
        public async Task Sales_dashboard_counts_an_executives_orders_doctors_and_states()
        {
            // Only DoctorA's orders belong to Executive. DoctorB's 999 order belongs to another
            // executive and must not appear in any figure.
            AddOrder(DoctorA, 100m, paid: 100m, approval: "Approved", payment: "Completed");
            AddOrder(DoctorA, 300m);
            AddOrder(DoctorA, 50m, approval: "OnHold", status: "Dispatched");
            AddOrder(DoctorA, 70m, approval: "Rejected", status: "Rejected");
            AddOrder(DoctorB, 999m);

            var stats = await Orders.GetSalesDashboardStatsAsync(Executive.UserId);
            // TotalOrders is 3 although four orders belong to the executive, because the rejected
            // 70 order counts only in RejectedOrders. So TotalOrderValue is 100 + 300 + 50 = 450,
            // and PendingOrderValue is the single pending 300.
            Assert.Equal((3, 1, 1, 1, 1, 450m, 300m), (stats.TotalOrders, stats.PendingOrders, stats.OnHoldOrders, stats.ApprovedOrders, stats.RejectedOrders, stats.TotalOrderValue, stats.PendingOrderValue));
            var other = stats.OtherStats;
            Assert.Equal((50m, 1, 0, 25m, 1), (other.OnHoldOrderValue, other.DispatchedOrders, other.InTransitOrders, other.UpcomingRevenue, other.TotalDoctorsCount));
            // Only DoctorA's state appears. A State filter of Goa leaves nothing, because Goa's
            // doctor belongs to another executive.
            Assert.Equal(new[] { "Maharashtra" }, other.DistinctStates);
            Assert.Equal(0, (await Orders.GetSalesDashboardStatsAsync(Executive.UserId, new OrderFilterDto { State = "Goa" })).TotalOrders);
        }

        [Fact]
        public async Task Dashboard_data_compares_with_the_previous_period_with_and_without_a_filter()
        {
            // The fixed day sets the filter window, while monthStart puts the 50 order three days
            // before the current month began.
            var day = new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc);
            var monthStart = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            AddOrder(DoctorA, 100m, paid: 40m, approval: "Approved", status: "Processing", date: day);
            AddOrder(DoctorA, 200m, paid: 200m, approval: "Approved", status: "Delivered", date: day.AddDays(-2));
            AddOrder(DoctorA, 50m, paid: 10m, date: monthStart.AddDays(-3));
            AddOrder(DoctorB, 500m, paid: 500m, date: day);

            // The window runs from the day before to the day itself, so only the 100 order
            // qualifies among the manager's orders. The 200 order is two days earlier, and DoctorB
            // is outside the manager's reach.
            var filtered = await Orders.GetDashboardData(Manager.UserId, new DateRangeFilter { OrderDateStart = day.Date.AddDays(-1), OrderDateEnd = day.Date });
            // totalSales is the 40 paid on that order, and pendingAmount is the remaining 60.
            Assert.Equal((1, 0, 1, 1, 40m, 60m), (filtered.totalOrders, filtered.totalDelivered, filtered.totalInProgress, filtered.totalProcessing, filtered.totalSales, filtered.pendingAmount));
            // totalPurchaseDelivered of 1 can only come from the 200 delivered order, which lies
            // before the window, so this group draws on orders outside the filtered range.
            Assert.Equal((40m, 1, 1, 200m, 40), (filtered.Item8.purchaseAmount, filtered.Item8.totalPurchase, filtered.Item8.totalPurchaseDelivered, filtered.Item8.pendingPurchaseAmount, filtered.Item8.approvedPurchase));
            Assert.Equal(new[] { "Maharashtra" }, filtered.Item8.states);

            // Without a filter all three of DoctorA's orders count, and totalSales adds their paid
            // amounts: 40 + 200 + 10 = 250.
            var unfiltered = await Orders.GetDashboardData(Manager.UserId);
            Assert.Equal((3, 250m, 1, 10m), (unfiltered.totalOrders, unfiltered.totalSales, unfiltered.Item8.totalPurchaseDelivered, unfiltered.Item8.pendingPurchaseAmount));
            // DoctorB's own id sees just DoctorB's one order.
            Assert.Equal(1, (await Orders.GetDashboardData(DoctorB.UserId)).totalOrders);
        }

        [Fact]
        public async Task Dashboard_by_employee_finds_the_highest_value_and_quantity_orders()
        {
            // AddOrder saves each order at once. The employee codes and fulfilled amount set below
            // are written by the SaveChangesAsync call after the details are added.
            var valuable = AddOrder(DoctorA, 150m);
            var bulky = AddOrder(DoctorA, 100m, paid: 70m);
            var elsewhere = AddOrder(DoctorB, 900m);
            valuable.EmployeeId = bulky.EmployeeId = "E7";
            elsewhere.EmployeeId = "E8";
            bulky.FulfilledAmount = 70m;
            Db.OrderDetails.AddRange(
                new OrderDetail { OrderDetailId = Guid.NewGuid(), OrderId = valuable.OrderId, Quantity = 5, Rate = 100m },
                new OrderDetail { OrderDetailId = Guid.NewGuid(), OrderId = bulky.OrderId, Quantity = 10, Rate = 1m });
            await Db.SaveChangesAsync();

            // Only the two E7 orders count. Both are dated now, so today's amount equals the
            // overall 150 + 100 = 250.
            var data = await Orders.GetDashboardDataAsync("E7");
            Assert.Equal((2, 0, 2, 0, 2, 250m, 250m), (data.TotalOrders, data.RejectedOrders, data.InProgress, data.CompletedOrders, data.TodayOrders, data.TotalAmount, data.TodayAmount));
            // HighestValue is the larger order's 150. HighestQty comes from the order detail
            // quantities, where the bulky order's 10 beats 5.
            Assert.Equal((150m, 1, 1, 10m, 1), (data.Item8.HighestValue, data.Item8.HighestValueOrders, data.Item8.HighestQtyOrders, data.Item8.HighestQty, data.Item8.DailyOrderCap));
            Assert.Equal(new[] { "Highest Order Value", "Highest Quantity" }, data.Item8.Categories);
        }

        [Fact]
        public async Task Doctor_dashboard_and_statistics_leave_out_deleted_orders()
        {
            // DoctorA gets five orders, one inactive and one deleted, so the two methods below can
            // be told apart by which of these they include.
            var first = AddOrder(DoctorA, 100m, paid: 100m, approval: "Approved", status: "Delivered", payment: "Completed", date: Now.AddDays(-90));
            var second = AddOrder(DoctorA, 300m, paid: 50m, approval: "Approved", status: "Processing", date: Now.AddDays(-10));
            var rejected = AddOrder(DoctorA, 70m, approval: "Rejected", status: "Rejected", date: Now.AddDays(-5));
            var inactive = AddOrder(DoctorA, 888m, paid: 8m);
            inactive.IsActive = false;
            AddOrder(DoctorA, 999m, date: Now.AddDays(-1)).IsDeleted = true;
            await Db.SaveChangesAsync();

            var d = await Orders.GetDoctorDashboardStatsAsync(DoctorA.UserId);
            // The dashboard drops both the inactive and the deleted order, leaving three.
            // TotalOrderValue is 100 + 300 + 70 = 470, with the rejected order included.
            Assert.Equal((3, 0, 0, 2, 1, 1, 470m), (d.DoctorTotalOrders, d.DoctorPendingOrders, d.DoctorOnHoldOrders, d.DoctorApprovedOrders, d.DoctorRejectedOrders, d.DoctorProcessingOrders, d.DoctorTotalOrderValue));
            var more = d.Item8;
            // The rejected order is the newest of the three kept, so it supplies the last order
            // date, the current value and the status. Only the first order has a completed
            // payment.
            Assert.Equal((0m, rejected.OrderDate, rejected.OrderDate, 70m, "Rejected", 1), (more.DoctorPendingOrderValue, more.DoctorLastOrderDate, more.DoctorUpsertionOrderDate, more.DoctorCurrentOrderValue, more.DoctorCurrentOrderStatus, more.DoctorPaymentTakenOrders));
            Assert.Equal((2, 1), (more.Item8.DoctorPaymentPendingOrders, more.Item8.DoctorShippingAddressesCount));
            // A range from 20 to 10 days ago takes in only the second order.
            Assert.Equal(1, (await Orders.GetDoctorDashboardStatsAsync(DoctorA.UserId, Now.AddDays(-20), Now.AddDays(-10))).DoctorTotalOrders);

            var s = await Orders.GetDoctorOrderStatisticsAsync(DoctorA.UserId);
            // The statistics keep the inactive order but still drop the deleted one, giving four.
            // TotalValue is 100 + 300 + 888 = 1288, which leaves out the rejected 70.
            Assert.Equal((4, 1, 1, 1, 0, 2, 1288m), (s.TotalOrders, s.DeliveredOrders, s.PendingOrders, s.ProcessingOrders, s.ShippedOrders, s.ActiveOrders, s.TotalValue));
            var money = s.FinancialSummary;
            // PaidAmount is 100 + 50 + 8 = 158 and PendingAmount is 0 + 250 + 880 = 1130, again
            // without the rejected order. The inactive order is dated now, the newest, so it gives
            // the last paid date and the recent order number.
            Assert.Equal((158m, inactive.OrderDate, first.OrderDate, 1130m, inactive.OrderNumber, 1, 2, 1), (money.PaidAmount, money.LastPaidDate, money.FirstOrderDate, money.PendingAmount, money.RecentOrderNumber, money.TotalPendingApproval, money.Item8.ApprovedCount, money.Item8.RejectedCount));
        }
    }
}
