/*
 * Ties the LogId enum to logging and to named requests. LogDebug turns a LogId into an EventId
 * before logging. The first BuildRequest names a fluent request from a member's LoggingIdAttribute
 * string. The second logs a debug message inside a caller-location scope and then delegates to the
 * first. WithRegionFromProperties copies an optional "region" property onto a request as a header.
 */
using Autodesk.Extensions;
using Autodesk.Extensions.Logging;
using Autodesk.Http.Fluent;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Autodesk.Derivatives.Client.Logging
{
    /// <summary>
    /// Creates a loging id that will always be less than 100 * <see cref="LoggingIdAttribute.DerivativesId"/> such that a loglevel 
    /// can be specified to log all messags lower than it to the Autodesk.Derivatives.Client Logging category.
    /// </summary>
    public class LoggingIdAttribute : EventIdAttribute
    {
        /// <summary>
        /// A constant base for <see cref="EventId"/>.
        /// </summary>
        public static readonly int DerivativesId = 312495763;

        /// <inheritdocs/>
        public LoggingIdAttribute(string value) : base(DerivativesId, value) { }
    }

    /// <summary>
    /// Use to tag <see cref="ILogger"/> events with a consistent identifier. 
    /// </summary>
    public static class
    LoggerExtensions
    {
        public static void
        LogDebug(
            this ILogger logger,
            LogId id,
            string message,
            params object[] args)
        {
            Check.IsNotNull(logger,
                nameof(logger));

            // The number and the name both come from EventIdEnum<LogId> lookups on the same
            // member, so every call with one LogId carries the same EventId.
            var eventId = new EventId(EventIdEnum<LogId>.GetId(id), EventIdEnum<LogId>.GetName(id));

            // The argument is an EventId, so this binds to the Microsoft.Extensions.Logging
            // overload and does not recurse; the template and args pass through unformatted.
            logger.LogDebug(eventId, message, args);
        }
    }

    /// <summary>
    /// Used to extend <see cref="IExtendableFluentRestClient" /> that represent Autodesk's REF api. These extensions
    /// leverage the <see cref="EventId" /> in the <see cref="ILoggerFactory" /> and of the format LoggingIdAttribute.DerivativesId + 
    /// Index * 100. When used in conjunction with a <see cref="LogLevelFilter"/> the appropriate messages can be filtered.
    /// </summary>
    public static class
    FluentExtensions
    {
        /// <summary>
        /// Constructs a request on the <paramref name="client"/> with the given <paramref name="id"/>.
        /// </summary>
        /// <param name="client">The <see cref="IExtendableFluentRestClient"/> to logger extension on</param>
        /// <param name="id">The <see cref="LogId"/> of type <see cref="LoggingIdAttribute"/>that this request represents.</param>
        public static ISelectMethod
        BuildRequest(
            this IExtendableFluentRestClient client,
            LogId id)
        {
            Check.IsNotNull(client,
                nameof(client));

            // The request is named by the member's LoggingIdAttribute string, not by its number.
            var metadataName = Enum<LogId>.ToString<LoggingIdAttribute>(id);

            // The argument is a string, so this calls the client's name-based BuildRequest and not
            // this overload.
            return client.BuildRequest(metadataName);
        }


        /// <summary>
        /// Constructs a request on the <paramref name="client"/> with the given <paramref name="logId"/>, sending diagnostics 
        /// to the <paramref name="logger"/>
        /// </summary>
        /// <param name="client">The <see cref="IExtendableFluentRestClient"/> to logger extension on</param>
        /// <param name="logId">The <see cref="LogId"/> of type <see cref="LoggingIdAttribute"/>that this request represents.</param>
        public static ISelectMethod
        BuildRequest(
            this IExtendableFluentRestClient client,
            CallerLocation callerLocation,
            ILogger logger,
            LogId logId,
            string logMessageTemplate,
            params object[] logArgs)
        {
            Check.IsNotNull(client,
                nameof(client));

            Check.IsNotNull(callerLocation,
                nameof(callerLocation));

            // Logging happens first, so the debug entry is written even if building the request
            // then fails.
            logger.WithScope(callerLocation).LogDebug(logId, logMessageTemplate, logArgs);

            // Delegates to the single-id overload, which checks the client again and resolves the
            // request name.
            return client.BuildRequest(logId);
        }

        /// <summary>
        /// As above, for the calls of <see cref="DerivativesClient"/>, which pass no location: the
        /// location names the request's <paramref name="logId"/>.
        /// </summary>
        public static ISelectMethod
        BuildRequest(
            this IExtendableFluentRestClient client,
            ILogger logger,
            LogId logId,
            string logMessageTemplate,
            params object[] logArgs) =>
            client.BuildRequest(new CallerLocation(logId.ToString(), nameof(DerivativesClient)), logger, logId, logMessageTemplate, logArgs);

        /// <summary>
        /// Parses input options for region header and returns the request builder with a header for the given region in addition
        /// to all previously set headers.
        /// </summary>
        public static IInvoke
        WithRegionFromProperties(
            this IInvoke requestBuilder,
            IDictionary<string, object> properties)
        {
            // A null builder yields null instead of an exception, so callers must check the
            // result.
            if (requestBuilder is null)
                return null;

            object propertyValue;

            // Key matching follows the dictionary's own comparer. With the default comparer,
            // {"region": "EMEA"} adds the header but {"Region": "EMEA"} does not.
            if (properties != null && properties.TryGetValue("region", out propertyValue))
            {
                // A non-string value is sent as its ToString text; a null value adds no header.
                if (propertyValue != null) 
                    return requestBuilder.WithHeader("region", propertyValue.ToString());
            }

            return requestBuilder;
        }
    }
}
