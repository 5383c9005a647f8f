/*
 * Hands out an SSO token through static methods backed by one shared instance. A new token is
 * fetched when none is cached, when the cached one is 10 or more seconds old, or when a fresh one
 * is demanded; otherwise the cached value is returned. GetCommonServicesHost returns Production
 * only when a GUI exists and reports a production server, and Staging otherwise.
 */
using System;
using Autodesk.Pelvotor.Api;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    public class TokenSource
    {
        private static TokenSource _instance = new();
        private string _cachedToken;
        private DateTime _lastRefreshTime;

        public static string GetToken()
        {
            return _instance.GetTokenImpl();
        }

        public static string GetFreshToken()
        {
            return _instance.GetTokenImpl(true);
        }

        public static Host GetCommonServicesHost()
        {
            if (Autodesk.Pelvotor.Api.Application.Gui == null ||
                ServerType.Production != Autodesk.Pelvotor.Api.Application.Gui.ServerType)
            {
                return Host.Staging;
            }

            return Host.Production;
        }

        private string GetTokenImpl(bool forceRefresh = false)
        {
            if (forceRefresh || string.IsNullOrEmpty(_cachedToken) || (DateTime.UtcNow - _lastRefreshTime).TotalSeconds >= 10)
            {
                lock (this)
                {
                    _cachedToken = SSO.GetToken();
                    _lastRefreshTime = DateTime.UtcNow;
                }
            }

            return _cachedToken;
        }
    }
}
