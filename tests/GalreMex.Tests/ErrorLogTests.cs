/*
 * Tests ErrorLogRepository queries and deletes over seeded logs, and ErrorLogger writing entries
 * that the repository reads back. They also show the logger can write while a failed save's
 * changes are still tracked in its context. They also show that a failing save inside the logger
 * is not thrown to the caller.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;
using GalreMex.ErrorLogging;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    public class ErrorLogTests : DbTest
    {
        /// <summary>
        /// ErrorDate and CreatedAt share the same moment, so ordering and date filters agree
        /// whichever one they use.
        /// </summary>
        private static ErrorLog Log(DateTime at, string level = "Error") => new()
        {
            ErrorLogId = Guid.NewGuid(), ErrorDate = at, ErrorLevel = level, ErrorMessage = "m", MethodName = "M", CreatedAt = at
        };

        [Fact]
        public async Task The_store_lists_filters_counts_and_deletes_logs()
        {
            var day = new DateTime(2026, 3, 10, 0, 0, 0, DateTimeKind.Utc);
            var first = Log(day);
            var second = Log(day.AddHours(12), "Warning");
            var third = Log(day.AddDays(1));
            // Inserted out of order, so the ordering checks below do not depend on insertion
            // order.
            Db.ErrorLogs.AddRange(first, third, second);
            await Db.SaveChangesAsync();
            var logs = new ErrorLogRepository(NewContext());

            // Logs are expected newest first.
            Assert.Equal(new[] { third.ErrorLogId, second.ErrorLogId, first.ErrorLogId }, (await logs.GetAllErrorLogsAsync()).Select(l => l.ErrorLogId));
            // Both range bounds are inclusive: the log exactly at the start and the log exactly at
            // the end are included.
            Assert.Equal(new[] { third.ErrorLogId, second.ErrorLogId, first.ErrorLogId }, (await logs.GetErrorLogsByDateRangeAsync(day, day.AddDays(1))).Select(l => l.ErrorLogId));
            // With the end at twelve hours, the log stamped exactly then is included and the
            // next-day log is not.
            Assert.Equal(new[] { second.ErrorLogId, first.ErrorLogId }, (await logs.GetErrorLogsByDateRangeAsync(day, day.AddHours(12))).Select(l => l.ErrorLogId));
            Assert.Equal(second.ErrorLogId, Assert.Single(await logs.GetErrorLogsByLevelAsync("Warning")).ErrorLogId);
            Assert.Equal("Warning", (await logs.GetErrorLogByIdAsync(second.ErrorLogId))!.ErrorLevel);
            Assert.Equal(3, await logs.GetErrorCountAsync());
            Assert.True(await logs.DeleteErrorLogAsync(first.ErrorLogId));
            Assert.False(await logs.DeleteErrorLogAsync(Guid.NewGuid()));
            // One of three deleted leaves 2, counted through a new context.
            Assert.Equal(2, await new ErrorLogRepository(NewContext()).GetErrorCountAsync());
        }

        [Fact]
        public async Task Clearing_old_logs_removes_only_rows_past_the_cutoff()
        {
            var old = Log(DateTime.UtcNow.AddDays(-10));
            var recent = Log(DateTime.UtcNow.AddDays(-2));
            Db.ErrorLogs.AddRange(old, recent);
            await Db.SaveChangesAsync();
            var logs = new ErrorLogRepository(Db);

            // A 5-day cutoff removes the 10-day-old log and keeps the 2-day-old one. The result is
            // true because a row was removed.
            Assert.True(await logs.ClearOldErrorLogsAsync(5));
            Assert.Equal(recent.ErrorLogId, Assert.Single(await new ErrorLogRepository(NewContext()).GetAllErrorLogsAsync()).ErrorLogId);
            // Nothing is left past the cutoff, so the second call returns false.
            Assert.False(await logs.ClearOldErrorLogsAsync(5));
        }

        [Fact]
        public async Task The_logger_writes_exceptions_and_messages_that_the_store_reads_back()
        {
            var logger = new ErrorLogger(Db);
            var userId = Guid.NewGuid();
            // The outer message, the inner exception's message, the request path and the user id
            // are expected to land in separate columns.
            await logger.LogErrorAsync(new InvalidOperationException("outer", new ArgumentException("inner")), "PlaceOrder", "/orders", userId);
            // The message overload takes its level as a named argument and defaults to "Error"
            // otherwise, as the reads below rely on.
            await logger.LogErrorAsync("stock low", "CheckStock", errorLevel: "Warning");

            var logs = new ErrorLogRepository(NewContext());
            var error = Assert.Single(await logs.GetErrorLogsByLevelAsync("Error"));
            Assert.Equal(("outer", "PlaceOrder", "inner", "/orders", userId), (error.ErrorMessage, error.MethodName, error.InnerException, error.RequestPath, error.UserId));
            var warning = Assert.Single(await logs.GetErrorLogsByLevelAsync("Warning"));
            Assert.Equal(("stock low", "CheckStock"), (warning.ErrorMessage, warning.MethodName));
        }

        [Fact]
        public async Task The_logger_records_a_failed_save_while_its_changes_are_still_tracked()
        {
            // This order's save is expected to fail, and the order stays tracked in Db.
            Db.Orders.Add(new Order { OrderId = Guid.NewGuid(), UserId = Guid.NewGuid() });
            var failure = await Assert.ThrowsAsync<DbUpdateException>(() => Db.SaveChangesAsync());

            await new ErrorLogger(Db).LogErrorAsync(failure, "PlaceOrder");

            // Exactly one log is found, read through a new context.
            Assert.Equal("PlaceOrder", Assert.Single(await new ErrorLogRepository(NewContext()).GetAllErrorLogsAsync()).MethodName);
        }

        [Fact]
        public async Task A_failing_save_does_not_escape_the_logger()
        {
            // With the database dropped, every save the logger tries fails. The test passes only
            // if neither call throws.
            Db.Database.EnsureDeleted();
            var logger = new ErrorLogger(Db);

            await logger.LogErrorAsync(new Exception("lost"), "M");
            await logger.LogErrorAsync("lost", "M");
        }
    }
}
