using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.ErrorLogging
{
    /// <summary>
    /// Implementation of error logger using Entity Framework
    /// </summary>
    public class ErrorLogger : IErrorLogger
    {
        private readonly ApplicationDbContext _context;

        public ErrorLogger(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task LogErrorAsync(Exception exception, string methodName, string? requestPath = null, Guid? userId = null)
        {
            try
            {
                // Only the top-level message, trace and first inner message are kept; deeper inner
                // exceptions are lost.
                var errorLog = new ErrorLog
                {
                    ErrorLogId = Guid.NewGuid(),
                    ErrorDate = DateTime.UtcNow,
                    ErrorLevel = "Error",
                    ErrorMessage = exception.Message,
                    StackTrace = exception.StackTrace,
                    MethodName = methodName,
                    InnerException = exception.InnerException?.Message,
                    UserId = userId,
                    RequestPath = requestPath,
                    CreatedAt = DateTime.UtcNow
                };

                await SaveAsync(errorLog);
            }
            catch
            {
                // Silently fail if logging fails to prevent infinite loop
            }
        }

        /// <summary>
        /// For messages without an exception; no stack trace or inner message is stored, and the
        /// caller chooses the level.
        /// </summary>
        public async Task LogErrorAsync(string errorMessage, string methodName, string? requestPath = null, Guid? userId = null, string errorLevel = "Error")
        {
            try
            {
                var errorLog = new ErrorLog
                {
                    ErrorLogId = Guid.NewGuid(),
                    ErrorDate = DateTime.UtcNow,
                    ErrorLevel = errorLevel,
                    ErrorMessage = errorMessage,
                    MethodName = methodName,
                    UserId = userId,
                    RequestPath = requestPath,
                    CreatedAt = DateTime.UtcNow
                };

                await SaveAsync(errorLog);
            }
            catch
            {
                // Silently fail if logging fails
            }
        }

        /// <summary>
        /// Writes through a context of its own on the same database, so changes still tracked on
        /// the shared context, such as those of a failed save, are neither saved nor in the way.
        /// </summary>
        private async Task SaveAsync(ErrorLog errorLog)
        {
            using var logContext = new ApplicationDbContext((DbContextOptions<ApplicationDbContext>)_context.GetService<IDbContextOptions>());
            logContext.ErrorLogs.Add(errorLog);
            await logContext.SaveChangesAsync();
        }
    }
}
