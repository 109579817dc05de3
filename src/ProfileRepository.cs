/*
 * Reads and edits a user's profile fields and shipping addresses. Profile updates load the user by
 * key, overwrite the chosen fields, set UpdatedAt and report whether a row was saved. Updating an
 * address and the two-argument delete first confirm through GetShippingAddressByIdAsync that the
 * address belongs to the user. Soft deletes and default switching go to a
 * ShippingAddressRepository, and the email check to a UserRepository; both are built over the same
 * context.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    /// <summary>
    /// A user's profile and addresses; the default-address rules are ShippingAddressRepository's,
    /// and an address id with a user id reaches only that user's address.
    /// </summary>
    public class ProfileRepository : IProfileRepository
    {
        private readonly ApplicationDbContext _context;
        private readonly ShippingAddressRepository _addresses;
        private readonly UserRepository _users;

        public ProfileRepository(ApplicationDbContext context)
        {
            _context = context;
            _addresses = new ShippingAddressRepository(context);
            _users = new UserRepository(context);
        }

        public async Task<User?> GetUserProfileByIdAsync(Guid userId)
        {
            // Soft-deleted users come back as null here. The update methods below load with
            // FindAsync and do not check IsDeleted.
            return await _context.Users.FirstOrDefaultAsync(u => u.UserId == userId && !u.IsDeleted);
        }

        public async Task<bool> UpdatePersonalInfoAsync(Guid userId, string fullName, string email, string mobileNumber)
        {
            // FindAsync returns the tracked instance when the context already holds this user;
            // otherwise it queries the database.
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
                return false;

            user.FullName = fullName;
            user.Email = email;
            user.MobileNumber = mobileNumber;
            user.UpdatedAt = DateTime.UtcNow;

            // When every value already equals the stored one, EF finds no change and saves
            // nothing, so this returns false even though the user exists.
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<bool> UpdateCompanyInfoAsync(Guid userId, string companyName, string drugLicenseNumber, string cinNumber, string billingStreet, string billingCity, string billingState, string billingPincode)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
                return false;

            user.CompanyName = companyName;
            user.DrugLicenseNumber = drugLicenseNumber;
            user.CinNumber = cinNumber;
            user.BillingStreet = billingStreet;
            user.BillingCity = billingCity;
            user.BillingState = billingState;
            user.BillingPincode = billingPincode;
            user.UpdatedAt = DateTime.UtcNow;

            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<List<ShippingAddress>> GetUserShippingAddressesAsync(Guid userId)
        {
            // The result is materialised into a List to match the return type.
            return (await _addresses.GetByUserIdAsync(userId)).ToList();
        }

        public async Task<ShippingAddress?> GetShippingAddressByIdAsync(Guid addressId, Guid userId)
        {
            // The address must belong to userId and must not be soft-deleted; an address of
            // another user gives null.
            return await _context.ShippingAddresses
                .FirstOrDefaultAsync(a => a.ShippingAddressId == addressId && a.UserId == userId && !a.IsDeleted);
        }

        /// <summary>
        /// An address added as default takes the default from the user's others.
        /// </summary>
        public async Task<ShippingAddress> AddShippingAddressAsync(ShippingAddress address)
        {
            // The address is saved first, so the row exists when SetDefaultAddressAsync runs; the
            // default switch then happens in a second save.
            _context.ShippingAddresses.Add(address);
            await _context.SaveChangesAsync();

            if (address.IsDefault)
                await _addresses.SetDefaultAddressAsync(address.ShippingAddressId, address.UserId);

            return address;
        }

        /// <summary>
        /// Writes the given values over the owner's stored address; false when the address is not
        /// address.UserId's.
        /// </summary>
        public async Task<bool> UpdateShippingAddressAsync(ShippingAddress address)
        {
            // This lookup is also the ownership check: an id that belongs to another user stops
            // the update here.
            var stored = await GetShippingAddressByIdAsync(address.ShippingAddressId, address.UserId);
            if (stored == null)
                return false;

            // SetValues copies each scalar property of the given object, IsDefault and IsDeleted
            // included, onto the tracked row, and only the values that differ are marked as
            // modified.
            _context.Entry(stored).CurrentValues.SetValues(address);
            await _context.SaveChangesAsync();

            // When IsDefault is false, only this address's flag is written, and the user's other
            // addresses keep their flags.
            if (address.IsDefault)
                await _addresses.SetDefaultAddressAsync(address.ShippingAddressId, address.UserId);

            return true;
        }

        public async Task<bool> DeleteShippingAddressAsync(Guid addressId, Guid userId)
        {
            // Ownership is checked before the soft delete is handed on.
            if (await GetShippingAddressByIdAsync(addressId, userId) == null)
                return false;

            return await _addresses.SoftDeleteAsync(addressId);
        }

        public async Task<bool> DeleteShippingAddressAsync(Guid addressId)
        {
            // This overload passes the id straight to the soft delete, with no user id to check
            // against.
            return await _addresses.SoftDeleteAsync(addressId);
        }

        public async Task<bool> SetDefaultAddressAsync(Guid addressId, Guid userId)
        {
            return await _addresses.SetDefaultAddressAsync(addressId, userId);
        }

        public async Task<ShippingAddress?> GetDefaultAddressAsync(Guid userId)
        {
            return await _addresses.GetDefaultAddressAsync(userId);
        }

        public async Task<bool> EmailExistsForOtherUserAsync(string email, Guid userId)
        {
            // The user's own id is passed as the id to exclude.
            return await _users.EmailExistsAsync(email, userId);
        }

        /// <summary>
        /// Copies the address onto the user's own address fields; false for an unknown user.
        /// </summary>
        public async Task<bool> SyncUserTableWithDefaultAddressAsync(Guid userId, ShippingAddress defaultAddress)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
                return false;

            // Only the line, city, state and pincode are copied. Whether defaultAddress belongs to
            // this user or is marked default is not checked.
            user.Address = defaultAddress.AddressLine;
            user.City = defaultAddress.City;
            user.State = defaultAddress.State;
            user.Pincode = defaultAddress.Pincode;
            user.UpdatedAt = DateTime.UtcNow;

            return await _context.SaveChangesAsync() > 0;
        }
    }
}
