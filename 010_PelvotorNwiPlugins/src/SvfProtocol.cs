/*
 * Serves byte-range reads of a remote resource over HTTP as a read-only file protocol handle, and
 * defines plain data holders for model sets and cached URL details. Read builds a GET request
 * carrying a bearer token from TokenSource and, when given, an ACM scopes header. It passes a
 * request factory and a response handler to WebRequestRetry and returns the result of MakeRequest.
 * Write always refuses, and Close always reports success.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Caching;
using System.Runtime.Serialization.Json;
using System.Web;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Plugins;
using Pelvotor.Nwi.Common;
using Microsoft.Web.WebView2.Core;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelsData
    {
        public Guid ModelSetId { get; set; }
        public int? ModelSetVersion { get; set; }
        public System.Collections.Generic.List<ModelData> Models { get; set; }
        public bool IsExplicit { get; set; }
    }

    internal class SvfFileProtocolHandle : FileProtocolHandle
    {
        private readonly string _url;
        private readonly string _acmScopes;

        public SvfFileProtocolHandle(string url, string acmScopes)
        {
            _url = url;
            _acmScopes = acmScopes;
        }

        public override bool Write(byte[] data, ulong offset, ulong count)
        {
            // Writing is never supported, so callers always get false here.
            return false;
        }

        public override bool Close()
        {
            return true;
        }

        public override bool Read(byte[] data, ulong offset, ulong count)
        {
            var request = new WebRequestRetry(
                "SvfFileProtocolHandle.Read",
                BrowserApplication.Instance.Application,
                () =>
                {
                    var req = WebRequest.Create(_url) as HttpWebRequest;

                    req.Method = "GET";
                    req.Headers.Add("Authorization", "Bearer " + TokenSource.GetToken());
                    if (!string.IsNullOrWhiteSpace(_acmScopes))
                    {
                        req.Headers.Add("x-ads-acm-scopes", _acmScopes);
                    }

                    // Decompression is off, so the bytes copied are the raw bytes that the range
                    // names.
                    req.AutomaticDecompression = DecompressionMethods.None;
                    // The range end is inclusive, so offset 100 and count 50 request bytes 100
                    // through 149.
                    req.AddRange((long)offset, (long)(offset + count) - 1);

                    return req;
                },
                webResponse =>
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        int offsetBuffer = 0;
                        int remainingCount = (int)count;

                        // A single stream read may return fewer bytes than asked. The loop fills
                        // data from index 0 until count bytes have arrived, whatever the file
                        // offset.
                        do
                        {
                            int bytesRead = responseStream.Read(data, offsetBuffer, remainingCount);
                            // If the stream ends before count bytes arrive, this throws rather
                            // than leave the buffer partly filled.
                            if (bytesRead == 0)
                            {
                                throw new InvalidOperationException();
                            }

                            offsetBuffer += bytesRead;
                            remainingCount -= bytesRead;
                        }
                        while (remainingCount > 0);
                    }
                }
            );

            // Any exception from the request or the copy is logged and reported as a failed read.
            try
            {
                return request.MakeRequest().Result;
            }
            catch (Exception ex)
            {
                BrowserApplication.Instance.Application.LogLine("Error in Read : " + ex);
                return false;
            }
        }
    }

    public class UrlCacheData
    {
        public string DisplayName { get; set; }
        public string SvfUrn { get; set; }
        public ulong Size { get; set; }
        public string RevisionId { get; set; }
        public DateTime ModificationTime { get; set; }
    }
}
