/*
 * Checks which orders the list and paging methods of OrderRepository return to managers,
 * executives, doctors, unknown ids and a null caller, and how their filters, sorting and counters
 * behave. Each test seeds orders through OrderTestBase.AddOrder, adjusts some fields and saves,
 * then compares order ids. It compares them as sets through Ids, or as sequences where the order
 * of results matters. A null caller reaches orders of both doctors, while a staff or doctor id
 * narrows the list to the doctors that id covers.
 */
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    /// <summary>
    /// Staff order lists and the other list shapes (J20, J21).
    /// </summary>
    public class OrderListTests : OrderTestBase
    {
        [Fact]
        public async Task Staff_see_their_doctors_orders_and_managers_those_of_reporting_executives()
        {
            // The deleted order saved below must not show up in any of these lists.
            var a = AddOrder(DoctorA, 100m);
            var rejected = AddOrder(DoctorA, 50m, approval: "Rejected", status: "Rejected");
            var b = AddOrder(DoctorB, 200m);
            AddOrder(DoctorA, 10m).IsDeleted = true;
            await Db.SaveChangesAsync();

            // Leaving out rejected orders leaves only order a for the executive.
            Assert.Equal(Ids(a), Ids(await Orders.GetAllOrdersExcludingRejectedAsync(Executive.UserId)));
            // With no caller, a search on DoctorB's mobile number narrows the orders to DoctorB's.
            Assert.Equal(Ids(b), Ids(await Orders.GetAllOrdersExcludingRejectedAsync(null, new OrderFilterDto { SearchTerm = DoctorB.MobileNumber })));
            // The manager reaches DoctorA's orders through the FieldMaster row that places SE1
            // under the manager's mobile number. Rejected orders stay in these lists.
            Assert.Equal(Ids(a, rejected), Ids(await Orders.GetOrdersWithFiltersAsync(Manager.UserId, null)));
            Assert.Equal(Ids(a, rejected), Ids(await Orders.GetOrdersWithFiltersAsync(Executive.UserId, null)));
            Assert.Equal(Ids(b), Ids(await Orders.GetOrdersWithFiltersAsync(OtherExecutive.UserId, null)));
            Assert.Equal(Ids(b), Ids(await Orders.GetOrdersWithFiltersAsync(DoctorB.UserId, null)));
            Assert.Equal(Ids(a, rejected), Ids((await Orders.GetAllAsync(Manager.UserId, new OrderFilterDto())).Orders));
            Assert.Equal(Ids(b), Ids((await Orders.GetAllAsync(DoctorB.UserId, new OrderFilterDto())).Orders));
            // Cities come from the doctors the manager covers, so Goa, which belongs to DoctorB,
            // yields none.
            Assert.Equal(new[] { "Pune" }, await Orders.GetCitiesByStateForSalesExecutiveAsync(Manager.UserId, "Maharashtra"));
            Assert.Empty(await Orders.GetCitiesByStateForSalesExecutiveAsync(Manager.UserId, "Goa"));
        }

        [Fact]
        public async Task An_unknown_id_does_not_match_field_master_rows_with_an_empty_mobile()
        {
            // An approved order exists, so an empty result shows the unknown id is matched to
            // nobody rather than to every order.
            AddOrder(DoctorA, 100m, paid: 100m, approval: "Approved");
            var unknown = Guid.NewGuid();

            Assert.Empty(await Orders.GetOrdersWithFiltersAsync(unknown, null));
            Assert.Empty((await Orders.GetAllAsync(unknown, new OrderFilterDto())).Orders);
            Assert.Empty(await Orders.GetCitiesByStateForSalesExecutiveAsync(unknown, "Maharashtra"));
            var data = await Orders.GetDashboardData(unknown);
            Assert.Equal((0, 0m), (data.totalOrders, data.totalSales));
            Assert.Empty(data.Item8.states);
        }

        [Fact]
        public async Task Filters_take_whole_end_days_delivery_dates_payment_aliases_places_and_search()
        {
            // Midnight of the test day. The orders below fall at 9:00, at 23:00 and at 1:00 the
            // next day.
            var day = new DateTime(2026, 3, 10, 0, 0, 0, DateTimeKind.Utc);
            var morning = AddOrder(DoctorA, 100m, paid: 100m, payment: "Completed", date: day.AddHours(9));
            var late = AddOrder(DoctorA, 100m, date: day.AddHours(23));
            var next = AddOrder(DoctorB, 100m, date: day.AddDays(1).AddHours(1));
            // The order is marked delivered, with an UpdatedAt five days later. This lets the
            // delivery filter show that it reads DeliveryDate and not the last update time.
            morning.OrderStatus = "Delivered";
            (morning.DeliveryDate, morning.UpdatedAt) = (day.AddHours(9), day.AddDays(5));
            await Db.SaveChangesAsync();
            var delivered = new OrderFilterDto { DeliveryDateStart = day, DeliveryDateEnd = day };

            // An end date equal to the start day still takes in the 23:00 order, so the end counts
            // as the whole day. The 1:00 order on the next day stays out.
            Assert.Equal(Ids(morning, late), Ids(await Orders.GetOrdersWithFiltersAsync(null, new OrderFilterDto { OrderDateStart = day, OrderDateEnd = day })));
            Assert.Equal(Ids(morning, late), Ids((await Orders.GetAllAsync(null, new OrderFilterDto { OrderDateStart = day, OrderDateEnd = day })).Orders));
            // An EndDate on its own gives the same two orders.
            Assert.Equal(2, (await Orders.GetPaginatedOrdersAsync(null, new OrderFilterDto { EndDate = day })).totalCount);
            Assert.Equal(Ids(morning), Ids(await Orders.GetOrdersWithFiltersAsync(null, delivered)));
            Assert.Equal(Ids(morning), Ids((await Orders.GetAllAsync(null, delivered)).Orders));
            // The delivery range also applies on the dashboard, which counts the one delivered
            // order.
            Assert.Equal(1, (await Orders.GetDashboardData(Manager.UserId, new DateRangeFilter { DeliveryDateStart = day, DeliveryDateEnd = day })).totalOrders);
            // Payment status filters take aliases. "received" matches the Completed order in any
            // letter case, and "Due" matches the two orders still Pending.
            Assert.Equal(Ids(morning), Ids(await Orders.GetOrdersWithFiltersAsync(null, new OrderFilterDto { PaymentStatus = "received" })));
            Assert.Equal(Ids(late, next), Ids(await Orders.GetOrdersWithFiltersAsync(null, new OrderFilterDto { PaymentStatus = "Due" })));
            Assert.Equal(Ids(morning), Ids((await Orders.GetAllAsync(null, new OrderFilterDto { PaymentStatus = "RECEIVED" })).Orders));
            // City matches on part of the name, so "Pan" finds DoctorB's Panaji order.
            Assert.Equal(Ids(next), Ids(await Orders.GetOrdersWithFiltersAsync(null, new OrderFilterDto { City = "Pan" })));
            // The search term matches the Pune address regardless of case.
            Assert.Equal(Ids(morning, late), Ids(await Orders.GetOrdersWithFiltersAsync(null, new OrderFilterDto { SearchTerm = "PUNE" })));
        }

        [Fact]
        public async Task Paged_lists_sort_count_pages_and_sum_completed_revenue()
        {
            // Amounts of 100, 300 and 200 make the sort easy to read off. The pending order is a
            // day older than the other two.
            var paid = AddOrder(DoctorA, 100m, paid: 100m, approval: "Approved", payment: "Completed");
            var rejected = AddOrder(DoctorA, 300m, approval: "Rejected", status: "Rejected");
            var pending = AddOrder(DoctorA, 200m, date: Now.AddDays(-1));

            // Sorted by TotalAmount descending in pages of two, page one holds the 300 and 200
            // orders. Three orders make two pages.
            var page = await Orders.GetAllAsync(Executive.UserId, new OrderFilterDto { SortColumn = "TotalAmount", SortDirection = "desc", PageSize = 2 });
            Assert.Equal(new[] { rejected.OrderId, pending.OrderId }, page.Orders.Select(o => o.OrderId));
            // TotalRevenue counts only the completed payment of 100, not the pending or rejected
            // totals.
            Assert.Equal((3, 2, 100m, 1, 1, 1), (page.TotalCount, page.Pages, page.TotalRevenue, page.PendingCount, page.CompletedCount, page.RejectedCount));
            // A lower-case column name with no direction sorts ascending (100, 200, 300), so page
            // two holds only the 300 rejected order.
            page = await Orders.GetAllAsync(Executive.UserId, new OrderFilterDto { SortColumn = "totalamount", PageSize = 2, PageNumber = 2 });
            Assert.Equal(Ids(rejected), Ids(page.Orders));

            var cards = await Orders.GetPaginatedOrdersAsync(Executive.UserId);
            // Without paging the executive gets all three orders, with the day-older pending order
            // last.
            Assert.Equal(new[] { paid.OrderId, rejected.OrderId, pending.OrderId }, cards.orders.Select(o => o.OrderId));
            // Only the order still awaiting approval adds to pendingOrdersAmount, giving 200. The
            // rejected order's unpaid 300 is left out, and all three orders fit on one page.
            Assert.Equal((3, 1, 200m, 1, 1), (cards.totalCount, cards.totalPages, cards.pendingOrdersAmount, cards.approvedOrders, cards.rejectedOrders));
            cards = await Orders.GetPaginatedOrdersAsync(null, new OrderFilterDto { PageSize = 2, PageNumber = 2 });
            Assert.Equal(Ids(pending), Ids(cards.orders));
            // Three orders at two per page make two pages, and the second page holds only the
            // oldest order.
            Assert.Equal(2, cards.totalPages);
        }

        [Fact]
        public async Task Dealer_and_executive_lists_count_their_orders()
        {
            var syrup = new Product { ProductId = Guid.NewGuid(), ProductCode = "S", Name = "Syrup", CreatedAt = Now };
            Db.Products.Add(syrup);
            var open = AddOrder(DoctorA, 100m, status: "Open");
            var closed = AddOrder(DoctorA, 60m, status: "Closed", date: Now.AddDays(-1));
            var other = AddOrder(DoctorB, 10m, status: "Open");
            // Each order gets a readiness value and an approval time. Only orders below 100
            // readiness get a backorder quantity.
            foreach (var (order, readiness, approvedAt) in new[] { (open, 50, Now), (closed, 100, Now.AddDays(-3)), (other, 10, Now) })
            {
                order.EmployeeId = (order == other ? OtherExecutive : Executive).UserId.ToString();
                order.SalesExecutiveId = order == other ? OtherExecutive.UserId : Executive.UserId;
                order.CustomerId = order.UserId;
                // Status is set separately from OrderStatus: the closed order is Delivered and the
                // others are Pending. No OrderStatus is Delivered, so the delivered counts below
                // can only come from this field.
                order.Status = order == closed ? "Delivered" : "Pending";
                order.ReadinessPercentage = readiness;
                order.TaxableAmount = 80m;
                order.BackorderQuantity = readiness < 100 ? 2 : 0;
                order.RedisApprovedDateTime = approvedAt;
            }
            Db.OrderDetails.Add(new OrderDetail { OrderDetailId = Guid.NewGuid(), OrderId = open.OrderId, ProductId = syrup.ProductId, Quantity = 2, UnitPrice = 10m });
            await Db.SaveChangesAsync();

            // The executive's orders are the open and the closed one, and only the open order has
            // a backorder.
            var stats = await Orders.GetOrdersWithStatsAsync(new OrderFilterDto(), Executive.UserId);
            Assert.Equal((2, 1, 80m, 1, 1, 1), (stats.totalCount, stats.pendingCount, stats.totalValue, stats.approvedCount, stats.rejectedCount, stats.backOrderCount));
            Assert.Equal(Ids(open), Ids((await Orders.GetOrdersWithStatsAsync(new OrderFilterDto { OrderStatus = "Open" }, Executive.UserId)).orders));
            // Guid.Empty as the executive id takes in every order, DoctorB's included.
            Assert.Equal(3, (await Orders.GetOrdersWithStatsAsync(new OrderFilterDto(), Guid.Empty)).totalCount);

            // The customer name matches DoctorA's "Asha Patil". Sorting by creation time puts the
            // day-older closed order first.
            var counts = await Orders.GetFilteredOrdersWithCountsAsync(Executive.UserId, new OrderFilterDto { CustomerName = "Asha", SortBy = "createdtime" });
            Assert.Equal((1, 1, 20m, 2), (counts.DeliveredCount, counts.PendingCount, counts.ExecutivePendingAmount, counts.TotalCount));
            Assert.Equal(new[] { closed.OrderId, open.OrderId }, counts.orders.Select(o => o.OrderId));

            var summary = await Orders.GetOrderSummaryAsync(Executive.UserId, new OrderFilterDto());
            // The closed order, dated a day back, makes up the yesterday figures of 1 order and
            // 60. Today's amount is the open order's 100.
            Assert.Equal((2, 1, 1, 1, 100m, 60m), (summary.TotalOrders, summary.TotalOrdersYesterday, summary.PendingOrders, summary.DeliveredOrders, summary.TotalAmount, summary.TotalAmountYesterday));
            // A partial product name finds the one order with a Syrup line.
            Assert.Equal(1, (await Orders.GetOrderSummaryAsync(Executive.UserId, new OrderFilterDto { ProductName = "Syr" })).TotalOrders);
        }
    }
}
