/*
 * Checks the UserRepository lookups against rows seeded through Db: email, mobile and role lookup,
 * the roles accepted for admin sign-in, and taken-email and taken-mobile checks. It also covers
 * the pending-approval list, reporting employee codes drawn from field master rows, and paged
 * search.
 */
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    public class UserRepositoryTests : DbTest
    {
        [Fact]
        public async Task Users_are_found_by_email_mobile_and_role()
        {
            // NewUser() is expected to give the Doctor role, since the role lookup below must
            // return only this user, leaving out the deleted user and the SalesExecutive one.
            var doctor = NewUser();
            doctor.Email = "Asha@Example.com";
            var hidden = NewUser();
            hidden.IsDeleted = true;
            Db.Users.AddRange(doctor, hidden, NewUser("SalesExecutive"));
            await Db.SaveChangesAsync();
            var users = new UserRepository(NewContext());

            // Stored and queried emails differ only in case, so the lookup must ignore case.
            Assert.Equal(doctor.UserId, (await users.GetUserByEmailAsync("asha@EXAMPLE.com"))!.UserId);
            Assert.Equal(doctor.UserId, (await users.GetUserByMobileAsync(doctor.MobileNumber))!.UserId);
            Assert.Equal(doctor.UserId, Assert.Single(await users.GetUsersByRoleAsync("Doctor")).UserId);
        }

        [Fact]
        public async Task Admin_sign_in_takes_only_the_three_admin_roles()
        {
            var roles = new[] { "Admin", "ScmAdmin", "MarketingAdmin", "SuperAdmin", "Doctor" };
            var users = roles.Select(r => NewUser(r)).ToList();
            Db.Users.AddRange(users);
            await Db.SaveChangesAsync();
            var repository = new UserRepository(Db);

            var found = new List<bool>();
            foreach (var user in users)
                found.Add(await repository.GetAdminByEmailAsync(user.Email.ToUpper()) != null);
            // Expected in the order of the roles array: Admin, ScmAdmin and MarketingAdmin are
            // found and SuperAdmin and Doctor are not, even with upper-cased emails.
            Assert.Equal(new[] { true, true, true, false, false }, found);
        }

        [Fact]
        public async Task Taken_checks_leave_out_the_excluded_user_and_deleted_users()
        {
            var user = NewUser();
            var deleted = NewUser();
            deleted.IsDeleted = true;
            Db.Users.AddRange(user, deleted);
            await Db.SaveChangesAsync();
            var users = new UserRepository(Db);

            Assert.True(await users.EmailExistsAsync(user.Email.ToUpper()));
            // Passing the user's own id leaves that row out, so its own email is not counted as
            // taken, and a deleted user's email does not count either.
            Assert.False(await users.EmailExistsAsync(user.Email, user.UserId));
            Assert.False(await users.EmailExistsAsync(deleted.Email));
            Assert.True(await users.MobileNumberExistsAsync(user.MobileNumber));
            Assert.False(await users.MobileNumberExistsAsync(user.MobileNumber, user.UserId));
        }

        [Fact]
        public async Task Pending_approvals_leave_out_admins_and_approved_users()
        {
            var pending = NewUser();
            var approved = NewUser();
            // ApprovalStatus 1 marks the approved user, and the admin is left out by role.
            approved.ApprovalStatus = 1;
            Db.Users.AddRange(pending, approved, NewUser("Admin"));
            await Db.SaveChangesAsync();

            Assert.Equal(pending.UserId, Assert.Single(await new UserRepository(Db).GetPendingApprovalUsersAsync()).UserId);
        }

        [Fact]
        public async Task Reporting_codes_match_any_manager_column_distinct_without_nulls()
        {
            // Mobile 900 sits in the TmMobNo, RmMobNo, ZmMobNo and BuMobNo columns of different
            // rows. E3 appears twice, one row has a null code and the last row has another number.
            Db.FieldMasters.AddRange(
                new FieldMaster { FieldMasterId = Guid.NewGuid(), TmEmpCode = "E1", TmMobNo = "900" },
                new FieldMaster { FieldMasterId = Guid.NewGuid(), TmEmpCode = "E2", RmMobNo = "900" },
                new FieldMaster { FieldMasterId = Guid.NewGuid(), TmEmpCode = "E3", ZmMobNo = "900" },
                new FieldMaster { FieldMasterId = Guid.NewGuid(), TmEmpCode = "E3", BuMobNo = "900" },
                new FieldMaster { FieldMasterId = Guid.NewGuid(), TmEmpCode = null, BuMobNo = "900" },
                new FieldMaster { FieldMasterId = Guid.NewGuid(), TmEmpCode = "E9", TmMobNo = "901" });
            await Db.SaveChangesAsync();

            var codes = await new UserRepository(Db).GetReportingEmpCodesByMobileAsync("900");

            // Sorting makes the check independent of returned order. The duplicate E3 collapses,
            // the null code is dropped and the 901 row is not matched.
            Assert.Equal(new[] { "E1", "E2", "E3" }, codes.OrderBy(c => c));
        }

        [Fact]
        public async Task Paged_users_count_all_matches_and_search_four_fields()
        {
            var users = Enumerable.Range(0, 5).Select(i =>
            {
                var user = NewUser(i < 4 ? "Doctor" : "Admin");
                // CreatedAt falls by a minute per index, so users[0] is newest; users[4] is an
                // Admin outside the Doctor filter.
                user.CreatedAt = DateTime.UtcNow.AddMinutes(-i);
                return user;
            }).ToList();
            users[0].FullName = "Meera Rao";
            users[1].EmpCode = "EMP-77";
            users[2].Email = "meera@clinic.in";
            Db.Users.AddRange(users);
            await Db.SaveChangesAsync();
            var repository = new UserRepository(Db);

            var first = await repository.GetPaginatedUsersByRolesAsync(new[] { "Doctor" }, 1, 3);
            var second = await repository.GetPaginatedUsersByRolesAsync(new[] { "Doctor" }, 2, 3);
            // TotalCount counts all four Doctors, not the page; page 1 of size 3 holds users 0, 1,
            // 2 newest first, and page 2 only users[3].
            Assert.Equal(4, first.TotalCount);
            Assert.Equal(users.Take(3).Select(u => u.UserId), first.Users.Select(u => u.UserId));
            Assert.Equal(users[3].UserId, Assert.Single(second.Users).UserId);

            // MEERA matches users[0]'s name and users[2]'s email regardless of case, emp-7 matches
            // part of EMP-77, and the mobile number finds users[3].
            Assert.Equal(2, (await repository.GetPaginatedUsersByRolesAsync(new[] { "Doctor" }, 1, 10, "MEERA")).TotalCount);
            Assert.Equal(users[1].UserId, Assert.Single((await repository.GetPaginatedUsersByRolesAsync(new[] { "Doctor" }, 1, 10, "emp-7")).Users).UserId);
            Assert.Equal(users[3].UserId, Assert.Single((await repository.GetPaginatedUsersByRolesAsync(new[] { "Doctor" }, 1, 10, users[3].MobileNumber)).Users).UserId);
        }
    }
}
