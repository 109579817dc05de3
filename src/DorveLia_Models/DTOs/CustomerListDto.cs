/*
 * One customer row of a list: identity and approval fields from User, together with order figures
 * filled in by CustomerRepository.
 */
namespace DorveLia_Models.DTOs
{
    /// <summary>
    /// A customer with the figures of their non-deleted, non-rejected orders.
    /// </summary>
    public class CustomerListDto
    {
        public Guid UserId { get; set; }
        public string? FullName { get; set; }
        public string MobileNumber { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string UserRole { get; set; } = string.Empty;
        public string? CustomerType { get; set; }
        /// <summary>
        /// This is the same integer code as User.ApprovalStatus.
        /// </summary>
        public int ApprovalStatus { get; set; }
        public int OrderCount { get; set; }
        /// <summary>
        /// It is 0 when the customer has no counted orders.
        /// </summary>
        public decimal TotalOrderValue { get; set; }
        /// <summary>
        /// It is null when the customer has no counted orders.
        /// </summary>
        public DateTime? LastOrderDate { get; set; }
    }
}
