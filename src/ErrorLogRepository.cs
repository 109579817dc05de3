/*
 * Reads and deletes ErrorLog rows through the injected context. List queries sort newest ErrorDate
 * first, and the single lookup returns null when nothing matches. Both delete methods save right
 * away and report through their bool result whether any row was removed.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class ErrorLogRepository : IErrorLogRepository
    {
        private readonly ApplicationDbContext _context;

        public ErrorLogRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<ErrorLog>> GetAllErrorLogsAsync()
        {
            return await _context.ErrorLogs
                .OrderByDescending(e => e.ErrorDate)
                .ToListAsync();
        }

        public async Task<IEnumerable<ErrorLog>> GetErrorLogsByDateRangeAsync(DateTime startDate, DateTime endDate)
        {
            return await _context.ErrorLogs
                .Where(e => e.ErrorDate >= startDate && e.ErrorDate <= endDate)
                .OrderByDescending(e => e.ErrorDate)
                .ToListAsync();
        }

        public async Task<IEnumerable<ErrorLog>> GetErrorLogsByLevelAsync(string errorLevel)
        {
            return await _context.ErrorLogs
                .Where(e => e.ErrorLevel == errorLevel)
                .OrderByDescending(e => e.ErrorDate)
                .ToListAsync();
        }

        public async Task<ErrorLog> GetErrorLogByIdAsync(Guid errorLogId)
        {
            return await _context.ErrorLogs
                .FirstOrDefaultAsync(e => e.ErrorLogId == errorLogId);
        }

        public async Task<int> GetErrorCountAsync()
        {
            return await _context.ErrorLogs.CountAsync();
        }

        public async Task<bool> DeleteErrorLogAsync(Guid errorLogId)
        {
            // FindAsync checks entities the context already tracks before querying the database.
            var errorLog = await _context.ErrorLogs.FindAsync(errorLogId);
            // A missing id returns false without calling SaveChangesAsync.
            if (errorLog == null) return false;

            _context.ErrorLogs.Remove(errorLog);
            await _context.SaveChangesAsync();
            return true;
        }

        public async Task<bool> ClearOldErrorLogsAsync(int daysToKeep)
        {
            // With daysToKeep 30 the cutoff is 30 days before the current UTC time; with 0 it is
            // now, so every earlier log qualifies.
            var cutoffDate = DateTime.UtcNow.AddDays(-daysToKeep);
            var oldLogs = await _context.ErrorLogs
                .Where(e => e.ErrorDate < cutoffDate)
                .ToListAsync();

            // Matching logs are loaded into memory and removed in one save; when none match,
            // nothing is saved and false is returned.
            if (oldLogs.Any())
            {
                _context.ErrorLogs.RemoveRange(oldLogs);
                await _context.SaveChangesAsync();
                return true;
            }

            return false;
        }
    }
}
