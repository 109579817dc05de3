using DorveLia_Models.Entities;
using DorveLia_Models.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalreMex.Repositories
{
    /// <summary>
    /// Order queries plus approval, payment and delivery state changes.
    /// </summary>
    public interface IOrderRepository : IRepository<Order>
    {
        Task<Order?> GetByOrderNumberAsync(string orderNumber);
        Task<Order?> GetOrderWithDetailsAsync(Guid orderId);
        Task<IEnumerable<Order>> GetOrdersByUserIdAsync(Guid userId);
        Task<IEnumerable<Order>> GetOrdersByStatusAsync(string orderStatus);
        Task<IEnumerable<Order>> GetOrdersByApprovalStatusAsync(string approvalStatus);
        Task<IEnumerable<Order>> GetPendingApprovalOrdersAsync(Guid? salesExecutiveId = null);
        /// <summary>
        /// Pending approvals older than daysOld days, optionally limited to one sales executive.
        /// </summary>
        Task<IEnumerable<Order>> GetOldPendingApprovalOrdersAsync(int daysOld, Guid? salesExecutiveId = null);
        Task<IEnumerable<Order>> GetOrdersByPaymentStatusAsync(string paymentStatus);
        Task<bool> UpdateOrderStatusAsync(Guid orderId, string orderStatus);
        /// <summary>
        /// paymentId and paymentDate are optional so a status can change before a payment is
        /// recorded.
        /// </summary>
        Task<bool> UpdatePaymentStatusAsync(Guid orderId, string paymentStatus, string? paymentId = null, DateTime? paymentDate = null);
        Task<bool> ApproveOrderAsync(Guid orderId, Guid approvedBy);
        Task<bool> RejectOrderAsync(Guid orderId, Guid rejectedBy, string rejectionReason);
        /// <summary>
        /// Builds the next order number; divisionCode is optional.
        /// </summary>
        Task<string> GenerateOrderNumberAsync(string? divisionCode = null);
        Task<IEnumerable<Order>> GetAllOrdersExcludingRejectedAsync(Guid? salesExecutiveId = null, OrderFilterDto? filter = null);
        /// <summary>
        /// Returns one page together with totals for the whole filtered set, so counts do not
        /// depend on page size.
        /// </summary>
        Task<(IEnumerable<Order> Orders, int TotalCount, int PendingApprovalCount, decimal TotalValue, int ApprovedCount, int RejectedCount, int TotalInvoices)> GetPaginatedOrdersAsync(Guid? salesExecutiveId = null, OrderFilterDto? filter = null);
        /// <summary>
        /// Nested tuple groups gross sales, returns and the region list behind the headline
        /// figures.
        /// </summary>
        Task<(int TotalOrders, int NewOrders, int ApprovedOrders, int DoctorsMapped, int NewDoctors, decimal NetSalesValue, decimal OutstandingPayments, (decimal GrossSalesValue, int GrossSalesCount, int GrossSalesCases, decimal SalesReturnValue, int SalesReturnCount, IEnumerable<string> RegionList))> GetSalesDashboardStatsAsync(Guid salesExecutiveId, OrderFilterDto? filter = null);
        /// <summary>
        /// Dates bound the stats when given; the nested tuple carries inactivity counts for three
        /// and six months.
        /// </summary>
        Task<(int TotalInvoices, int TotalOrders, int FulfilledOrders, int OrdersInQueue, int OrdersUnderProcessing, int TotalDoctorsMapped, decimal OutstandingPayments, (decimal TotalBusiness, DateTime? LatestInvoiceDate, DateTime? LatestOrderDate, decimal PendingPaymentValue, string PendingPaymentPeriod, DateTime? AddedOn, int DeadCases, (int ThreeMonthsInactive, int SixMonthsInactive)))> GetDoctorDashboardStatsAsync(Guid doctorId, DateTime? startDate = null, DateTime? endDate = null);
        Task<bool> HasDoctorPlacedOrdersAsync(Guid doctorId);
        /// <summary>
        /// Batch lookup keyed by doctor id, to avoid one query per doctor.
        /// </summary>
        Task<Dictionary<Guid, bool>> GetDoctorsFirstOrderStatusesAsync(IEnumerable<Guid> doctorIds);
        Task<Dictionary<Guid, decimal>> GetDoctorsOutstandingPaymentsAsync(IEnumerable<Guid> doctorIds);
        Task<IEnumerable<string>> GetCitiesByStateForSalesExecutiveAsync(Guid salesExecutiveId, string state);
        /// <summary>
        /// excludeOrderId lets the order being handled be left out of the check.
        /// </summary>
        Task<bool> HasPendingPaymentsAsync(Guid userId, Guid? excludeOrderId = null);
        /// <summary>
        /// Sets order status together with the LR number and an optional delivery date.
        /// </summary>
        Task<bool> UpdateDeliveryStatusAsync(Guid orderId, string orderStatus, string lrNumber, DateTime? deliveryDate);
    }
}
