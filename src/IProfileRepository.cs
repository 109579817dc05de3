/*
 * Declares profile reads and edits for one user: personal fields, company and billing fields,
 * shipping address management with a default address, and an email check against other users.
 * Unlike most repositories here, it does not extend IRepository.
 */
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface IProfileRepository
    {
        Task<User> GetUserProfileByIdAsync(Guid userId);
        Task<bool> UpdatePersonalInfoAsync(Guid userId, string fullName, string email, string mobileNumber);
        Task<bool> UpdateCompanyInfoAsync(Guid userId, string companyName, string drugLicenseNumber, string cinNumber, string billingStreet, string billingCity, string billingState, string billingPincode);

        // Shipping Address operations
        Task<List<ShippingAddress>> GetUserShippingAddressesAsync(Guid userId);
        /// <summary>
        /// The lookup takes the user id as well as the address id and returns a nullable address.
        /// </summary>
        Task<ShippingAddress?> GetShippingAddressByIdAsync(Guid addressId, Guid userId);
        Task<ShippingAddress> AddShippingAddressAsync(ShippingAddress address);
        Task<bool> UpdateShippingAddressAsync(ShippingAddress address);
        Task<bool> DeleteShippingAddressAsync(Guid addressId, Guid userId);
        /// <summary>
        /// This overload deletes by address id alone, unlike the one above, which also takes the
        /// owner's id.
        /// </summary>
        Task<bool> DeleteShippingAddressAsync(Guid addressId);
        Task<bool> SetDefaultAddressAsync(Guid addressId, Guid userId);
        Task<ShippingAddress?> GetDefaultAddressAsync(Guid userId);

        // Change Email operations
        Task<bool> EmailExistsForOtherUserAsync(string email, Guid userId);

        // Sync Users table with ShippingAddresses default address
        Task<bool> SyncUserTableWithDefaultAddressAsync(Guid userId, ShippingAddress defaultAddress);
    }
}
