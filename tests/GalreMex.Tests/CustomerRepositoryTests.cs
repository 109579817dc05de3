/*
 * Tests CustomerRepository on users seeded in the constructor. xUnit builds a new instance for
 * each test, so every test gets a fresh set of these rows. The seeded users are a sales executive,
 * a Retail doctor created by that executive, an unlinked doctor created a minute earlier, and a
 * deleted doctor linked to the executive. The tests cover order statistics, approval, order OTPs,
 * and paged search with its filters.
 */
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    public class CustomerRepositoryTests : DbTest
    {
        private readonly User _executive = NewUser("SalesExecutive");
        private readonly User _doctor;
        private readonly User _other;

        public CustomerRepositoryTests()
        {
            // Linking the doctor to the executive is what the by-executive queries and filters
            // below select on.
            _doctor = NewUser("Doctor", _executive.UserId);
            _doctor.FullName = "Ravi Kumar";
            _doctor.CustomerType = "Retail";
            _other = NewUser("Doctor");
            // One minute older than the linked doctor, which sets the paging order checked later.
            _other.CreatedAt = DateTime.UtcNow.AddMinutes(-1);
            // The deleted doctor is linked to the executive and is expected to be left out of
            // every result.
            var deleted = NewUser("Doctor", _executive.UserId);
            deleted.IsDeleted = true;
            Db.Users.AddRange(_executive, _doctor, _other, deleted);
            Db.SaveChanges();
        }

        /// <summary>
        /// Adds an order for the linked doctor only. The deleted flag allows an order that
        /// statistics must ignore.
        /// </summary>
        private void AddOrder(decimal total, string approval, DateTime date, bool deleted = false) => Db.Orders.Add(new Order
        {
            OrderId = Guid.NewGuid(), OrderNumber = Guid.NewGuid().ToString(), UserId = _doctor.UserId, OrderDate = date,
            TotalAmount = total, ApprovalStatus = approval, IsActive = true, IsDeleted = deleted
        });

        [Fact]
        public async Task Customers_are_listed_with_order_figures_approved_and_rejected()
        {
            var last = new DateTime(2026, 5, 2, 0, 0, 0, DateTimeKind.Utc);
            AddOrder(100m, "Approved", last.AddDays(-3));
            AddOrder(250m, "Pending", last);
            // A Rejected order dated after the pending one, to show rejected orders are left out
            // of the figures.
            AddOrder(900m, "Rejected", last.AddDays(1));
            // A deleted order, the latest of all, also to be ignored.
            AddOrder(900m, "Pending", last.AddDays(2), deleted: true);
            await Db.SaveChangesAsync();
            var customers = new CustomerRepository(NewContext());

            var row = Assert.Single(await customers.GetCustomersByRoleWithOrderStatsAsync("Doctor", _executive.UserId));
            // Only the approved 100 and pending 250 count, giving 2 orders worth 350. The last
            // date is the pending order's, because the later rejected and deleted orders are
            // skipped.
            Assert.Equal((_doctor.UserId, "Retail", 2, 350m, (DateTime?)last), (row.UserId, row.CustomerType, row.OrderCount, row.TotalOrderValue, row.LastOrderDate));
            // A customer with no orders is still listed, with count 0.
            Assert.Equal(0, (await customers.GetCustomersWithOrderStatsAsync()).Single(c => c.UserId == _other.UserId).OrderCount);
            // All three non-deleted users are still pending at this point.
            Assert.Equal(3, (await customers.GetPendingApprovalsAsync()).Count());
            Assert.Equal(_doctor.UserId, Assert.Single(await customers.GetCustomersByTypeWithOrderStatsAsync("Retail")).UserId);
            Assert.Equal(_doctor.UserId, Assert.Single(await customers.GetDoctorsBySalesExecutiveAsync(_executive.UserId)).UserId);
            Assert.Equal(_doctor.UserId, (await customers.GetByMobileNumberAsync(_doctor.MobileNumber))!.UserId);
            Assert.True(await customers.EmailExistsAsync(_doctor.Email));

            Assert.True(await customers.ApproveCustomerAsync(_doctor.UserId, _executive.UserId, "Cardio"));
            Assert.True(await customers.RejectCustomerAsync(_other.UserId, _executive.UserId, "no licence"));
            Assert.False(await customers.ApproveCustomerAsync(Guid.NewGuid(), _executive.UserId, "Cardio"));
            Assert.False(await customers.RejectCustomerAsync(Guid.NewGuid(), _executive.UserId, "x"));
            var read = new CustomerRepository(NewContext());
            var approved = (await read.GetUserByIdAsync(_doctor.UserId))!;
            // The test expects approval to store status 1, the acting executive and the division,
            // and rejection to store status 2 and the remarks.
            Assert.Equal((1, _executive.UserId, "Cardio"), (approved.ApprovalStatus, approved.ActionBy, approved.Division));
            Assert.NotNull(approved.ActionDate);
            var rejected = (await read.GetUserByIdAsync(_other.UserId))!;
            Assert.Equal((2, "no licence"), (rejected.ApprovalStatus, rejected.Remarks));
            Assert.Equal(_doctor.UserId, Assert.Single(await read.GetApprovedDoctorsAsync()).UserId);
            // After one approval and one rejection, only the executive is still pending.
            Assert.Equal(_executive.UserId, Assert.Single(await read.GetPendingApprovalsAsync()).UserId);
        }

        [Fact]
        public async Task Order_otp_verifies_once_with_its_token_before_expiry()
        {
            var customers = new CustomerRepository(Db);
            var token = Guid.NewGuid();
            // The same token and code are stored for both doctors, but the unlinked doctor's code
            // expired a minute ago.
            Assert.True(await customers.UpdateOtpForOrderAsync(_doctor.UserId, "4321", DateTime.UtcNow.AddMinutes(5), token));
            Assert.True(await customers.UpdateOtpForOrderAsync(_other.UserId, "4321", DateTime.UtcNow.AddMinutes(-1), token));
            Assert.False(await customers.UpdateOtpForOrderAsync(Guid.NewGuid(), "4321", DateTime.UtcNow, token));

            // A different token is refused even with the right code.
            Assert.Equal((false, null), await customers.VerifyOtpForOrderAsync(_doctor.UserId, "4321", Guid.NewGuid()));
            Assert.Equal((false, null), await customers.VerifyOtpForOrderAsync(_doctor.UserId, "9999", token));
            // The right code and token are refused once expired.
            Assert.Equal((false, null), await customers.VerifyOtpForOrderAsync(_other.UserId, "4321", token));
            var (valid, user) = await customers.VerifyOtpForOrderAsync(_doctor.UserId, "4321", token);
            Assert.Equal((true, _doctor.UserId), (valid, user!.UserId));
            // A second verification read through a new context fails, so a successful verification
            // consumes the code.
            Assert.False((await new CustomerRepository(NewContext()).VerifyOtpForOrderAsync(_doctor.UserId, "4321", token)).IsValid);
        }

        [Fact]
        public async Task Paged_customers_count_all_matches_and_search_name_mobile_and_email()
        {
            var customers = new CustomerRepository(Db);

            // Page size 1 over the two live doctors gives 2 matches and 2 pages. The deleted
            // doctor is not counted, and the newer-created doctor comes first.
            var first = await customers.GetPaginatedCustomersAsync(new CustomerFilterDto { UserRole = "Doctor", PageSize = 1 });
            var second = await customers.GetPaginatedCustomersAsync(new CustomerFilterDto { UserRole = "Doctor", PageSize = 1, PageNumber = 2 });
            Assert.Equal((2, 2, _doctor.UserId), (first.TotalCount, first.TotalPages, Assert.Single(first.Items).UserId));
            Assert.Equal(_other.UserId, Assert.Single(second.Items).UserId);
            // The search matches part of the full name regardless of case.
            Assert.Equal(_doctor.UserId, Assert.Single((await customers.GetPaginatedCustomersAsync(new CustomerFilterDto { SearchTerm = "RAVI" })).Items).UserId);
            Assert.Equal(_other.UserId, Assert.Single((await customers.GetPaginatedCustomersAsync(new CustomerFilterDto { SearchTerm = _other.MobileNumber })).Items).UserId);
            // Email matching also ignores case.
            Assert.Equal(_other.UserId, Assert.Single((await customers.GetPaginatedCustomersAsync(new CustomerFilterDto { SearchTerm = _other.Email.ToUpper() })).Items).UserId);
            // The executive and customer-type filters combine, and only the linked Retail doctor
            // matches both.
            Assert.Equal(_doctor.UserId, Assert.Single((await customers.GetPaginatedCustomersAsync(new CustomerFilterDto { SalesExecutiveId = _executive.UserId, CustomerType = "Retail" })).Items).UserId);
        }
    }
}
