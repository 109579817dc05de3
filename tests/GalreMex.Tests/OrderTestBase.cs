/*
 * Shared fixture for the order tests. It builds two executives, a manager, two doctors with one
 * active shipping address each, and an OrderRepository over the test context. AddOrder writes one
 * order at a time, with defaults that tests override. The Ids helpers turn orders into sets.
 */
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    /// <summary>
    /// A manager (RM) above executive SE1 through a FieldMaster row; doctor A created by SE1 in
    /// Pune, Maharashtra; doctor B created by another executive in Panaji, Goa.
    /// </summary>
    public abstract class OrderTestBase : DbTest
    {
        /// <summary>
        /// The current UTC time cut to whole seconds, with UTC kind, computed once for every test.
        /// Tests compare stored dates against it exactly.
        /// </summary>
        protected static readonly DateTime Now = DateTime.UnixEpoch.AddSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        protected readonly User Manager = NewUser("RM");
        protected readonly User Executive = NewUser("SalesExecutive");
        protected readonly User OtherExecutive = NewUser("SalesExecutive");
        protected readonly User DoctorA;
        protected readonly User DoctorB;
        protected readonly ShippingAddress AddressA;
        protected readonly ShippingAddress AddressB;
        protected readonly OrderRepository Orders;

        protected OrderTestBase()
        {
            // "SE1" must match the FieldMaster TmEmpCode below, or the manager would reach none of
            // DoctorA's orders.
            Executive.EmpCode = "SE1";
            OtherExecutive.EmpCode = "SE2";
            DoctorA = NewUser("Doctor", Executive.UserId);
            DoctorA.State = "Maharashtra";
            DoctorA.FullName = DoctorA.Name = "Asha Patil";
            DoctorB = NewUser("Doctor", OtherExecutive.UserId);
            DoctorB.State = "Goa";
            AddressA = new ShippingAddress { ShippingAddressId = Guid.NewGuid(), UserId = DoctorA.UserId, State = "Maharashtra", City = "Pune", IsActive = true };
            AddressB = new ShippingAddress { ShippingAddressId = Guid.NewGuid(), UserId = DoctorB.UserId, State = "Goa", City = "Panaji", IsActive = true };
            Db.AddRange(Manager, Executive, OtherExecutive, DoctorA, DoctorB, AddressA, AddressB,
                new FieldMaster { FieldMasterId = Guid.NewGuid(), TmEmpCode = "SE1", RmMobNo = Manager.MobileNumber });
            Db.SaveChanges();
            Orders = new OrderRepository(Db);
        }

        /// <summary>
        /// Saves at once, so the returned order stays tracked. Later edits to it are written by the
        /// next SaveChanges on Db, including the one inside the next AddOrder call.
        /// </summary>
        protected Order AddOrder(User doctor, decimal total, decimal paid = 0, string approval = "Pending",
            string status = "Pending", string payment = "Pending", DateTime? date = null)
        {
            // PendingAmount starts as total minus paid, so 300 with 100 paid leaves 200. Any
            // doctor other than DoctorA gets AddressB.
            var order = new Order
            {
                OrderId = Guid.NewGuid(), OrderNumber = $"T-{Guid.NewGuid():N}", UserId = doctor.UserId,
                ShippingAddressId = doctor == DoctorA ? AddressA.ShippingAddressId : AddressB.ShippingAddressId,
                OrderDate = date ?? Now, ApprovalStatus = approval, OrderStatus = status, PaymentStatus = payment,
                TotalAmount = total, PaidAmount = paid, PendingAmount = total - paid, IsActive = true,
                CreatedAt = date ?? Now, UpdatedAt = date ?? Now
            };
            Db.Orders.Add(order);
            Db.SaveChanges();
            return order;
        }

        /// <summary>
        /// Sets let tests compare ids without regard to the order of results.
        /// </summary>
        protected static HashSet<Guid> Ids(params Order[] orders) => orders.Select(o => o.OrderId).ToHashSet();

        protected static HashSet<Guid> Ids(IEnumerable<Order> orders) => orders.Select(o => o.OrderId).ToHashSet();
    }
}
