/*
 * One logged error: its level, message, the method name, an optional stack trace and inner
 * exception, and optionally the user and the request path involved.
 */
namespace DorveLia_Models.Entities
{
    public class ErrorLog
    {
        public Guid ErrorLogId { get; set; }
        public DateTime ErrorDate { get; set; }
        public string ErrorLevel { get; set; } = string.Empty;
        public string ErrorMessage { get; set; } = string.Empty;
        public string? StackTrace { get; set; }
        public string MethodName { get; set; } = string.Empty;
        public string? InnerException { get; set; }
        public Guid? UserId { get; set; }
        public string? RequestPath { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
