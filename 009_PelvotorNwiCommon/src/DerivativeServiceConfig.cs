/*
 * Carries CDN and Apigee host and path strings plus a string-to-string dictionary of headers;
 * nothing here validates or combines them.
 */
using System;
using System.Collections.Generic;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class DerivativeServiceConfig
    {
        public string CdnHost { get; set; }

        public string CdnDerivativesPath { get; set; }

        public string ApigeeHost { get; set; }

        public string ApigeeBasePath { get; set; }

        public Dictionary<string, string> ApigeeHeaders { get; set; }
    }
}
