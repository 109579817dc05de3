/*
 * Looks up users and related employee codes on the shared context, leaving out soft-deleted users
 * throughout. Most lookups return early with null, false or an empty list on blank input instead
 * of querying. Email matches lowercase both sides, while mobile numbers and roles are compared
 * exactly. The paged search counts all matches before taking one page, so callers get the page and
 * the overall total together.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class UserRepository : Repository<User>, IUserRepository
    {
        private readonly ApplicationDbContext _context;

        public UserRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        public async Task<User?> GetUserByEmailAsync(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;

            return await _context.Users
                .FirstOrDefaultAsync(u => u.Email.ToLower() == email.ToLower() 
                    && u.IsActive == true 
                    && u.IsDeleted == false);
        }

        public async Task<User?> GetAdminByEmailAsync(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;

            // Same match as GetUserByEmailAsync, but only the roles Admin, ScmAdmin and
            // MarketingAdmin qualify, compared as exact strings.
            return await _context.Users
                .FirstOrDefaultAsync(u => u.Email.ToLower() == email.ToLower() 
                    && (u.UserRole == "Admin" || u.UserRole == "ScmAdmin" || u.UserRole == "MarketingAdmin")
                    && u.IsActive == true 
                    && u.IsDeleted == false);
        }

        public async Task<bool> EmailExistsAsync(string email, Guid? excludeUserId = null)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            // Inactive users still count as taken, since only IsDeleted is checked.
            var query = _context.Users.Where(u => u.Email.ToLower() == email.ToLower() && u.IsDeleted == false);

            // Passing a user's own id lets an update keep its current email without it counting as
            // a clash.
            if (excludeUserId.HasValue)
                query = query.Where(u => u.UserId != excludeUserId.Value);

            return await query.AnyAsync();
        }

        public async Task<bool> MobileNumberExistsAsync(string mobileNumber, Guid? excludeUserId = null)
        {
            if (string.IsNullOrWhiteSpace(mobileNumber))
                return false;

            // The number must match exactly, so differently formatted numbers do not match.
            var query = _context.Users.Where(u => u.MobileNumber == mobileNumber && u.IsDeleted == false);

            if (excludeUserId.HasValue)
                query = query.Where(u => u.UserId != excludeUserId.Value);

            return await query.AnyAsync();
        }

        public async Task<User?> GetUserByMobileAsync(string mobileNumber)
        {
            if (string.IsNullOrWhiteSpace(mobileNumber))
                return null;

            return await _context.Users
                .FirstOrDefaultAsync(u => u.MobileNumber == mobileNumber 
                    && u.IsActive == true 
                    && u.IsDeleted == false);
        }

        public async Task<IEnumerable<User>> GetUsersByRoleAsync(string role)
        {
            if (string.IsNullOrWhiteSpace(role))
                return Enumerable.Empty<User>();

            return await _context.Users
                .Where(u => u.UserRole == role && u.IsDeleted == false)
                .OrderByDescending(u => u.CreatedAt)
                .ToListAsync();
        }

        public async Task<IEnumerable<User>> GetPendingApprovalUsersAsync()
        {
            // Oldest requests come first, and users with the Admin role are left out.
            return await _context.Users
                .Where(u => u.ApprovalStatus == 0 && u.IsDeleted == false && u.UserRole != "Admin")
                .OrderBy(u => u.CreatedAt)
                .ToListAsync();
        }

        public async Task<IEnumerable<string>> GetReportingEmpCodesByMobileAsync(string mobileNumber)
        {
            // Only null or empty is rejected here, so a whitespace-only number still runs the
            // query.
            if (string.IsNullOrEmpty(mobileNumber)) return Enumerable.Empty<string>();

            // A number found in any of the four mobile columns selects that row, and each non-null
            // TmEmpCode is returned once.
            return await _context.FieldMasters
                .Where(fm => fm.TmMobNo == mobileNumber || fm.RmMobNo == mobileNumber || fm.ZmMobNo == mobileNumber || fm.BuMobNo == mobileNumber)
                .Select(fm => fm.TmEmpCode)
                .Where(code => code != null)
                .Distinct()
                .Select(code => code!)
                .ToListAsync();
        }

        public async Task<(IEnumerable<User> Users, int TotalCount)> GetPaginatedUsersByRolesAsync(IEnumerable<string> roles, int page, int pageSize, string? searchTerm = null)
        {
            var query = _context.Users
                .Where(u => roles.Contains(u.UserRole) && u.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                // The term is lowercased once and compared against lowercased columns, giving a
                // case-insensitive substring match on any of four fields.
                var lowerSearch = searchTerm.ToLower();
                query = query.Where(u => 
                    (u.FullName != null && u.FullName.ToLower().Contains(lowerSearch)) ||
                    (u.Email != null && u.Email.ToLower().Contains(lowerSearch)) ||
                    (u.MobileNumber != null && u.MobileNumber.ToLower().Contains(lowerSearch)) ||
                    (u.EmpCode != null && u.EmpCode.ToLower().Contains(lowerSearch)));
            }

            // Counting before Skip and Take gives the total over all pages; for example page 3
            // with pageSize 20 skips 40 rows and returns up to 20, newest first.
            var totalCount = await query.CountAsync();
            var users = await query
                .OrderByDescending(u => u.CreatedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync();

            return (users, totalCount);
        }
    }
}
