/*
 * Reads and changes customer accounts and lists them together with their order figures. Every
 * query starts from Customers(), which drops soft-deleted users and, when given an executive id,
 * keeps only the users that executive created; WithOrderStats then turns a filtered query into
 * CustomerListDto rows in one database round trip. Approval and rejection share RecordActionAsync,
 * which stamps status, actor and time and then sets the one field that belongs to that action. The
 * order-confirmation code is written by UpdateOtpForOrderAsync and accepted once by
 * VerifyOtpForOrderAsync. Email and mobile lookups go to a UserRepository built over the same
 * context.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    /// <summary>
    /// Customers are users; soft-deleted users never come back. Lookups and taken checks are
    /// UserRepository's, and a salesExecutiveId scopes by CreatedBySalesExecutiveId.
    /// </summary>
    public class CustomerRepository : Repository<User>, ICustomerRepository
    {
        /// <summary>
        /// These are local names for the integer codes stored in User.ApprovalStatus; the queries
        /// and RecordActionAsync compare and write them.
        /// </summary>
        private const int Pending = 0, Approved = 1, Rejected = 2;
        private readonly UserRepository _users;

        public CustomerRepository(ApplicationDbContext context) : base(context)
        {
            // The helper repository is constructed over this same context instance.
            _users = new UserRepository(context);
        }

        public async Task<User?> GetByEmailAsync(string email) => await _users.GetUserByEmailAsync(email);

        public async Task<User?> GetByMobileNumberAsync(string mobileNumber) => await _users.GetUserByMobileAsync(mobileNumber);

        public async Task<bool> EmailExistsAsync(string email, Guid? excludeUserId = null) => await _users.EmailExistsAsync(email, excludeUserId);

        public async Task<bool> MobileNumberExistsAsync(string mobileNumber, Guid? excludeUserId = null) => await _users.MobileNumberExistsAsync(mobileNumber, excludeUserId);

        public async Task<IEnumerable<User>> GetActiveCustomersAsync()
        {
            // Active users only, on top of the soft-delete filter.
            return await Customers().Where(u => u.IsActive).ToListAsync();
        }

        public async Task<IEnumerable<User>> GetCustomersByRoleAsync(string userRole)
        {
            return await Customers().Where(u => u.UserRole == userRole).ToListAsync();
        }

        public async Task<IEnumerable<User>> GetCustomersByTypeAsync(string customerType)
        {
            return await Customers().Where(u => u.CustomerType == customerType).ToListAsync();
        }

        public async Task<IEnumerable<CustomerListDto>> GetCustomersWithOrderStatsAsync()
        {
            return await WithOrderStats(Customers()).ToListAsync();
        }

        public async Task<IEnumerable<CustomerListDto>> GetCustomersByRoleWithOrderStatsAsync(string userRole, Guid? salesExecutiveId = null)
        {
            // When salesExecutiveId is null, the customers of all executives are returned.
            return await WithOrderStats(Customers(salesExecutiveId).Where(u => u.UserRole == userRole)).ToListAsync();
        }

        public async Task<IEnumerable<CustomerListDto>> GetCustomersByTypeWithOrderStatsAsync(string customerType)
        {
            return await WithOrderStats(Customers().Where(u => u.CustomerType == customerType)).ToListAsync();
        }

        /// <summary>
        /// Admins are left out, as in UserRepository.GetPendingApprovalUsersAsync.
        /// </summary>
        public async Task<IEnumerable<CustomerListDto>> GetPendingApprovalsAsync(Guid? salesExecutiveId = null)
        {
            return await WithOrderStats(Customers(salesExecutiveId)
                .Where(u => u.ApprovalStatus == Pending && u.UserRole != "Admin")).ToListAsync();
        }

        public async Task<bool> ApproveCustomerAsync(Guid userId, Guid actionBy, string division)
        {
            // Approval also records the division that is passed in.
            return await RecordActionAsync(userId, actionBy, Approved, user => user.Division = division);
        }

        public async Task<bool> RejectCustomerAsync(Guid userId, Guid actionBy, string remarks)
        {
            // Rejection stores the remarks and leaves Division unchanged.
            return await RecordActionAsync(userId, actionBy, Rejected, user => user.Remarks = remarks);
        }

        public async Task<IEnumerable<User>> GetApprovedDoctorsAsync()
        {
            // This list is not scoped to an executive.
            return await Customers().Where(u => u.UserRole == "Doctor" && u.ApprovalStatus == Approved).ToListAsync();
        }

        public async Task<IEnumerable<User>> GetDoctorsBySalesExecutiveAsync(Guid salesExecutiveId)
        {
            // Doctors in any approval state are included, as long as this executive created them.
            return await Customers(salesExecutiveId).Where(u => u.UserRole == "Doctor").ToListAsync();
        }

        public async Task<User?> GetUserByIdAsync(Guid userId)
        {
            // Soft-deleted users come back as null, so every update below returns false for them.
            return await Customers().FirstOrDefaultAsync(u => u.UserId == userId);
        }

        public async Task<bool> UpdateOtpForOrderAsync(Guid userId, string otpCode, DateTime expiresAt, Guid verificationToken)
        {
            var user = await GetUserByIdAsync(userId);
            if (user == null)
                return false;

            user.OrderOtpCode = otpCode;
            user.OrderOtpExpiresAt = expiresAt;
            // Each call overwrites the earlier code, expiry and token, so only the most recently
            // issued pair can verify.
            user.OrderOtpVerificationToken = verificationToken;
            user.UpdatedAt = DateTime.UtcNow;

            // Returns true when the save wrote at least one row.
            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Valid only for the stored code with its token before expiry (UTC); a code that
        /// verifies is cleared, so it cannot verify twice.
        /// </summary>
        public async Task<(bool IsValid, User? User)> VerifyOtpForOrderAsync(Guid userId, string otpCode, Guid verificationToken)
        {
            // All four conditions are checked in one query, so a wrong code, a different token or
            // an expired code all give the same (false, null). The expiry is compared with UtcNow,
            // so expiresAt has to be given in UTC.
            var user = await Customers().FirstOrDefaultAsync(u =>
                u.UserId == userId &&
                u.OrderOtpCode == otpCode &&
                u.OrderOtpVerificationToken == verificationToken &&
                u.OrderOtpExpiresAt > DateTime.UtcNow);
            if (user == null)
                return (false, null);

            user.OrderOtpCode = null;
            user.OrderOtpExpiresAt = null;
            user.OrderOtpVerificationToken = null;
            // The cleared fields are saved before success is returned, so a second call with the
            // same code and token finds no match.
            await _context.SaveChangesAsync();

            return (true, user);
        }

        /// <summary>
        /// Newest customers first; TotalCount covers every match.
        /// </summary>
        public async Task<PaginatedResultDto<CustomerListDto>> GetPaginatedCustomersAsync(CustomerFilterDto filter)
        {
            var query = Customers(filter.SalesExecutiveId);

            if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
            {
                // The term and the stored name and email are lower-cased, so the match ignores
                // case; the mobile number is matched as typed. Only FullName gets a null check,
                // because it is the nullable one.
                var term = filter.SearchTerm.ToLower();
                query = query.Where(u =>
                    (u.FullName != null && u.FullName.ToLower().Contains(term)) ||
                    u.MobileNumber.Contains(term) ||
                    u.Email.ToLower().Contains(term));
            }
            // Role and customer type have to match exactly.
            if (!string.IsNullOrWhiteSpace(filter.UserRole))
                query = query.Where(u => u.UserRole == filter.UserRole);
            if (!string.IsNullOrWhiteSpace(filter.CustomerType))
                query = query.Where(u => u.CustomerType == filter.CustomerType);

            // The count is taken before paging, over all filtered matches.
            var totalCount = await query.CountAsync();
            // For example, page 3 with size 10 skips 20 rows and takes 10. Order figures are
            // computed only for the users on that page.
            var items = await WithOrderStats(query
                    .OrderByDescending(u => u.CreatedAt)
                    .Skip((filter.PageNumber - 1) * filter.PageSize)
                    .Take(filter.PageSize))
                .ToListAsync();

            // TotalPages rounds up: 25 matches at size 10 give 3 pages, and 0 matches give 0
            // pages.
            return new PaginatedResultDto<CustomerListDto>
            {
                Items = items,
                TotalCount = totalCount,
                PageNumber = filter.PageNumber,
                PageSize = filter.PageSize,
                TotalPages = (int)Math.Ceiling((double)totalCount / filter.PageSize)
            };
        }

        private IQueryable<User> Customers(Guid? salesExecutiveId = null)
        {
            var query = _dbSet.Where(u => !u.IsDeleted);
            if (salesExecutiveId.HasValue)
                query = query.Where(u => u.CreatedBySalesExecutiveId == salesExecutiveId);
            return query;
        }

        /// <summary>
        /// One query for the whole list: each user's non-deleted, non-rejected orders are counted,
        /// summed and dated in subqueries.
        /// </summary>
        private IQueryable<CustomerListDto> WithOrderStats(IQueryable<User> users)
        {
            // Orders in any approval state except "Rejected" count, pending ones included.
            var orders = _context.Orders.Where(o => !o.IsDeleted && o.ApprovalStatus != "Rejected");

            // The order subqueries run inside the same SQL statement as the user query.
            return users.Select(u => new CustomerListDto
            {
                UserId = u.UserId,
                FullName = u.FullName,
                MobileNumber = u.MobileNumber,
                Email = u.Email,
                UserRole = u.UserRole,
                CustomerType = u.CustomerType,
                ApprovalStatus = u.ApprovalStatus,
                OrderCount = orders.Count(o => o.UserId == u.UserId),
                TotalOrderValue = orders.Where(o => o.UserId == u.UserId).Sum(o => (decimal?)o.TotalAmount) ?? 0,
                LastOrderDate = orders.Where(o => o.UserId == u.UserId).Max(o => (DateTime?)o.OrderDate)
            });
        }

        /// <summary>
        /// The record callback runs after the shared fields are set, so it adds its one field and
        /// everything goes out in a single save.
        /// </summary>
        private async Task<bool> RecordActionAsync(Guid userId, Guid actionBy, int approvalStatus, Action<User> record)
        {
            var user = await GetUserByIdAsync(userId);
            if (user == null)
                return false;

            user.ApprovalStatus = approvalStatus;
            user.ActionBy = actionBy;
            user.ActionDate = DateTime.UtcNow;
            user.UpdatedAt = DateTime.UtcNow;
            record(user);

            return await _context.SaveChangesAsync() > 0;
        }
    }
}
