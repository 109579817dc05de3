/*
 * Declares user lookup by mobile number plus storing, checking and clearing a one-time code with
 * its expiry, and a save call returning an int count.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using System;
using System.Threading.Tasks;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface IAuthRepository
    {
        Task<User> GetUserByMobileAsync(string mobileNumber);
        Task<bool> UpdateOtpAsync(Guid userId, string otpCode, DateTime expiresAt);
        Task<User> VerifyOtpAsync(string mobileNumber, string otpCode);
        Task<bool> ClearOtpAsync(Guid userId);
        Task<int> SaveChangesAsync();
    }
}
