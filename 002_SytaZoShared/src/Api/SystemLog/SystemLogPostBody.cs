/*
 * Record that holds a log message, a SyslogLevel, exception and stack trace text, and the page and
 * application names.
 */
using Bonigi.Common;

namespace SytaZo.Shared.Api.SystemLog;

public record SystemLogPostBody(string Message, SyslogLevel Level, string Exception, string Page, string Stacktrace, string Application);
