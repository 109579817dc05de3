/*
 * Extends the generic User repository with lookups by email, admin email or mobile, uniqueness
 * checks that can exclude one user, role and pending-approval lists, and reporting emp codes
 * fetched by mobile number.
 */
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface IUserRepository : IRepository<User>
    {
        Task<User?> GetUserByEmailAsync(string email);
        Task<User?> GetAdminByEmailAsync(string email);
        Task<bool> EmailExistsAsync(string email, Guid? excludeUserId = null);
        Task<User?> GetUserByMobileAsync(string mobileNumber);
        Task<bool> MobileNumberExistsAsync(string mobileNumber, Guid? excludeUserId = null);
        Task<IEnumerable<User>> GetUsersByRoleAsync(string role);
        Task<IEnumerable<User>> GetPendingApprovalUsersAsync();
        Task<IEnumerable<string>> GetReportingEmpCodesByMobileAsync(string mobileNumber);
        /// <summary>
        /// Pages over users whose role is in the given set; page and pageSize select the slice,
        /// searchTerm is optional, and TotalCount comes back beside the page of users.
        /// </summary>
        Task<(IEnumerable<User> Users, int TotalCount)> GetPaginatedUsersByRolesAsync(IEnumerable<string> roles, int page, int pageSize, string? searchTerm = null);
    }
}
