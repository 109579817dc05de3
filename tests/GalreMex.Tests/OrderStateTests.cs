/*
 * Checks OrderRepository's single-order lookups, approval queue, status updates, order numbering,
 * and a doctor's order and payment checks. Orders are seeded through OrderTestBase.AddOrder on the
 * shared context. Results are often read back through a new OrderRepository over NewContext, so
 * the assertions see stored values rather than entities tracked by the first context. Each lookup
 * that is given a deleted order is expected to leave it out.
 */
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    /// <summary>
    /// Lookups, approval, state changes, numbering and the doctor's payment checks (J16-J19, J24).
    /// </summary>
    public class OrderStateTests : OrderTestBase
    {
        [Fact]
        public async Task Orders_are_looked_up_by_number_user_and_status()
        {
            var order = AddOrder(DoctorA, 500m, approval: "Approved", status: "Processing", payment: "Completed");
            // These two changes are saved by the AddOrder call for DoctorB below, because AddOrder
            // calls SaveChanges on the same context.
            order.ApprovedBy = Manager.UserId;
            var deleted = AddOrder(DoctorA, 100m);
            deleted.IsDeleted = true;
            AddOrder(DoctorB, 200m);
            var orders = new OrderRepository(NewContext());

            // The read goes through a new context, so the creating executive, shipping address and
            // approving user can only be present if the lookup loads them.
            var found = (await orders.GetByOrderNumberAsync(order.OrderNumber))!;
            Assert.Equal((Executive.UserId, "Pune", Manager.UserId), (found.User.CreatedBySalesExecutive!.UserId, found.ShippingAddress!.City, found.ApprovedByUser!.UserId));
            // The deleted order is not found by number or by id.
            Assert.Null(await orders.GetByOrderNumberAsync(deleted.OrderNumber));
            Assert.Equal(order.OrderId, (await orders.GetOrderWithDetailsAsync(order.OrderId))!.OrderId);
            Assert.Null(await orders.GetOrderWithDetailsAsync(deleted.OrderId));
            // The by-user and by-status lookups also skip the deleted order. DoctorB's pending
            // order matches none of the three status values.
            Assert.Equal(Ids(order), Ids(await orders.GetOrdersByUserIdAsync(DoctorA.UserId)));
            Assert.Equal(Ids(order), Ids(await orders.GetOrdersByStatusAsync("Processing")));
            Assert.Equal(Ids(order), Ids(await orders.GetOrdersByApprovalStatusAsync("Approved")));
            Assert.Equal(Ids(order), Ids(await orders.GetOrdersByPaymentStatusAsync("Completed")));
        }

        [Fact]
        public async Task Pending_orders_are_listed_per_executive_then_approved_or_rejected()
        {
            var old = AddOrder(DoctorA, 100m, date: Now.AddDays(-10));
            var recent = AddOrder(DoctorA, 100m, date: Now.AddDays(-1));
            var others = AddOrder(DoctorB, 100m, date: Now.AddDays(-12));

            // Without an executive, pending orders come oldest first: 12, 10 and 1 day old.
            Assert.Equal(new[] { others.OrderId, old.OrderId, recent.OrderId }, (await Orders.GetPendingApprovalOrdersAsync()).Select(o => o.OrderId));
            Assert.Equal(Ids(old, recent), Ids(await Orders.GetPendingApprovalOrdersAsync(Executive.UserId)));
            // A seven-day cutoff drops the one-day-old order. With Executive added, only DoctorA's
            // old order is left.
            Assert.Equal(Ids(others, old), Ids(await Orders.GetOldPendingApprovalOrdersAsync(7)));
            Assert.Equal(Ids(old), Ids(await Orders.GetOldPendingApprovalOrdersAsync(7, Executive.UserId)));

            Assert.True(await Orders.ApproveOrderAsync(old.OrderId, Manager.UserId));
            Assert.True(await Orders.RejectOrderAsync(recent.OrderId, Manager.UserId, "duplicate"));
            // Approval and rejection both return false for an order id that does not exist.
            Assert.False(await Orders.ApproveOrderAsync(Guid.NewGuid(), Manager.UserId));
            Assert.False(await Orders.RejectOrderAsync(Guid.NewGuid(), Manager.UserId, "x"));
            var read = new OrderRepository(NewContext());
            var approved = (await read.GetOrderWithDetailsAsync(old.OrderId))!;
            // Approving also moves the order to Processing and records the approver. Rejecting
            // sets both statuses to Rejected and stores the reason.
            Assert.Equal(("Approved", "Processing", Manager.UserId), (approved.ApprovalStatus, approved.OrderStatus, approved.ApprovedBy));
            var rejected = (await read.GetOrderWithDetailsAsync(recent.OrderId))!;
            Assert.Equal(("Rejected", "Rejected", "duplicate"), (rejected.ApprovalStatus, rejected.OrderStatus, rejected.RejectionReason));
            // Only DoctorB's order is still awaiting approval.
            Assert.Equal(Ids(others), Ids(await read.GetPendingApprovalOrdersAsync()));
        }

        [Fact]
        public async Task Order_payment_and_delivery_state_change()
        {
            var order = AddOrder(DoctorA, 300m, paid: 100m);

            Assert.True(await Orders.UpdateOrderStatusAsync(order.OrderId, "Shipped"));
            // A failed payment stores its payment id but leaves the amounts as they were, so 200
            // is still pending.
            Assert.True(await Orders.UpdatePaymentStatusAsync(order.OrderId, "Failed", "pay-1"));
            var read = (await new OrderRepository(NewContext()).GetOrderWithDetailsAsync(order.OrderId))!;
            Assert.Equal(("Shipped", "Failed", "pay-1", 200m), (read.OrderStatus, read.PaymentStatus, read.PaymentId, read.PendingAmount));

            // Completing without a payment id pays the full 300 and zeroes the pending amount. It
            // also marks the order Delivered and Approved, stamps a payment date and keeps the
            // earlier pay-1 id.
            Assert.True(await Orders.UpdatePaymentStatusAsync(order.OrderId, "Completed"));
            read = (await new OrderRepository(NewContext()).GetOrderWithDetailsAsync(order.OrderId))!;
            Assert.Equal((300m, 0m, "Delivered", "Approved", "pay-1"), (read.PaidAmount, read.PendingAmount, read.OrderStatus, read.ApprovalStatus, read.PaymentId));
            Assert.NotNull(read.PaymentDate);

            // The delivery update stores the LR number and the date, which is compared exactly
            // with Now.
            Assert.True(await Orders.UpdateDeliveryStatusAsync(order.OrderId, "Delivered", "LR-9", Now));
            read = (await new OrderRepository(NewContext()).GetOrderWithDetailsAsync(order.OrderId))!;
            Assert.Equal(("LR-9", Now), (read.LRNumber, read.DeliveryDate));
            // Each update returns false for an order id that does not exist.
            Assert.False(await Orders.UpdateOrderStatusAsync(Guid.NewGuid(), "Shipped"));
            Assert.False(await Orders.UpdatePaymentStatusAsync(Guid.NewGuid(), "Completed"));
            Assert.False(await Orders.UpdateDeliveryStatusAsync(Guid.NewGuid(), "Delivered", "LR", null));
        }

        [Fact]
        public async Task Order_numbers_count_up_per_division_and_day_with_a_three_letter_prefix()
        {
            // Numbers take the form of a prefix, the UTC date and a five-digit daily counter.
            var today = DateTime.UtcNow.ToString("yyyyMMdd");
            // With no division given, the prefix is ORD.
            Assert.Equal($"ORD-{today}-00001", await Orders.GenerateOrderNumberAsync());
            var first = AddOrder(DoctorA, 1m);
            // The division is upper-cased. The number is saved so that the next call counts it.
            first.OrderNumber = await Orders.GenerateOrderNumberAsync("gal");
            await Db.SaveChangesAsync();

            Assert.Equal($"GAL-{today}-00001", first.OrderNumber);
            // Spaces are trimmed and the prefix is cut to three letters, so " Galre " shares the
            // GAL counter and gets 00002.
            Assert.Equal($"GAL-{today}-00002", await Orders.GenerateOrderNumberAsync(" Galre "));
            // A blank division falls back to ORD, whose counter is still at 1 because no ORD
            // number was saved.
            Assert.Equal($"ORD-{today}-00001", await Orders.GenerateOrderNumberAsync(" "));
            // A two-letter division stays two letters and starts its own count.
            Assert.Equal($"GA-{today}-00001", await Orders.GenerateOrderNumberAsync("ga"));
        }

        [Fact]
        public async Task Doctor_order_and_payment_checks()
        {
            // DoctorA owes 200 on the second order, and the rejected 50 order does not count.
            // DoctorB has only a cancelled 40 order.
            AddOrder(DoctorA, 100m, paid: 100m, approval: "Approved");
            var owing = AddOrder(DoctorA, 300m, paid: 100m, approval: "Approved");
            AddOrder(DoctorA, 50m, approval: "Rejected", status: "Rejected");
            AddOrder(DoctorB, 40m, status: "Cancelled");
            var ids = new[] { DoctorA.UserId, DoctorB.UserId, Executive.UserId };

            Assert.True(await Orders.HasDoctorPlacedOrdersAsync(DoctorA.UserId));
            Assert.False(await Orders.HasDoctorPlacedOrdersAsync(Executive.UserId));
            // The values follow the order of the ids passed in. DoctorB's cancelled order still
            // counts as a placed order, and the executive has none.
            Assert.Equal(new[] { true, true, false }, (await Orders.GetDoctorsFirstOrderStatusesAsync(ids)).Values);
            // Outstanding payments include DoctorB's cancelled 40, while the pending amounts below
            // leave it out.
            Assert.Equal(new[] { 200m, 40m, 0m }, (await Orders.GetDoctorsOutstandingPaymentsAsync(ids)).Values);
            Assert.Equal(new[] { 200m, 0m, 0m }, (await Orders.GetPendingAmountsByUserIdsAsync(ids)).Values);
            Assert.True(await Orders.HasPendingPaymentsAsync(DoctorA.UserId));
            // Leaving out the owing order, DoctorA has nothing pending: the paid order owes 0 and
            // the rejected one is ignored.
            Assert.False(await Orders.HasPendingPaymentsAsync(DoctorA.UserId, owing.OrderId));
            Assert.True(await Orders.HasExistingOrderAsync(DoctorA.UserId));
            // Leaving out the owing order, HasExistingOrderAsync also reports false for DoctorA.
            // DoctorB's cancelled order does not count either.
            Assert.False(await Orders.HasExistingOrderAsync(DoctorA.UserId, owing.OrderId));
            Assert.False(await Orders.HasExistingOrderAsync(DoctorB.UserId));
        }
    }
}
