/*
 * Exception for a failed HTTP exchange that keeps the response and builds its message from the
 * status code, request method and URI, leaving a part blank when it is null.
 */
using System;
using System.Net.Http;

namespace Autodesk.Otg.Client.Exceptions
{
    [Serializable]
    public class OtgClientException : Exception
    {
        public OtgClientException(HttpResponseMessage response)
            : base($"StatusCode: {response?.StatusCode}, RequestMethod: {response?.RequestMessage?.Method}, RequestUri: {response?.RequestMessage?.RequestUri}")
        {
            Response = response;
        }

        public HttpResponseMessage Response { get; }

    }

    
}
