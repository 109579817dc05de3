/*
 * One order: whom it is for and who placed it, three separate status strings, money amounts,
 * approval and delivery details, and many optional master-data codes. User is referenced in four
 * roles, through UserId, ApprovedBy, SalesExecutiveId and CustomerId, and ApplicationDbContext
 * maps each of them to its own foreign key. CustomerRepository counts an order toward a customer's
 * figures only while IsDeleted is false and ApprovalStatus is not "Rejected".
 */
namespace DorveLia_Models.Entities
{
    public class Order
    {
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; } = string.Empty;
        public Guid UserId { get; set; }
        public User User { get; set; } = null!;
        public Guid? ShippingAddressId { get; set; }
        public ShippingAddress? ShippingAddress { get; set; }
        public DateTime OrderDate { get; set; }
        /// <summary>
        /// The three statuses are free strings. The example sets all of them to "Pending" when the
        /// order is created, and CustomerRepository compares ApprovalStatus with "Rejected".
        /// </summary>
        public string OrderStatus { get; set; } = string.Empty;
        public string ApprovalStatus { get; set; } = string.Empty;
        public string PaymentStatus { get; set; } = string.Empty;
        public string? PaymentId { get; set; }
        public DateTime? PaymentDate { get; set; }
        /// <summary>
        /// TotalAmount is the value CustomerRepository adds up. A new order in the example starts
        /// with PendingAmount equal to TotalAmount and PaidAmount left at 0.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal PendingAmount { get; set; }
        public decimal FulfilledAmount { get; set; }
        /// <summary>
        /// ApprovedBy is the key behind ApprovedByUser.
        /// </summary>
        public Guid? ApprovedBy { get; set; }
        public User? ApprovedByUser { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public string? RejectionReason { get; set; }
        public string? LRNumber { get; set; }
        public DateTime? DeliveryDate { get; set; }
        /// <summary>
        /// The user who placed the order; the stock query matches it against users.userid.
        /// </summary>
        public Guid? OrderedBy { get; set; }
        /// <summary>
        /// The cart lines as a JSON array (ProductCode, BatchNo, Quantity, OrderBySelfCnf).
        /// </summary>
        public string? CartDetails { get; set; }
        public string? EmployeeId { get; set; }
        public Guid? SalesExecutiveId { get; set; }
        public User? SalesExecutive { get; set; }
        public Guid? CustomerId { get; set; }
        public User? Customer { get; set; }
        /// <summary>
        /// The list starts empty, so lines can be added without a null check; ApplicationDbContext
        /// links them through OrderDetail.OrderId.
        /// </summary>
        public ICollection<OrderDetail> OrderItems { get; set; } = new List<OrderDetail>();
        public string? Status { get; set; }
        public string? AgencyName { get; set; }
        public string? OrderNo { get; set; }
        public Guid? DealerId { get; set; }
        public Dealer? Dealer { get; set; }
        public string? DealerCode { get; set; }
        public Guid? PriceZoneId { get; set; }
        public PriceZone? PriceZone { get; set; }
        public Guid? ZoneId { get; set; }
        public Zone? Zone { get; set; }
        public string? ZoneCode { get; set; }
        public Guid? TseZoneId { get; set; }
        public TseZone? TseZone { get; set; }
        public string? TseCode { get; set; }
        public string? BrandCode { get; set; }
        public string? LineType { get; set; }
        public string? BillType { get; set; }
        public string? Division { get; set; }
        public string? Industry { get; set; }
        public string? OrderCategory { get; set; }
        public string? Platform { get; set; }
        public string? MarketingPerson { get; set; }
        public string? RedisApprovedBy { get; set; }
        public DateTime? RedisApprovedDateTime { get; set; }
        public int ReadinessPercentage { get; set; }
        public decimal TaxableAmount { get; set; }
        public int BackorderQuantity { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// CreatedAt is nullable here, unlike on User.
        /// </summary>
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
