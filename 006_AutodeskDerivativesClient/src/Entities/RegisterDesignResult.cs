/*
 * Pairs a RegisterDesignResponse with its parsed RegisterDesignResponseBody.
 */
using Autodesk.Http;

namespace Autodesk.Derivatives.Client.Entities
{
    public class RegisterDesignResult
    {
        public RegisterDesignResponse Response { get; set; }

        public RegisterDesignResponseBody Body { get; set; }
    }
}
