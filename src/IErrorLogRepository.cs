/*
 * Declares reads over stored error logs by id, date range or level, plus a total count and two
 * deletes. One delete takes a log id and the other takes a number of days to keep. It stands apart
 * from the generic IRepository.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface IErrorLogRepository
    {
        Task<IEnumerable<ErrorLog>> GetAllErrorLogsAsync();
        Task<IEnumerable<ErrorLog>> GetErrorLogsByDateRangeAsync(DateTime startDate, DateTime endDate);
        Task<IEnumerable<ErrorLog>> GetErrorLogsByLevelAsync(string errorLevel);
        Task<ErrorLog?> GetErrorLogByIdAsync(Guid errorLogId);
        Task<int> GetErrorCountAsync();
        Task<bool> DeleteErrorLogAsync(Guid errorLogId);
        Task<bool> ClearOldErrorLogsAsync(int daysToKeep);
    }
}
