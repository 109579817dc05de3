/*
 * Extends the generic User repository with customer queries: lookups by email or mobile, filters
 * by role and type, listings carrying order statistics, an approve-or-reject workflow and an order
 * confirmation code check. Several listings take an optional sales executive id that narrows their
 * results.
 */
using DorveLia_Models.Entities;
using DorveLia_Models.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalreMex.Repositories
{
    public interface ICustomerRepository : IRepository<User>
    {
        Task<User?> GetByEmailAsync(string email);
        Task<User?> GetByMobileNumberAsync(string mobileNumber);
        Task<IEnumerable<User>> GetActiveCustomersAsync();
        Task<IEnumerable<User>> GetCustomersByRoleAsync(string userRole);
        Task<IEnumerable<User>> GetCustomersByTypeAsync(string customerType);
        /// <summary>
        /// The optional excludeUserId names one user to leave out of the check, and the mobile
        /// check below takes the same parameter.
        /// </summary>
        Task<bool> EmailExistsAsync(string email, Guid? excludeUserId = null);
        Task<bool> MobileNumberExistsAsync(string mobileNumber, Guid? excludeUserId = null);
        Task<IEnumerable<CustomerListDto>> GetCustomersWithOrderStatsAsync();
        Task<IEnumerable<CustomerListDto>> GetCustomersByRoleWithOrderStatsAsync(string userRole, Guid? salesExecutiveId = null);
        Task<IEnumerable<CustomerListDto>> GetCustomersByTypeWithOrderStatsAsync(string customerType);
        Task<IEnumerable<CustomerListDto>> GetPendingApprovalsAsync(Guid? salesExecutiveId = null);
        Task<bool> ApproveCustomerAsync(Guid userId, Guid actionBy, string division);
        /// <summary>
        /// Approval takes a division string, while rejection takes remarks instead; both record who
        /// acted.
        /// </summary>
        Task<bool> RejectCustomerAsync(Guid userId, Guid actionBy, string remarks);
        Task<IEnumerable<User>> GetApprovedDoctorsAsync();
        Task<IEnumerable<User>> GetDoctorsBySalesExecutiveAsync(Guid salesExecutiveId);
        Task<User?> GetUserByIdAsync(Guid userId);
        /// <summary>
        /// The update stores a code, an expiry and a token; verification takes the same user id,
        /// code and token and returns a validity flag with a User that may be null.
        /// </summary>
        Task<bool> UpdateOtpForOrderAsync(Guid userId, string otpCode, DateTime expiresAt, Guid verificationToken);
        Task<(bool IsValid, User? User)> VerifyOtpForOrderAsync(Guid userId, string otpCode, Guid verificationToken);
        /// <summary>
        /// Returns a single page wrapped in PaginatedResultDto, with every criterion carried by the
        /// filter DTO.
        /// </summary>
        Task<PaginatedResultDto<CustomerListDto>> GetPaginatedCustomersAsync(CustomerFilterDto filter);
    }
}
