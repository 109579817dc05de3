namespace DorveLia_Models.Entities
{
    /// <summary>
    /// Any account: doctor, sales executive, manager or admin, told apart by UserRole.
    /// </summary>
    public class User
    {
        public Guid UserId { get; set; }
        public string? FullName { get; set; }
        public string FirstName { get; set; } = string.Empty;
        public string? LastName { get; set; }
        public string? Name { get; set; }
        public string? UserName { get; set; }
        public string Email { get; set; } = string.Empty;
        public string MobileNumber { get; set; } = string.Empty;
        public string UserRole { get; set; } = string.Empty;
        public string? UniqueId { get; set; }
        public string? EmpCode { get; set; }
        public string? State { get; set; }
        public string? Address { get; set; }
        public string? AreaName { get; set; }
        public string? City { get; set; }
        public string? Pincode { get; set; }
        public string? CustomerType { get; set; }
        public string? CompanyName { get; set; }
        public string? DrugLicenseNumber { get; set; }
        public string? CinNumber { get; set; }
        public string? BillingStreet { get; set; }
        public string? BillingCity { get; set; }
        public string? BillingState { get; set; }
        public string? BillingPincode { get; set; }
        /// <summary>
        /// 0 while awaiting approval, 1 approved, 2 rejected.
        /// </summary>
        public int ApprovalStatus { get; set; }
        /// <summary>
        /// Who approved or rejected the user, and when.
        /// </summary>
        public Guid? ActionBy { get; set; }
        public DateTime? ActionDate { get; set; }
        public string? Division { get; set; }
        public string? Remarks { get; set; }
        public string? OtpCode { get; set; }
        public DateTime? OtpExpiresAt { get; set; }
        /// <summary>
        /// The code that confirms an order, apart from the sign-in code, tied to one attempt by
        /// its token.
        /// </summary>
        public string? OrderOtpCode { get; set; }
        public DateTime? OrderOtpExpiresAt { get; set; }
        public Guid? OrderOtpVerificationToken { get; set; }
        public Guid? CreatedBySalesExecutiveId { get; set; }
        public User? CreatedBySalesExecutive { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
