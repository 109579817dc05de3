namespace GalreMex.Repositories
{
    /// <summary>
    /// Order-date and delivery-date bounds for OrderRepository.GetDashboardData.
    /// </summary>
    public class DateRangeFilter
    {
        public DateTime? OrderDateStart { get; set; }
        public DateTime? OrderDateEnd { get; set; }
        public DateTime? DeliveryDateStart { get; set; }
        public DateTime? DeliveryDateEnd { get; set; }
    }
}
