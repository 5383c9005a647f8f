using System.Runtime.CompilerServices;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Worker;

/// <summary>
/// Base for service clients holding one typed client per sign-in host and a token shared by the
/// token handlers of every rebuilt pipeline.
/// </summary>
public abstract class Client<T>
{
    protected T _client;
    protected Host _ssoHost;
    // A handler can sit in only one pipeline, so each read gives a fresh handler over the one token.
    protected TokenSource _token => new(_tokenValue);
    private readonly StrongBox<string> _tokenValue = new();
    private readonly object _lock = new();

    protected abstract void BuildClient(Host ssoHost);

    protected void SetToken(string token, Host ssoHost)
    {
        // Lock prevents concurrent callers from building the client twice; the token itself is set
        // outside the lock, so the last caller's token is used by all requests in flight.
        lock (_lock)
        {
            if (_client == null || _ssoHost != ssoHost)
            {
                BuildClient(ssoHost);
                _ssoHost = ssoHost;
            }
        }
        // Every handler reads the shared token, so updating it applies to the current client
        // without another rebuild.
        _token.Token = token;
    }
}
