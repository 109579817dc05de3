using System;
using System.Threading.Tasks;

namespace GalreMex.ErrorLogging
{
    /// <summary>
    /// Contract for writing failures to the error log table; the two overloads take either an
    /// exception or a caller-built message.
    /// </summary>
    public interface IErrorLogger
    {
        /// <summary>
        /// Log an exception to the error log table
        /// </summary>
        Task LogErrorAsync(Exception exception, string methodName, string? requestPath = null, Guid? userId = null);
        
        /// <summary>
        /// Log a custom error to the error log table
        /// </summary>
        Task LogErrorAsync(string errorMessage, string methodName, string? requestPath = null, Guid? userId = null, string errorLevel = "Error");
    }
}
