using Autodesk.Http.DevPortal;

namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// Creates <see cref="IDerivativesClient"/> instances from REST client options and a pipeline builder.
    /// </summary>
    public interface IDerivativesClientFactory : IOAuth2ClientFactory<IDerivativesClient>
    {
    }
}
