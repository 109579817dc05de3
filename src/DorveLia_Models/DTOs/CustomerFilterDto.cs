namespace DorveLia_Models.DTOs
{
    public class CustomerFilterDto
    {
        /// <summary>
        /// Matched without case against name, mobile number and email.
        /// </summary>
        public string? SearchTerm { get; set; }
        public string? UserRole { get; set; }
        public string? CustomerType { get; set; }
        public Guid? SalesExecutiveId { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }
}
