/*
 * Reads and writes one-time codes on user rows through an Entity Framework Core context.
 * GetUserByMobileAsync finds an active, undeleted user by mobile number. UpdateOtpAsync stores a
 * code with its expiry on that user's row, and VerifyOtpAsync later matches number, code and
 * unexpired time in one query. ClearOtpAsync nulls both fields afterwards.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class AuthRepository : IAuthRepository
    {
        private readonly ApplicationDbContext _context;

        public AuthRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<User?> GetUserByMobileAsync(string mobileNumber)
        {
            // Returns null when no active, undeleted user has the number.
            return await _context.Users
                .FirstOrDefaultAsync(u => u.MobileNumber == mobileNumber && u.IsActive && !u.IsDeleted);
        }

        public async Task<bool> UpdateOtpAsync(Guid userId, string otpCode, DateTime expiresAt)
        {
            // FindAsync searches by primary key and checks already tracked entities before
            // querying; an unknown id returns false.
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
                return false;

            user.OtpCode = otpCode;
            user.OtpExpiresAt = expiresAt;
            user.UpdatedAt = DateTime.UtcNow;

            // Success means at least one row was written.
            return await SaveChangesAsync() > 0;
        }

        public async Task<User?> VerifyOtpAsync(string mobileNumber, string otpCode)
        {
            // Expiry is compared against UTC, so expiresAt given to UpdateOtpAsync must be UTC.
            // For example, a code expiring at 10:00 UTC fails from 10:00 on, and a null expiry
            // never matches.
            return await _context.Users
                .FirstOrDefaultAsync(u => 
                    u.MobileNumber == mobileNumber && 
                    u.OtpCode == otpCode &&
                    u.OtpExpiresAt != null &&
                    u.OtpExpiresAt > DateTime.UtcNow &&
                    u.IsActive && 
                    !u.IsDeleted);
        }

        public async Task<bool> ClearOtpAsync(Guid userId)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
                return false;

            // With the code null, VerifyOtpAsync can no longer match this row.
            user.OtpCode = null;
            user.OtpExpiresAt = null;
            user.UpdatedAt = DateTime.UtcNow;

            return await SaveChangesAsync() > 0;
        }

        public async Task<int> SaveChangesAsync()
        {
            return await _context.SaveChangesAsync();
        }
    }
}
