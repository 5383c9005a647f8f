// Stand-in for the outside helper library's caller location and scoped logging (Autodesk.Extensions.Logging.CallerLocation, ILogger.WithScope).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Autodesk.Extensions.Logging
{
    /// <summary>Where in the source a call was made; the compiler fills what the caller leaves out.</summary>
    public class CallerLocation
    {
        public CallerLocation([CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
        {
            MemberName = memberName;
            FilePath = filePath;
            LineNumber = lineNumber;
        }

        public string MemberName { get; }
        public string FilePath { get; }
        public int LineNumber { get; }

        public override string ToString() => $"{MemberName} ({Path.GetFileName(FilePath)}:{LineNumber})";
    }

    public static class LoggerScopeExtensions
    {
        /// <summary>A logger that writes each entry inside a scope naming <paramref name="location"/>.</summary>
        public static ILogger WithScope(this ILogger logger, CallerLocation location)
        {
            Check.IsNotNull(logger, nameof(logger));
            return new ScopedLogger(logger, new Dictionary<string, object>
            {
                ["CallerMemberName"] = location.MemberName,
                ["CallerFilePath"] = location.FilePath,
                ["CallerLineNumber"] = location.LineNumber,
            });
        }

        sealed class ScopedLogger : ILogger
        {
            readonly ILogger _inner;
            readonly IReadOnlyDictionary<string, object> _scope;

            public ScopedLogger(ILogger inner, IReadOnlyDictionary<string, object> scope)
            {
                _inner = inner;
                _scope = scope;
            }

            public IDisposable BeginScope<TState>(TState state) => _inner.BeginScope(state);

            public bool IsEnabled(LogLevel logLevel) => _inner.IsEnabled(logLevel);

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                using (_inner.BeginScope(_scope))
                {
                    _inner.Log(logLevel, eventId, state, exception, formatter);
                }
            }
        }
    }
}
