/*
 * Builds IDerivativesClient instances for the OAuth2 client-factory base class. The constructor
 * keeps the fluent REST client factory and the logger factory. CreateBare combines them with the
 * pipeline builder and options it is handed, and returns a new DerivativesClient on every call.
 */
using Autodesk.Http.Fluent;
using Autodesk.Http.DevPortal;
using Microsoft.Extensions.Logging;
using System;

namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// Implements a factory pattern for creating <see cref="IDerivativesClient"/>
    /// </summary>
    public class DerivativesClientFactory : OAuth2ClientFactoryBase<IDerivativesClient>, IDerivativesClientFactory
    {
        #region private fields

        private readonly IFluentRestClientFactory _fluentRestClientFactory;
        private readonly ILoggerFactory _loggerFactory;

        #endregion

        #region constructors

        /// <summary>
        /// Creates a new instance of a <see cref="DerivativesClientFactory"/>
        /// </summary>
        public
        DerivativesClientFactory(
            IServiceProvider serviceProvider,
            IFluentRestClientFactory fluentRestClientFactory,
            ILoggerFactory loggerFactory) : base(serviceProvider, false)
        {
            // Both checks run before either field is assigned, and each passes its parameter name
            // for the report.
            Extensions.Check.IsNotNull(loggerFactory,
                nameof(loggerFactory));

            Extensions.Check.IsNotNull(fluentRestClientFactory,
                nameof(fluentRestClientFactory));

            _fluentRestClientFactory = fluentRestClientFactory;
            _loggerFactory = loggerFactory;
        }
        #endregion

        #region Public methods

        /// <inheritdoc/>
        public override IDerivativesClient CreateBare(
            Http.RestClientOptions options,
            Http.Pipeline.IRestClientPipelineBuilder builder)
        {
            // Each call builds a new fluent client from the caller's builder and options; only the
            // two factories are shared between clients.
            var fluentClient = _fluentRestClientFactory.Create(builder, options);
            // The category is DerivativesClient's full type name, which is the name log filters
            // must match.
            var logger = _loggerFactory.CreateLogger<DerivativesClient>();

            return new DerivativesClient(fluentClient, logger);
        }

        #endregion
    }
}
