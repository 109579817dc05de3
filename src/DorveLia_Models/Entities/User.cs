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
        /// <summary>
        /// 0 while awaiting approval.
        /// </summary>
        public int ApprovalStatus { get; set; }
        public string? OtpCode { get; set; }
        public DateTime? OtpExpiresAt { get; set; }
        public Guid? CreatedBySalesExecutiveId { get; set; }
        public User? CreatedBySalesExecutive { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
