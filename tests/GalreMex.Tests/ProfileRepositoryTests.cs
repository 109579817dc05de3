/*
 * Checks ProfileRepository, ShippingAddressRepository and StateRepository against two seeded
 * users. Writes go through a repository on the test context, and reads often go through a new one
 * on NewContext, so those checks see stored values. The tests update personal and company details
 * and manage a user's shipping addresses, which may have only one default at a time. They also
 * copy the default address onto the user row, check that another user's addresses cannot be
 * touched, and list states by name.
 */
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    /// <summary>
    /// Profile, shipping addresses and states (J4-J6).
    /// </summary>
    public class ProfileRepositoryTests : DbTest
    {
        /// <summary>
        /// The neighbour is a second user whose email and addresses must stay apart from _user's.
        /// </summary>
        private readonly User _user = NewUser();
        private readonly User _neighbour = NewUser();

        public ProfileRepositoryTests()
        {
            Db.Users.AddRange(_user, _neighbour);
            Db.SaveChanges();
        }

        /// <summary>
        /// Every address shares the street, state and pincode; only the owner, city and default
        /// flag vary.
        /// </summary>
        private ShippingAddress Address(User owner, string city, bool isDefault = false) => new()
        {
            ShippingAddressId = Guid.NewGuid(), UserId = owner.UserId, AddressLine = "1 Main Road", City = city,
            State = "Kerala", Pincode = "682001", IsDefault = isDefault, IsActive = true
        };

        [Fact]
        public async Task A_profile_and_its_addresses_are_read_changed_and_synced()
        {
            var profile = new ProfileRepository(Db);
            // Updates return true for a known user and false for an unknown id.
            Assert.True(await profile.UpdatePersonalInfoAsync(_user.UserId, "Anil Menon", "anil@clinic.in", "9800000001"));
            Assert.True(await profile.UpdateCompanyInfoAsync(_user.UserId, "Menon Clinic", "DL-1", "CIN-1", "2 Beach Rd", "Kochi", "Kerala", "682002"));
            Assert.False(await profile.UpdatePersonalInfoAsync(Guid.NewGuid(), "x", "x", "x"));
            Assert.False(await profile.UpdateCompanyInfoAsync(Guid.NewGuid(), "x", "x", "x", "x", "x", "x", "x"));
            var read = (await new ProfileRepository(NewContext()).GetUserProfileByIdAsync(_user.UserId))!;
            Assert.Equal(("Anil Menon", "anil@clinic.in", "9800000001", "Menon Clinic", "DL-1", "CIN-1"), (read.FullName, read.Email, read.MobileNumber, read.CompanyName, read.DrugLicenseNumber, read.CinNumber));
            // Company details are stored in the Billing fields.
            Assert.Equal(("2 Beach Rd", "Kochi", "Kerala", "682002"), (read.BillingStreet, read.BillingCity, read.BillingState, read.BillingPincode));
            // The neighbour's email counts as taken. _user's own email in a different letter case
            // is not reported as another user's.
            Assert.True(await profile.EmailExistsForOtherUserAsync(_neighbour.Email, _user.UserId));
            Assert.False(await profile.EmailExistsForOtherUserAsync("ANIL@clinic.in", _user.UserId));

            var home = await profile.AddShippingAddressAsync(Address(_user, "Kochi", isDefault: true));
            var work = await profile.AddShippingAddressAsync(Address(_user, "Thrissur"));
            work.City = "Kollam";
            // The new city for work is saved by the update call and read back through a new
            // context.
            Assert.True(await profile.UpdateShippingAddressAsync(work));
            Assert.Equal("Kollam", (await new ProfileRepository(NewContext()).GetShippingAddressByIdAsync(work.ShippingAddressId, _user.UserId))!.City);
            Assert.Equal(home.ShippingAddressId, (await profile.GetDefaultAddressAsync(_user.UserId))!.ShippingAddressId);
            // After work is deleted, only the default home address is left.
            Assert.True(await profile.DeleteShippingAddressAsync(work.ShippingAddressId, _user.UserId));
            Assert.Equal(home.ShippingAddressId, Assert.Single(await new ProfileRepository(NewContext()).GetUserShippingAddressesAsync(_user.UserId)).ShippingAddressId);

            // Syncing copies the default address into the user's own address fields, not into the
            // billing fields set earlier.
            Assert.True(await profile.SyncUserTableWithDefaultAddressAsync(_user.UserId, home));
            read = (await new ProfileRepository(NewContext()).GetUserProfileByIdAsync(_user.UserId))!;
            Assert.Equal(("1 Main Road", "Kochi", "Kerala", "682001"), (read.Address, read.City, read.State, read.Pincode));
        }

        [Fact]
        public async Task One_default_at_a_time_and_another_users_address_is_untouched()
        {
            var profile = new ProfileRepository(Db);
            var first = await profile.AddShippingAddressAsync(Address(_user, "Kochi", isDefault: true));
            // Adding a second default takes the flag from the first, so the newest default wins.
            var second = await profile.AddShippingAddressAsync(Address(_user, "Kollam", isDefault: true));
            var theirs = await profile.AddShippingAddressAsync(Address(_neighbour, "Munnar", isDefault: true));

            Assert.Equal(second.ShippingAddressId, (await profile.GetDefaultAddressAsync(_user.UserId))!.ShippingAddressId);
            // Making first the default again clears second's flag, as the new read below shows.
            Assert.True(await profile.SetDefaultAddressAsync(first.ShippingAddressId, _user.UserId));
            var addresses = new ShippingAddressRepository(NewContext());
            Assert.Equal(new[] { first.ShippingAddressId, second.ShippingAddressId }, (await addresses.GetByUserIdAsync(_user.UserId)).Select(a => a.ShippingAddressId));
            Assert.Equal(first.ShippingAddressId, (await addresses.GetDefaultAddressAsync(_user.UserId))!.ShippingAddressId);

            // Calls scoped to _user cannot change, read or delete the neighbour's address. An
            // address that was never saved cannot be updated.
            Assert.False(await profile.SetDefaultAddressAsync(theirs.ShippingAddressId, _user.UserId));
            Assert.Null(await profile.GetShippingAddressByIdAsync(theirs.ShippingAddressId, _user.UserId));
            Assert.False(await profile.DeleteShippingAddressAsync(theirs.ShippingAddressId, _user.UserId));
            Assert.False(await profile.UpdateShippingAddressAsync(Address(_user, "Elsewhere")));
            // The second repository refuses to make _user's address the neighbour's default.
            Assert.False(await addresses.SetDefaultAddressAsync(second.ShippingAddressId, _neighbour.UserId));
            Assert.Equal(theirs.ShippingAddressId, (await new ShippingAddressRepository(NewContext()).GetDefaultAddressAsync(_neighbour.UserId))!.ShippingAddressId);
            // Deleting without a user id removes the neighbour's address, which leaves the
            // neighbour with no default.
            Assert.True(await profile.DeleteShippingAddressAsync(theirs.ShippingAddressId));
            Assert.Null(await new ShippingAddressRepository(NewContext()).GetDefaultAddressAsync(_neighbour.UserId));
        }

        [Fact]
        public async Task States_come_sorted_by_name()
        {
            // The names are added out of alphabetical order, so the result shows the sort.
            Db.States.AddRange(new[] { "Kerala", "Assam", "Goa" }.Select(n => new State { StateId = Guid.NewGuid(), StateName = n }));
            await Db.SaveChangesAsync();

            Assert.Equal(new[] { "Assam", "Goa", "Kerala" }, (await new StateRepository(Db).GetAllStatesAsync()).Select(s => s.StateName));
        }
    }
}
