/*
 * A delivery address owned by one user. IsDefault marks the user's default address, and IsDeleted
 * hides the address from ProfileRepository's lookups.
 */
namespace DorveLia_Models.Entities
{
    public class ShippingAddress
    {
        public Guid ShippingAddressId { get; set; }
        public Guid UserId { get; set; }
        public string AddressLine { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string? Pincode { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
    }
}
