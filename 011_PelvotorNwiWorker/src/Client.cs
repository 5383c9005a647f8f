using System.Threading;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Worker;

/// <summary>
/// Base for service clients holding one typed client per sign-in host and a token, one per call
/// flow, read by the token handlers of every rebuilt pipeline.
/// </summary>
public abstract class Client<T>
{
    protected T _client;
    protected Host _ssoHost;
    // A handler can sit in only one pipeline, so each read gives a fresh handler over the one token.
    protected TokenSource _token => new(_tokenValue);
    private readonly AsyncLocal<string> _tokenValue = new();
    private readonly object _lock = new();

    protected abstract void BuildClient(Host ssoHost);

    protected void SetToken(string token, Host ssoHost)
    {
        // Lock prevents concurrent callers from building the client twice; the token itself is set
        // outside the lock, in the caller's own flow, so concurrent callers each send their own.
        lock (_lock)
        {
            if (_client == null || _ssoHost != ssoHost)
            {
                BuildClient(ssoHost);
                _ssoHost = ssoHost;
            }
        }
        // Every handler reads the calling flow's token, so setting it applies to the current client
        // without another rebuild.
        _token.Token = token;
    }
}
