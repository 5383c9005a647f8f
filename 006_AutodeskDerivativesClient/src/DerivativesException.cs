using Autodesk.Http.Fluent;
using System.Net.Http;

namespace Autodesk.Derivatives.Client
{
    /// <summary>
    /// A failing answer of the derivative service, with the x-ads-troubleshooting summary when it had one.
    /// </summary>
    public class DerivativesException : FluentRestException
    {
        public DerivativesException(HttpResponseMessage response, string message, string errorSummary) : base(response, message)
        {
            ErrorSummary = errorSummary;
        }

        public string ErrorSummary { get; }
    }

    /// <summary>
    /// The derivative service refused a registration (400).
    /// </summary>
    public class RegistrationFailedException : DerivativesException
    {
        public RegistrationFailedException(HttpResponseMessage response, string message, string errorSummary) : base(response, message, errorSummary)
        {
        }
    }
}
