// A caller's short run: a sales executive's doctor signs in by OTP, fills the cart, orders, the
// order is approved, and the executive's dashboard figures are printed.
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;
using GalreMex.Data;
using GalreMex.Repositories;

// The connection string comes from the GALREMEX_DB environment variable, and the local PostgreSQL
// default is used only when that variable is unset.
var connectionString = Environment.GetEnvironmentVariable("GALREMEX_DB")
    ?? "Host=localhost;Username=postgres;Password=postgres;Database=galremex";
using var context = new ApplicationDbContext(
    new DbContextOptionsBuilder<ApplicationDbContext>().UseNpgsql(connectionString).Options);
// EnsureCreated builds the tables from the model only when the database does not exist yet; an
// existing database is left as it is, and no migrations are applied.
context.Database.EnsureCreated();

var now = DateTime.UtcNow;
// NextInt64 returns a value from 6000000000 up to but not including 9999999999, so the number
// always has ten digits. The same number feeds the doctor's mobile number and the product code,
// which keeps each run's rows apart.
var mobile = Random.Shared.NextInt64(6000000000, 9999999999).ToString();
// Putting "1" in front gives the executive an eleven-digit number, so a lookup by the doctor's
// ten-digit number cannot match the executive.
var executive = new User { UserId = Guid.NewGuid(), FullName = "Sales Executive", UserRole = "SalesExecutive", MobileNumber = "1" + mobile, IsActive = true, ApprovalStatus = 1, CreatedAt = now };
// The doctor points back to the executive through CreatedBySalesExecutiveId, which scopes the
// executive's lists, and ApprovalStatus 1 marks the doctor as approved.
var doctor = new User { UserId = Guid.NewGuid(), FullName = "Doctor", UserRole = "Doctor", MobileNumber = mobile, State = "Maharashtra", CreatedBySalesExecutiveId = executive.UserId, IsActive = true, ApprovalStatus = 1, CreatedAt = now };
var product = new Product { ProductId = Guid.NewGuid(), ProductCode = "P-" + mobile, Name = "Syrup", CreatedAt = now };
context.AddRange(executive, doctor, product);
// One save writes all three rows before any repository reads them.
await context.SaveChangesAsync();

var auth = new AuthRepository(context);
var signingIn = await auth.GetUserByMobileAsync(mobile);
// The upper bound of Next is exclusive, so the code runs from 100000 to 999998.
var code = Random.Shared.Next(100000, 999999).ToString();
// The ! asserts that the lookup found the user; if it returned null, this line throws
// NullReferenceException.
await auth.UpdateOtpAsync(signingIn!.UserId, code, DateTime.UtcNow.AddMinutes(5));
var signedIn = await auth.VerifyOtpAsync(mobile, code);
await auth.ClearOtpAsync(signedIn!.UserId);
Console.WriteLine($"Signed in by OTP: {signedIn.FullName} ({signedIn.MobileNumber})");

var cart = new CartRepository(context);
await cart.AddAsync(new Cart { CartId = Guid.NewGuid(), UserId = signedIn.UserId, ProductId = product.ProductId, Quantity = 1, Price = 250m, TotalPrice = 250m, CreatedAt = now });
await cart.SaveChangesAsync();
var line = (await cart.GetCartItemsByUserIdAsync(signedIn.UserId)).First();
// The line is read again after the quantity change, so the printed total is the stored value and
// not the stale object.
await cart.UpdateCartItemQuantityAsync(line.CartId, signedIn.UserId, 4);
line = (await cart.GetCartItemsByUserIdAsync(signedIn.UserId)).First();
Console.WriteLine($"Cart: {line.Quantity} x {line.Product.Name} = {line.TotalPrice}");

var orders = new OrderRepository(context);
// GenerateOrderNumberAsync is awaited inside the initializer, before the order object exists.
// TotalAmount and PendingAmount both take the re-read line total, so nothing counts as paid yet.
var order = await orders.AddAsync(new Order
{
    OrderId = Guid.NewGuid(),
    OrderNumber = await orders.GenerateOrderNumberAsync("GAL"),
    UserId = signedIn.UserId,
    OrderedBy = signedIn.UserId,
    OrderDate = DateTime.UtcNow,
    OrderStatus = "Pending",
    ApprovalStatus = "Pending",
    PaymentStatus = "Pending",
    TotalAmount = line.TotalPrice,
    PendingAmount = line.TotalPrice,
    IsActive = true,
    CreatedAt = DateTime.UtcNow
});
await orders.SaveChangesAsync();
// The cart is emptied only after the order has been saved.
await cart.ClearCartAsync(signedIn.UserId);
// The executive's id is passed as the approver.
await orders.ApproveOrderAsync(order.OrderId, executive.UserId);
Console.WriteLine($"Order {order.OrderNumber} approved, now {order.OrderStatus}");

var stats = await orders.GetSalesDashboardStatsAsync(executive.UserId);
Console.WriteLine($"Executive dashboard: orders {stats.TotalOrders}, pending {stats.PendingOrders}, approved {stats.ApprovedOrders}, " +
    $"value {stats.TotalOrderValue}, doctors {stats.OtherStats.TotalDoctorsCount}, states {string.Join(", ", stats.OtherStats.DistinctStates)}");
