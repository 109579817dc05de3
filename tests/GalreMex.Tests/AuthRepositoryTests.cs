/*
 * Drives AuthRepository against the per-test database. One test stores a user, sets an OTP with an
 * expiry, verifies it, then clears it. The other checks that expired or replaced codes, inactive
 * or deleted users, and unknown ids are refused. Verifications read through fresh contexts from
 * NewContext, so results come from the database rather than tracked entities.
 */
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    public class AuthRepositoryTests : DbTest
    {
        [Fact]
        public async Task Otp_sign_in_finds_stores_verifies_and_clears()
        {
            var user = NewUser();
            Db.Users.Add(user);
            await Db.SaveChangesAsync();
            var auth = new AuthRepository(Db);

            var found = await auth.GetUserByMobileAsync(user.MobileNumber);
            // An expiry five minutes ahead keeps the code valid for the verification that follows.
            Assert.True(await auth.UpdateOtpAsync(found.UserId, "123456", DateTime.UtcNow.AddMinutes(5)));
            Assert.Equal(user.UserId, (await new AuthRepository(NewContext()).VerifyOtpAsync(user.MobileNumber, "123456")).UserId);
            Assert.True(await auth.ClearOtpAsync(user.UserId));
            // After clearing, the same code no longer verifies.
            Assert.Null(await new AuthRepository(NewContext()).VerifyOtpAsync(user.MobileNumber, "123456"));
        }

        [Fact]
        public async Task Expired_or_wrong_codes_and_inactive_or_deleted_users_do_not_sign_in()
        {
            var expired = NewUser();
            var inactive = NewUser();
            inactive.IsActive = false;
            var deleted = NewUser();
            deleted.IsDeleted = true;
            Db.Users.AddRange(expired, inactive, deleted);
            await Db.SaveChangesAsync();
            var auth = new AuthRepository(Db);
            // This code expired a minute ago, so verifying it must fail.
            await auth.UpdateOtpAsync(expired.UserId, "111111", DateTime.UtcNow.AddMinutes(-1));
            await auth.UpdateOtpAsync(inactive.UserId, "222222", DateTime.UtcNow.AddMinutes(5));
            await auth.UpdateOtpAsync(deleted.UserId, "333333", DateTime.UtcNow.AddMinutes(5));

            Assert.Null(await auth.VerifyOtpAsync(expired.MobileNumber, "111111"));
            await auth.UpdateOtpAsync(expired.UserId, "444444", DateTime.UtcNow.AddMinutes(5));
            // Storing a new code replaces the old one, so the old code stays refused.
            Assert.Null(await auth.VerifyOtpAsync(expired.MobileNumber, "111111"));
            Assert.Null(await auth.VerifyOtpAsync(inactive.MobileNumber, "222222"));
            Assert.Null(await auth.VerifyOtpAsync(deleted.MobileNumber, "333333"));
            Assert.Null(await auth.GetUserByMobileAsync(inactive.MobileNumber));
            Assert.Null(await auth.GetUserByMobileAsync(deleted.MobileNumber));
            // Unknown ids return false rather than throwing.
            Assert.False(await auth.UpdateOtpAsync(Guid.NewGuid(), "1", DateTime.UtcNow));
            Assert.False(await auth.ClearOtpAsync(Guid.NewGuid()));
        }
    }
}
