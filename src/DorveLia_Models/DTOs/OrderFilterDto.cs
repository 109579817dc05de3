/*
 * A single set of optional criteria shared by several order lists: free-text search, location,
 * several pairs of date bounds, status strings, master-data codes, sorting and paging. Nearly
 * every criterion is nullable, so an unset field means the list is not narrowed by it. The
 * exceptions are PageNumber and PageSize, which default to the first page of ten rows, and
 * setOrderDate, which defaults to false.
 */
namespace DorveLia_Models.DTOs
{
    /// <summary>
    /// Filters, sorting and paging for the order lists; each list reads the fields it knows.
    /// </summary>
    public class OrderFilterDto
    {
        public string? SearchTerm { get; set; }
        public string? State { get; set; }
        public string? City { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? Month { get; set; }
        /// <summary>
        /// These four bounds match the four properties of DateRangeFilter.
        /// </summary>
        public DateTime? OrderDateStart { get; set; }
        public DateTime? OrderDateEnd { get; set; }
        public DateTime? DeliveryDateStart { get; set; }
        public DateTime? DeliveryDateEnd { get; set; }
        public Guid? CustomerId { get; set; }
        /// <summary>
        /// The three status filters hold the same strings that Order stores in OrderStatus,
        /// ApprovalStatus and PaymentStatus.
        /// </summary>
        public string? OrderStatus { get; set; }
        public string? ApprovalStatus { get; set; }
        public string? PaymentStatus { get; set; }
        public string? SortColumn { get; set; }
        public string? SortDirection { get; set; }
        /// <summary>
        /// The paging defaults are the same as CustomerFilterDto's.
        /// </summary>
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;

        public string? OrderNo { get; set; }
        public DateTime? OrderDate { get; set; }
        public string? DealerCode { get; set; }
        public string? CustomerCode { get; set; }
        public string? OrderBy { get; set; }
        public string? BrandCode { get; set; }
        public string? LineType { get; set; }
        public string? BillType { get; set; }
        public string? Division { get; set; }
        /// <summary>
        /// PriceZoneId is a Guid key, while the neighbouring zone and TSE filters are string codes.
        /// </summary>
        public Guid? PriceZoneId { get; set; }
        public string? ZoneCode { get; set; }
        public string? TseCode { get; set; }
        public string? Industry { get; set; }
        public string? OrderCategory { get; set; }
        public string? Platform { get; set; }
        public string? MarketingPerson { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// These fields filter by names and text rather than by ids.
        /// </summary>
        public string? CustomerName { get; set; }
        public string? SalesExecutiveName { get; set; }
        public string? Location { get; set; }
        public string? OrderNumber { get; set; }
        public string? AreaName { get; set; }
        public string? ProductName { get; set; }
        /// <summary>
        /// FromDate and ToDate bound the executive's lists only when this is set.
        /// </summary>
        public bool setOrderDate { get; set; }
        public string? Status { get; set; }
        public string? SortBy { get; set; }
    }
}
