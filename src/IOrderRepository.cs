/*
 * Extends the generic Order repository with lookups, status, payment and delivery updates, an
 * approve-or-reject workflow, order number generation and aggregate figures for sales and doctor
 * dashboards. Many reads take an optional sales executive id and an OrderFilterDto, so one query
 * can serve an unscoped listing or a single executive's orders. Several results are tuples rather
 * than DTOs, and the dashboard tuples nest inner tuples inside the outer ones.
 */
using DorveLia_Models.Entities;
using DorveLia_Models.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalreMex.Repositories
{
    public interface IOrderRepository : IRepository<Order>
    {
        Task<Order?> GetByOrderNumberAsync(string orderNumber);
        Task<Order?> GetOrderWithDetailsAsync(Guid orderId);
        Task<IEnumerable<Order>> GetOrdersByUserIdAsync(Guid userId);
        Task<IEnumerable<Order>> GetOrdersByStatusAsync(string orderStatus);
        Task<IEnumerable<Order>> GetOrdersByApprovalStatusAsync(string approvalStatus);
        Task<IEnumerable<Order>> GetPendingApprovalOrdersAsync(Guid? salesExecutiveId = null);
        /// <summary>
        /// daysOld sets the age cutoff for pending-approval orders, and the optional executive id
        /// scopes them as in the call above.
        /// </summary>
        Task<IEnumerable<Order>> GetOldPendingApprovalOrdersAsync(int daysOld, Guid? salesExecutiveId = null);
        Task<IEnumerable<Order>> GetOrdersByPaymentStatusAsync(string paymentStatus);
        Task<bool> UpdateOrderStatusAsync(Guid orderId, string orderStatus);
        /// <summary>
        /// paymentId and paymentDate are optional, so a payment status can be written without
        /// either.
        /// </summary>
        Task<bool> UpdatePaymentStatusAsync(Guid orderId, string paymentStatus, string? paymentId = null, DateTime? paymentDate = null);
        Task<bool> ApproveOrderAsync(Guid orderId, Guid approvedBy);
        /// <summary>
        /// Approval needs only the approver id; rejection also needs a reason string.
        /// </summary>
        Task<bool> RejectOrderAsync(Guid orderId, Guid rejectedBy, string rejectionReason);
        /// <summary>
        /// The new number comes back as a string, and divisionCode may be left null.
        /// </summary>
        Task<string> GenerateOrderNumberAsync(string? divisionCode = null);
        Task<IEnumerable<Order>> GetAllOrdersExcludingRejectedAsync(Guid? salesExecutiveId = null, OrderFilterDto? filter = null);
        /// <summary>
        /// Returns one page of orders with the total count and page count, plus summary figures:
        /// the pending amount and the counts for this month, approved and rejected.
        /// </summary>
        Task<(IEnumerable<Order> orders, int totalCount, int totalPages, decimal pendingOrdersAmount, int thisMonthOrders, int approvedOrders, int rejectedOrders)> GetPaginatedOrdersAsync(Guid? salesExecutiveId = null, OrderFilterDto? filter = null);
        /// <summary>
        /// Nested tuple groups the on-hold value, dispatch counts, upcoming revenue, doctors and
        /// states behind the headline figures.
        /// </summary>
        Task<(int TotalOrders, int PendingOrders, int OnHoldOrders, int ApprovedOrders, int RejectedOrders, decimal TotalOrderValue, decimal PendingOrderValue, (decimal OnHoldOrderValue, int DispatchedOrders, int InTransitOrders, decimal UpcomingRevenue, int TotalDoctorsCount, IEnumerable<string> DistinctStates) OtherStats)> GetSalesDashboardStatsAsync(Guid salesExecutiveId, OrderFilterDto? filter = null);
        /// <summary>
        /// Dates bound the stats when given; the innermost tuple carries the payment-pending and
        /// shipping-address counts.
        /// </summary>
        Task<(int DoctorTotalOrders, int DoctorPendingOrders, int DoctorOnHoldOrders, int DoctorApprovedOrders, int DoctorRejectedOrders, int DoctorProcessingOrders, decimal DoctorTotalOrderValue, (decimal DoctorPendingOrderValue, DateTime? DoctorLastOrderDate, DateTime? DoctorUpsertionOrderDate, decimal DoctorCurrentOrderValue, string? DoctorCurrentOrderStatus, DateTime? DoctorCurrentOrderDate, int DoctorPaymentTakenOrders, (int DoctorPaymentPendingOrders, int DoctorShippingAddressesCount)))> GetDoctorDashboardStatsAsync(Guid doctorId, DateTime? startDate = null, DateTime? endDate = null);
        Task<bool> HasDoctorPlacedOrdersAsync(Guid doctorId);
        /// <summary>
        /// Both batch calls take many doctor ids and return a dictionary keyed by doctor id, one
        /// holding a flag and the next a decimal amount.
        /// </summary>
        Task<Dictionary<Guid, bool>> GetDoctorsFirstOrderStatusesAsync(IEnumerable<Guid> doctorIds);
        Task<Dictionary<Guid, decimal>> GetDoctorsOutstandingPaymentsAsync(IEnumerable<Guid> doctorIds);
        /// <summary>
        /// Cities are scoped by both a sales executive and a state name.
        /// </summary>
        Task<IEnumerable<string>> GetCitiesByStateForSalesExecutiveAsync(Guid salesExecutiveId, string state);
        /// <summary>
        /// The optional excludeOrderId names one order to leave out of the pending payment check.
        /// </summary>
        Task<bool> HasPendingPaymentsAsync(Guid userId, Guid? excludeOrderId = null);
        /// <summary>
        /// Sets the order status, lrNumber and an optional delivery date in a single call.
        /// </summary>
        Task<bool> UpdateDeliveryStatusAsync(Guid orderId, string orderStatus, string lrNumber, DateTime? deliveryDate);
    }
}
