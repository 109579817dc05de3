/*
 * Reads and updates Order rows through the Entity Framework Core context that it shares with the
 * base repository. Most lookups skip soft-deleted orders and load the related user, that user's
 * creating sales executive, the shipping address and the approver where callers need them.
 * Single-order updates load the row, change its status fields and UpdatedAt, then save. They
 * return false when the order is missing, and otherwise whether any row was written. Dashboard and
 * paging methods build one filtered query and run several counts and sums against it, each as a
 * separate database round trip.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public partial class OrderRepository : Repository<Order>, IOrderRepository
    {
        /// <summary>
        /// The same context instance passed to the base class, kept here so the queries below can
        /// reach Orders, Users and ShippingAddresses directly.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public OrderRepository(ApplicationDbContext context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns null when no non-deleted order has that number. The includes load the user with
        /// the sales executive who created that user, the shipping address and the approving user,
        /// so callers can read them without further queries.
        /// </summary>
        public async Task<Order?> GetByOrderNumberAsync(string orderNumber)
        {
            return await _context.Orders
                .Include(o => o.User)
                    .ThenInclude(u => u.CreatedBySalesExecutive)
                .Include(o => o.ShippingAddress)
                .Include(o => o.ApprovedByUser)
                .FirstOrDefaultAsync(o => o.OrderNumber == orderNumber && !o.IsDeleted);
        }

        /// <summary>
        /// Uses the same includes as the order-number lookup, keyed by OrderId. A soft-deleted
        /// order gives null even when the id exists.
        /// </summary>
        public async Task<Order?> GetOrderWithDetailsAsync(Guid orderId)
        {
            return await _context.Orders
                .Include(o => o.User)
                    .ThenInclude(u => u.CreatedBySalesExecutive)
                .Include(o => o.ShippingAddress)
                .Include(o => o.ApprovedByUser)
                .FirstOrDefaultAsync(o => o.OrderId == orderId && !o.IsDeleted);
        }

        /// <summary>
        /// Lists the user's non-deleted orders newest first, with user and shipping address but
        /// without the sales executive or approver, so those navigations stay unloaded. Gives an
        /// empty list when there are none.
        /// </summary>
        public async Task<IEnumerable<Order>> GetOrdersByUserIdAsync(Guid userId)
        {
            return await _context.Orders
                .Include(o => o.User)
                .Include(o => o.ShippingAddress)
                .Where(o => o.UserId == userId && !o.IsDeleted)
                .OrderByDescending(o => o.OrderDate)
                .ToListAsync();
        }

        /// <summary>
        /// The status match is plain string equality, so the caller must pass the exact stored
        /// value, for example "Processing" as set by ApproveOrderAsync.
        /// </summary>
        public async Task<IEnumerable<Order>> GetOrdersByStatusAsync(string orderStatus)
        {
            return await _context.Orders
                .Include(o => o.User)
                .Include(o => o.ShippingAddress)
                .Where(o => o.OrderStatus == orderStatus && !o.IsDeleted)
                .OrderByDescending(o => o.OrderDate)
                .ToListAsync();
        }

        /// <summary>
        /// Works like the order-status list but on ApprovalStatus. Values used in this class
        /// include Pending, OnHold, Approved and Rejected.
        /// </summary>
        public async Task<IEnumerable<Order>> GetOrdersByApprovalStatusAsync(string approvalStatus)
        {
            return await _context.Orders
                .Include(o => o.User)
                .Include(o => o.ShippingAddress)
                .Where(o => o.ApprovalStatus == approvalStatus && !o.IsDeleted)
                .OrderByDescending(o => o.OrderDate)
                .ToListAsync();
        }

        /// <summary>
        /// Without a sales executive id, every pending order is returned. With one, only orders
        /// from users that executive created are returned.
        /// </summary>
        public async Task<IEnumerable<Order>> GetPendingApprovalOrdersAsync(Guid? salesExecutiveId = null)
        {
            var query = _context.Orders
                .Include(o => o.User)
                    .ThenInclude(u => u.CreatedBySalesExecutive)
                .Include(o => o.ShippingAddress)
                .Where(o => o.ApprovalStatus == "Pending" && !o.IsDeleted);
            // The extra Where is composed onto the query before it runs, so the executive filter
            // is applied in the database.
            if (salesExecutiveId.HasValue)
                query = query.Where(o => o.User.CreatedBySalesExecutiveId == salesExecutiveId);

            return await query
                .OrderBy(o => o.OrderDate)  // Oldest first (FIFO)
                .ToListAsync();
        }

        public async Task<IEnumerable<Order>> GetOldPendingApprovalOrdersAsync(int daysOld, Guid? salesExecutiveId = null)
        {
            // Orders placed at or before this moment count as old. Example: daysOld 7 at noon UTC
            // gives a cutoff of noon seven days earlier. A negative daysOld moves the cutoff into
            // the future and so takes in every pending order.
            var cutoffDate = DateTime.UtcNow.AddDays(-daysOld);

            var query = _context.Orders
                .Include(o => o.User)
                    .ThenInclude(u => u.CreatedBySalesExecutive)
                .Include(o => o.ShippingAddress)
                .Where(o => o.ApprovalStatus == "Pending" && !o.IsDeleted && o.OrderDate <= cutoffDate);
            if (salesExecutiveId.HasValue)
                query = query.Where(o => o.User.CreatedBySalesExecutiveId == salesExecutiveId);

            return await query
                .OrderBy(o => o.OrderDate)
                .ToListAsync();
        }

        /// <summary>
        /// Has the same shape as the status lists, filtering on PaymentStatus. Values read in this
        /// class are Pending, Failed and Completed.
        /// </summary>
        public async Task<IEnumerable<Order>> GetOrdersByPaymentStatusAsync(string paymentStatus)
        {
            return await _context.Orders
                .Include(o => o.User)
                .Include(o => o.ShippingAddress)
                .Where(o => o.PaymentStatus == paymentStatus && !o.IsDeleted)
                .OrderByDescending(o => o.OrderDate)
                .ToListAsync();
        }

        /// <summary>
        /// The status string is stored exactly as given, with no check against known values.
        /// </summary>
        public async Task<bool> UpdateOrderStatusAsync(Guid orderId, string orderStatus)
        {
            var order = await _context.Orders.FirstOrDefaultAsync(o => o.OrderId == orderId && !o.IsDeleted);
            if (order == null) return false;
            order.OrderStatus = orderStatus;
            order.UpdatedAt = DateTime.UtcNow;
            // The entity is already tracked from the query above. Update marks all its properties
            // modified, so the save writes the whole row.
            _context.Orders.Update(order);
            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// A null paymentId keeps the stored PaymentId. Only the exact string "Completed" triggers
        /// the extra changes below. Any other status, such as "Failed", changes only PaymentStatus,
        /// the optional PaymentId and UpdatedAt.
        /// </summary>
        public async Task<bool> UpdatePaymentStatusAsync(Guid orderId, string paymentStatus, string? paymentId = null, DateTime? paymentDate = null)
        {
            var order = await _context.Orders.FirstOrDefaultAsync(o => o.OrderId == orderId && !o.IsDeleted);
            if (order == null) return false;

            order.PaymentStatus = paymentStatus;

            if (paymentId != null)
                order.PaymentId = paymentId;

            // If payment is completed, update payment date, mark as paid, approve and deliver
            if (paymentStatus == "Completed")
            {
                // Example: an order with TotalAmount 1200 becomes PaidAmount 1200 and
                // PendingAmount 0, and moves to Delivered and Approved whatever its earlier
                // statuses were. The payment date falls back to the current UTC time.
                order.PaymentDate = paymentDate ?? DateTime.UtcNow;
                order.PaidAmount = order.TotalAmount;
                order.PendingAmount = 0;
                order.OrderStatus = "Delivered";
                order.ApprovalStatus = "Approved";
            }

            order.UpdatedAt = DateTime.UtcNow;
            _context.Orders.Update(order);
            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Records who approved and when, and sets OrderStatus to Processing. The current approval
        /// status is not checked, so the call succeeds for a non-deleted order in any state.
        /// </summary>
        public async Task<bool> ApproveOrderAsync(Guid orderId, Guid approvedBy)
        {
            var order = await _context.Orders.FirstOrDefaultAsync(o => o.OrderId == orderId && !o.IsDeleted);
            if (order == null) return false;

            order.ApprovalStatus = "Approved";
            order.ApprovedBy = approvedBy;
            order.ApprovedDate = DateTime.UtcNow;
            order.OrderStatus = "Processing"; // Move to processing after approval
            order.UpdatedAt = DateTime.UtcNow;
            _context.Orders.Update(order);
            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Reuses ApprovedBy and ApprovedDate for the rejecting user and time, so these fields hold
        /// whoever made the latest decision. OrderStatus is also set to Rejected, which the
        /// OrderStatus != "Rejected" filters elsewhere in this class read.
        /// </summary>
        public async Task<bool> RejectOrderAsync(Guid orderId, Guid rejectedBy, string rejectionReason)
        {
            var order = await _context.Orders.FirstOrDefaultAsync(o => o.OrderId == orderId && !o.IsDeleted);
            if (order == null) return false;

            order.ApprovalStatus = "Rejected";
            order.ApprovedBy = rejectedBy;
            order.ApprovedDate = DateTime.UtcNow;
            order.RejectionReason = rejectionReason;
            order.OrderStatus = "Rejected";
            order.UpdatedAt = DateTime.UtcNow;
            _context.Orders.Update(order);
            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Generate a unique order number: XXX-YYYYMMDD-NNNNN
        /// </summary>
        public async Task<string> GenerateOrderNumberAsync(string? divisionCode = null)
        {
            // A missing or blank division code falls back to "ORD". Any other code is trimmed,
            // upper-cased and cut to its first three characters.
            var prefix = string.IsNullOrWhiteSpace(divisionCode)
                ? "ORD"
                : new string(divisionCode.Trim().ToUpper().Take(3).ToArray());

            // The date comes from UTC, so near midnight it can differ from the local calendar
            // date.
            var datePart = DateTime.UtcNow.ToString("yyyyMMdd");
            // Example: for division code " ab12" the prefix is AB1, so the search prefix is AB1-
            // followed by the eight-digit UTC date.
            var searchPrefix = $"{prefix}-{datePart}";

            // Counts every order whose number starts with today's prefix. There is no IsDeleted
            // filter, so soft-deleted orders are included, and the next number is derived from
            // this count.
            var todayCount = await _context.Orders
                .Where(o => o.OrderNumber.StartsWith(searchPrefix))
                .CountAsync();

            // Example: 41 existing numbers for the prefix give sequence 00042. Past 99999, the D5
            // format simply prints more digits.
            var sequence = (todayCount + 1).ToString("D5");
            return $"{searchPrefix}-{sequence}";
        }

        /// <summary>
        /// Leaves out soft-deleted orders and those whose OrderStatus is Rejected. SearchTerm is
        /// the only field of the filter read here, so dates, state and status on the DTO have no
        /// effect.
        /// </summary>
        public async Task<IEnumerable<Order>> GetAllOrdersExcludingRejectedAsync(Guid? salesExecutiveId = null, OrderFilterDto? filter = null)
        {
            var query = _context.Orders
                .Include(o => o.User)
                    .ThenInclude(u => u.CreatedBySalesExecutive)
                .Include(o => o.ShippingAddress)
                .Include(o => o.ApprovedByUser)
                .Where(o => o.OrderStatus != "Rejected" && !o.IsDeleted);

            // Filter by sales executive if provided
            if (salesExecutiveId.HasValue)
            {
                query = query.Where(o => o.User.CreatedBySalesExecutiveId == salesExecutiveId);
            }

            // Search term filter
            if (filter != null && !string.IsNullOrWhiteSpace(filter.SearchTerm))
            {
                // The term is lower-cased once here, and each text column is lower-cased in the
                // query, giving a case-insensitive substring match on order number, first name,
                // last name and UniqueId. The mobile number is matched as stored, and null checks
                // guard the optional last name and UniqueId.
                var searchTerm = filter.SearchTerm.ToLower();
                query = query.Where(o =>
                    o.OrderNumber.ToLower().Contains(searchTerm) ||
                    o.User.FirstName.ToLower().Contains(searchTerm) ||
                    (o.User.LastName != null && o.User.LastName.ToLower().Contains(searchTerm)) ||
                    o.User.MobileNumber.Contains(searchTerm) ||
                    (o.User.UniqueId != null && o.User.UniqueId.ToLower().Contains(searchTerm)));
            }

            return await query.OrderByDescending(o => o.OrderDate).ToListAsync();
        }

        /// <summary>
        /// Combines order counts and sums for one sales executive with a count of that executive's
        /// doctors and a list of their states. The last element, OtherStats, is itself a tuple
        /// holding six further values.
        /// </summary>
        public async Task<(int TotalOrders, int PendingOrders, int OnHoldOrders, int ApprovedOrders, int RejectedOrders, decimal TotalOrderValue, decimal PendingOrderValue, (decimal OnHoldOrderValue, int DispatchedOrders, int InTransitOrders, decimal UpcomingRevenue, int TotalDoctorsCount, IEnumerable<string> DistinctStates) OtherStats)> GetSalesDashboardStatsAsync(Guid salesExecutiveId, OrderFilterDto? filter = null)
        {
            // Base query for orders from doctors created by this sales executive (rejected orders are
            // left out once the filters are applied and they are counted)
            var baseOrderQuery = _context.Orders
                .Include(o => o.User)
                .Where(o => o.User.CreatedBySalesExecutiveId == salesExecutiveId);

            // Apply filters if provided
            if (filter != null)
            {
                // Search term (UniqueId or Mobile Number)
                if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
                {
                    // Unlike the order list above, the dashboard search matches only UniqueId and
                    // mobile number.
                    var searchTerm = filter.SearchTerm.ToLower();
                    baseOrderQuery = baseOrderQuery.Where(o =>
                        (o.User.UniqueId != null && o.User.UniqueId.ToLower().Contains(searchTerm)) ||
                        o.User.MobileNumber.Contains(searchTerm));
                }

                // State filter
                if (!string.IsNullOrWhiteSpace(filter.State))
                {
                    // State must equal the user's stored State exactly, including case and
                    // spacing.
                    baseOrderQuery = baseOrderQuery.Where(o => o.User.State == filter.State);
                }

                // Date filters
                if (filter.StartDate.HasValue)
                {
                    // The start date is used as given, time included, while the end date below is
                    // widened to the end of its day.
                    baseOrderQuery = baseOrderQuery.Where(o => o.OrderDate >= filter.StartDate.Value);
                }

                if (filter.EndDate.HasValue)
                {
                    // Example: an EndDate at any time on a day becomes 23:59:59.9999999 of that
                    // same day, so orders placed late on the end day still count.
                    var endOfDay = filter.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                    baseOrderQuery = baseOrderQuery.Where(o => o.OrderDate <= endOfDay);
                }

                // Month-wise filter (1-12 for Jan-Dec)
                if (filter.Month.HasValue && filter.Month.Value >= 1 && filter.Month.Value <= 12)
                {
                    // Matches the month number in any year, so Month 3 with no dates counts every
                    // March order. Values outside 1 to 12 are ignored.
                    baseOrderQuery = baseOrderQuery.Where(o => o.OrderDate.Month == filter.Month.Value);
                }
            }

            // Taken before the next line removes rejected rows, and counted on ApprovalStatus.
            // RejectOrderAsync sets both ApprovalStatus and OrderStatus to Rejected, so such
            // orders are counted here and then excluded below.
            int rejectedOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "Rejected");
            // From here on, every figure leaves out orders whose OrderStatus is Rejected. Each
            // following count or sum is a separate query against this same filtered set.
            baseOrderQuery = baseOrderQuery.Where(o => o.OrderStatus != "Rejected");

            // Basic approval stats
            int totalOrders = await baseOrderQuery.CountAsync();
            // Pending, OnHold and Approved need not add up to totalOrders, because orders with any
            // other ApprovalStatus value still count in the total.
            int pendingOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "Pending");
            int onHoldOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "OnHold");
            int approvedOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "Approved");

            // Monetary stats
            decimal totalOrderValue = await baseOrderQuery.SumAsync(o => (decimal?)o.TotalAmount) ?? 0;
            // Casting to decimal? lets SumAsync return null when no rows match, and ?? 0 turns
            // that into zero.
            decimal pendingOrderValue = await baseOrderQuery.Where(o => o.ApprovalStatus == "Pending").SumAsync(o => (decimal?)o.TotalAmount) ?? 0;
            decimal onHoldOrderValue = await baseOrderQuery.Where(o => o.ApprovalStatus == "OnHold").SumAsync(o => (decimal?)o.TotalAmount) ?? 0;

            // Order status stats (after approval)
            int dispatchedOrders = await baseOrderQuery.CountAsync(o => o.OrderStatus == "Dispatched");
            // Dispatched and InTransit are read from OrderStatus, not ApprovalStatus.
            int inTransitOrders = await baseOrderQuery.CountAsync(o => o.OrderStatus == "InTransit");

            //Upcoming Revenue - Approved and Paid orders only (effectively divided by 4 for "Net" projection)
            decimal upcomingRevenue = (await baseOrderQuery
                .Where(o => o.ApprovalStatus == "Approved" && o.PaymentStatus == "Completed")
                .SumAsync(o => (decimal?)o.TotalAmount) ?? 0) / 4;

            // Additional Dashboard Stats
            // Total Doctors Count
            var doctorQuery = _context.Users.Where(u => u.CreatedBySalesExecutiveId == salesExecutiveId && u.UserRole == "Doctor" && !u.IsDeleted);
            
            // Apply date filter to doctors (by CreatedAt)
            if (filter != null)
            {
                // Apply state filter to doctors
                if (!string.IsNullOrWhiteSpace(filter.State))
                {
                    // The doctor count uses the same state, date and month filters as the orders,
                    // but applies the date and month filters to the doctor's CreatedAt. It
                    // therefore counts doctors added in the period, not doctors who ordered. The
                    // search term is not applied to doctors.
                    doctorQuery = doctorQuery.Where(u => u.State == filter.State);
                }

                if (filter.StartDate.HasValue)
                {
                    doctorQuery = doctorQuery.Where(u => u.CreatedAt >= filter.StartDate.Value);
                }
                if (filter.EndDate.HasValue)
                {
                    // Uses the same end-of-day widening as the order query.
                    var endOfDay = filter.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                    doctorQuery = doctorQuery.Where(u => u.CreatedAt <= endOfDay);
                }
                if (filter.Month.HasValue && filter.Month.Value >= 1 && filter.Month.Value <= 12)
                {
                    doctorQuery = doctorQuery.Where(u => u.CreatedAt.Month == filter.Month.Value);
                }
            }
            
            // Counts only non-deleted users whose UserRole is Doctor.
            int totalDoctorsCount = await doctorQuery.CountAsync();

            // Distinct States
            var stateQuery = _context.Users.Where(u => u.CreatedBySalesExecutiveId == salesExecutiveId && !u.IsDeleted);
            
            // If a month filter is applied, we only want states where the sales exec was active in that month
            if (filter?.Month.HasValue == true && filter.Month.Value >= 1 && filter.Month.Value <= 12)
            {
                // Only the month filter narrows the state list; the state, search and date filters
                // do not. Users of any role created by the executive contribute their state.
                stateQuery = stateQuery.Where(u => u.CreatedAt.Month == filter.Month.Value);
            }

            // Null and empty states are dropped before Distinct, so each non-empty state appears
            // once, in whatever order the database returns.
            var distinctStates = await stateQuery
                .Select(u => u.State)
                .Where(s => s != null && s != "")
                .Distinct()
                .ToListAsync();

            return (
                totalOrders, 
                pendingOrders, 
                onHoldOrders, 
                approvedOrders, 
                rejectedOrders, 
                totalOrderValue, 
                pendingOrderValue, 
                (onHoldOrderValue, dispatchedOrders, inTransitOrders, upcomingRevenue, totalDoctorsCount, distinctStates)
            );
        }

        /// <summary>
        /// Computes figures over one doctor's active, non-deleted orders, optionally limited to a
        /// date range. It also counts the doctor's active, non-deleted shipping addresses, a figure
        /// that ignores the date range.
        /// </summary>
        public async Task<(int DoctorTotalOrders, int DoctorPendingOrders, int DoctorOnHoldOrders, int DoctorApprovedOrders, int DoctorRejectedOrders, int DoctorProcessingOrders, decimal DoctorTotalOrderValue, (decimal DoctorPendingOrderValue, DateTime? DoctorLastOrderDate, DateTime? DoctorUpsertionOrderDate, decimal DoctorCurrentOrderValue, string? DoctorCurrentOrderStatus, DateTime? DoctorCurrentOrderDate, int DoctorPaymentTakenOrders, (int DoctorPaymentPendingOrders, int DoctorShippingAddressesCount)))> GetDoctorDashboardStatsAsync(Guid doctorId, DateTime? startDate = null, DateTime? endDate = null)
        {
            // A fixed window measured from now. The upsertion query runs on the date-filtered set,
            // so startDate and endDate can narrow this window further.
            var sixtyDaysAgo = DateTime.UtcNow.AddDays(-60);

            // Soft-deleted and inactive orders are left out of every figure below.
            var baseOrderQuery = _context.Orders.Where(o => o.UserId == doctorId && o.IsActive && !o.IsDeleted);

            // Apply date filters if provided
            if (startDate.HasValue)
            {
                // Only the date part is kept and marked as UTC, so a start value that carries a
                // time still includes the whole first day.
                var start = DateTime.SpecifyKind(startDate.Value.Date, DateTimeKind.Utc);
                baseOrderQuery = baseOrderQuery.Where(o => o.OrderDate >= start);
            }
            if (endDate.HasValue)
            {
                // Example: any time on the end day becomes 23:59:59.9999999 of that day, marked as
                // UTC.
                var end = DateTime.SpecifyKind(endDate.Value.Date.AddDays(1).AddTicks(-1), DateTimeKind.Utc);
                baseOrderQuery = baseOrderQuery.Where(o => o.OrderDate <= end);
            }

            int doctorTotalOrders = await baseOrderQuery.CountAsync();
            int doctorPendingOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "Pending");
            int doctorOnHoldOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "OnHold");
            int doctorApprovedOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "Approved");
            // Rejected orders stay in this doctor's total, unlike the sales dashboard, which
            // removes them before counting.
            int doctorRejectedOrders = await baseOrderQuery.CountAsync(o => o.ApprovalStatus == "Rejected");
            // Processing is an OrderStatus, set by ApproveOrderAsync, so this count overlaps the
            // approval counts above.
            int doctorProcessingOrders = await baseOrderQuery.CountAsync(o => o.OrderStatus == "Processing");

            decimal doctorTotalOrderValue = await baseOrderQuery.SumAsync(o => (decimal?)o.TotalAmount) ?? 0;
            decimal doctorPendingOrderValue = await baseOrderQuery.Where(o => o.ApprovalStatus == "Pending").SumAsync(o => (decimal?)o.TotalAmount) ?? 0;
            
            // Latest order date and amount
            var latestOrder = await baseOrderQuery
                .OrderByDescending(o => o.OrderDate)
                .Select(o => new { o.OrderDate, o.TotalAmount })
                .FirstOrDefaultAsync();
                
            // With no orders in range, latestOrder is null, which gives a null last date and a
            // current order value of 0.
            DateTime? doctorLastOrderDate = latestOrder?.OrderDate;
            decimal doctorCurrentOrderValue = latestOrder?.TotalAmount ?? 0;

            // Upsertion order within last 60 days
            var upsertionOrder = await baseOrderQuery
                .Where(o => o.OrderDate >= sixtyDaysAgo)
                .OrderByDescending(o => o.OrderDate)
                .Select(o => o.OrderDate)
                .FirstOrDefaultAsync();

            // Payment taken
            int doctorPaymentTakenOrders = await baseOrderQuery.CountAsync(o => o.PaymentStatus == "Completed");

            // Orders pending payment (PaymentStatus is Pending or Failed)
            int doctorPaymentPendingOrders = await baseOrderQuery
                .CountAsync(o => o.PaymentStatus == "Pending" || o.PaymentStatus == "Failed");

            // Shipping addresses count (count of addresses in ShippingAddresses linked to this user)
            int doctorShippingAddressesCount = await _context.ShippingAddresses.CountAsync(sa => sa.UserId == doctorId && !sa.IsDeleted && sa.IsActive);

            // DoctorUpsertionOrderDate turns the default DateTime that FirstOrDefaultAsync returns
            // on no match into null. DoctorCurrentOrderStatus runs one more query, synchronously,
            // for the newest order's status, and only when latestOrder was found.
            // DoctorCurrentOrderDate carries the same value as DoctorLastOrderDate.
            return (
                DoctorTotalOrders: doctorTotalOrders,
                DoctorPendingOrders: doctorPendingOrders,
                DoctorOnHoldOrders: doctorOnHoldOrders,
                DoctorApprovedOrders: doctorApprovedOrders,
                DoctorRejectedOrders: doctorRejectedOrders,
                DoctorProcessingOrders: doctorProcessingOrders,
                DoctorTotalOrderValue: doctorTotalOrderValue,
                Others: (
                    DoctorPendingOrderValue: doctorPendingOrderValue,
                    DoctorLastOrderDate: doctorLastOrderDate,
                    DoctorUpsertionOrderDate: upsertionOrder == default ? (DateTime?)null : upsertionOrder,
                    DoctorCurrentOrderValue: doctorCurrentOrderValue,
                    DoctorCurrentOrderStatus: latestOrder == null ? null : baseOrderQuery.OrderByDescending(o => o.OrderDate).Select(o => o.OrderStatus).FirstOrDefault(),
                    DoctorCurrentOrderDate: latestOrder?.OrderDate,
                    DoctorPaymentTakenOrders: doctorPaymentTakenOrders,
                    Others: (
                        DoctorPaymentPendingOrders: doctorPaymentPendingOrders,
                        DoctorShippingAddressesCount: doctorShippingAddressesCount
                    )
                )
            );
        }

        /// <summary>
        /// True when the doctor has at least one active, non-deleted order whose OrderStatus is not
        /// Rejected. GetDoctorsFirstOrderStatusesAsync applies the same rule to many doctors at
        /// once.
        /// </summary>
        public async Task<bool> HasDoctorPlacedOrdersAsync(Guid doctorId)
        {
            return await _context.Orders
                .AnyAsync(o => o.UserId == doctorId
                    && o.OrderStatus != "Rejected"
                    && o.IsActive
                    && !o.IsDeleted);
        }

        /// <summary>
        /// Returns one page of orders together with stats-card figures. The page query applies the
        /// ApprovalStatus filter and the stats query does not, so the approved and rejected counts
        /// cover every approval state under the same executive, search and date filters.
        /// </summary>
        public async Task<(IEnumerable<Order> orders, int totalCount, int totalPages, decimal pendingOrdersAmount, int thisMonthOrders, int approvedOrders, int rejectedOrders)> GetPaginatedOrdersAsync(Guid? salesExecutiveId = null, OrderFilterDto? filter = null)
        {
            // No filter gives page 1 of 10 rows, the defaults of OrderFilterDto.
            filter ??= new OrderFilterDto();
            var query = _context.Orders
                .Include(o => o.User)
                .Where(o => o.IsActive && !o.IsDeleted);

            // Filter by sales executive if provided
            if (salesExecutiveId.HasValue)
            {
                query = query.Where(o => o.User.CreatedBySalesExecutiveId == salesExecutiveId);
            }

            // Search term filter (UniqueId or Mobile Number)
            if (filter != null && !string.IsNullOrWhiteSpace(filter.SearchTerm))
            {
                var searchTerm = filter.SearchTerm.ToLower();
                query = query.Where(o =>
                    (o.User.UniqueId != null && o.User.UniqueId.ToLower().Contains(searchTerm)) ||
                    o.User.MobileNumber.Contains(searchTerm));
            }

            // Approval status filter
            if (filter != null && !string.IsNullOrWhiteSpace(filter.ApprovalStatus))
            {
                // Exact match against the stored ApprovalStatus. This filter shapes only the page
                // and totalCount.
                query = query.Where(o => o.ApprovalStatus == filter.ApprovalStatus);
            }

            // Date filters
            if (filter != null)
            {
                if (filter.StartDate.HasValue)
                {
                    query = query.Where(o => o.OrderDate >= filter.StartDate.Value);
                }
                
                if (filter.EndDate.HasValue)
                {
                    var endOfDay = filter.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                    query = query.Where(o => o.OrderDate <= endOfDay);
                }
            }

            // Get counts for stats cards (unfiltered)
            var baseQuery = _context.Orders.Include(o => o.User).Where(o => o.IsActive && !o.IsDeleted);
            if (salesExecutiveId.HasValue)
            {
                baseQuery = baseQuery.Where(o => o.User.CreatedBySalesExecutiveId == salesExecutiveId);
            }
            
            // Apply stat filters to base query for accurate stats cards
            if (filter != null)
            {
                if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
                {
                    var searchTerm = filter.SearchTerm.ToLower();
                    baseQuery = baseQuery.Where(o =>
                        (o.User.UniqueId != null && o.User.UniqueId.ToLower().Contains(searchTerm)) ||
                        o.User.MobileNumber.Contains(searchTerm));
                }

                if (filter.StartDate.HasValue)
                {
                    baseQuery = baseQuery.Where(o => o.OrderDate >= filter.StartDate.Value);
                }
                if (filter.EndDate.HasValue)
                {
                    var endOfDay = filter.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                    baseQuery = baseQuery.Where(o => o.OrderDate <= endOfDay);
                }
            }

            // totalCount and the paging below both come from the filtered query. Example:
            // PageNumber 3 with PageSize 10 skips 20 rows and takes rows 21 to 30 of the
            // newest-first order. A page past the last one gives an empty list.
            int totalCount = await query.CountAsync();
            // A PageSize of zero gives an infinite double, and the int cast of that is not a usable
            // page count. Example: 45 matches with PageSize 10 gives 4.5, which rounds up to 5
            // pages.
            int totalPages = (int)Math.Ceiling((double)totalCount / filter!.PageSize);

            // Calculate pagination
            var skip = (filter.PageNumber - 1) * filter.PageSize;

            // Fetch paginated order
            var orders = await query
                .OrderByDescending(o => o.OrderDate)
                .Skip(skip)
                .Take(filter.PageSize)
                .ToListAsync();

            // From here on, the figures use baseQuery, which shares the executive, search and date
            // filters but not the approval filter.
            decimal pendingOrdersAmount = await baseQuery
                .Where(o => o.ApprovalStatus == "Pending")
                .SumAsync(o => (decimal?)o.TotalAmount) ?? 0;

            // The first instant of the current UTC month: day 1 at 00:00:00 UTC. If the date
            // filters select a range outside this month, the count is zero.
            var thisMonthStart = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            // The upper bound is the current UTC time, so orders dated later than now are left
            // out.
            int thisMonthOrders = await baseQuery.CountAsync(o => o.OrderDate >= thisMonthStart && o.OrderDate <= DateTime.UtcNow);

            int approvedOrders = await baseQuery.CountAsync(o => o.ApprovalStatus == "Approved");

            int rejectedOrders = await baseQuery.CountAsync(o => o.ApprovalStatus == "Rejected");

            return (
                orders: orders,
                totalCount: totalCount,
                totalPages: totalPages,
                pendingOrdersAmount: pendingOrdersAmount,
                thisMonthOrders: thisMonthOrders,
                approvedOrders: approvedOrders,
                rejectedOrders: rejectedOrders
            );
        }

        /// <summary>
        /// Gives an entry for every requested id: true if that doctor has an active, non-deleted
        /// order whose OrderStatus is not Rejected, otherwise false. A single query fetches the
        /// distinct qualifying UserIds instead of querying once per doctor.
        /// </summary>
        public async Task<Dictionary<Guid, bool>> GetDoctorsFirstOrderStatusesAsync(IEnumerable<Guid> doctorIds)
        {
            // doctorIds is enumerated once by this query and again by the loop below. A duplicate
            // id simply overwrites its own entry.
            var ordersPlaced = await _context.Orders
                .Where(o => doctorIds.Contains(o.UserId)
                    && o.OrderStatus != "Rejected"
                    && o.IsActive
                    && !o.IsDeleted)
                .Select(o => o.UserId)
                .Distinct()
                .ToListAsync();

            var result = new Dictionary<Guid, bool>();
            foreach (var id in doctorIds)
            {
                // ordersPlaced holds at most one entry per doctor, and each Contains scans that
                // list.
                result[id] = ordersPlaced.Contains(id);
            }
            return result;
        }
    }
}
