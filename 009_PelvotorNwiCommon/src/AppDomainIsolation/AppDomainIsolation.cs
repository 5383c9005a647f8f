using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Pelvotor.Nwi.Common.AppDomainIsolation.Internal;

namespace Pelvotor.Nwi.Common.AppDomainIsolation
{
    /// <summary>
    /// Carries a task result across the application domain boundary; the worker domain completes it
    /// by reference and the caller awaits it locally.
    /// </summary>
    public class TaskMarshaler<T> : MarshalByRefObject
    {
        private readonly TaskCompletionSource<T> _tcs = new TaskCompletionSource<T>();

        private CancellationToken _ct = new CancellationToken();
        private CancellationTokenRegistration _ctRegistration;
        private Cancelled _cancelledHandler = null;

        /// <summary>
        /// Exposing GetAwaiter lets callers await the marshaler directly.
        /// </summary>
        public TaskAwaiter<T> GetAwaiter()
        {
            return Task.GetAwaiter();
        }

        public ConfiguredTaskAwaitable<T> ConfigureAwait(bool continueOnCapturedContext)
        {
            return Task.ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Cancellation is forwarded through the handler, which only exists for workers using the
        /// token-taking RunAsync; with no handler this has no effect.
        /// </summary>
        public TaskMarshaler<T> Cancellable(CancellationToken ct)
        {
            _ct = ct;

            // An already cancelled token is handled at once, since registering it would run the
            // callback synchronously anyway.
            if (_ct.IsCancellationRequested)
            {
                _cancelledHandler?.Cancel();
            }
            else
            {
                _ctRegistration = _ct.Register(() =>
                {
                    _cancelledHandler?.Cancel();
                });
            }

            return this;
        }

        public void SetCancelledHandler(Cancelled cancelledHandler)
        {
            _cancelledHandler = cancelledHandler;
        }

        /// <summary>
        /// Reading the task tells the marshaler that the caller holds it, so it may be released.
        /// </summary>
        public Task<T> Task
        {
            get
            {
                if (Interlocked.Exchange(ref _taken, 1) == 0)
                {
                    Release();
                }
                return _tcs.Task;
            }
        }

        // Disconnected, and its token registration disposed, once the result is in and the caller
        // has taken the task, whichever comes last: a fast worker could otherwise disconnect it
        // before the caller had received it.
        private int _pending = 2;
        private int _taken;

        private void Release()
        {
            if (Interlocked.Decrement(ref _pending) == 0)
            {
                _ctRegistration.Dispose();
                System.Runtime.Remoting.RemotingServices.Disconnect(this);
            }
        }

        /// <summary>
        /// Release comes first so the remote object is released even if the task was already
        /// completed and SetResult throws.
        /// </summary>
        public void SetResult(T result)
        {
            // Let the lease expire so that the GC can reap the remote instance.
            Release();

            _tcs.SetResult(result);
        }

        public void SetException(Exception[] exception)
        {
            // Let the lease expire so that the GC can reap the remote instance.
            Release();

            _tcs.SetException(exception);
        }

        public void SetCanceled()
        {
            // Let the lease expire so that the GC can reap the remote instance.
            Release();

            _tcs.SetCanceled();
        }

        /// <summary>
        /// Returning null gives an infinite lease so the proxy stays valid for a long-running call
        /// until it is explicitly disconnected.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class ClientUtils : MarshalByRefObject
    {
        /// <summary>
        /// Runs in the client domain, so the marshaler lives there; the assembly-qualified type name
        /// must resolve there, its assembly loaded from the client's domain if need be.
        /// </summary>
        public object CreateTaskMarshaler(string wrappedTypeInfo)
        {
            var t = Type.GetType(wrappedTypeInfo);
            return Activator.CreateInstance(typeof(TaskMarshaler<>).MakeGenericType(t));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class Worker : MarshalByRefObject
    {
        private ClientUtils _clientUtils;

        public Worker(ClientUtils clientUtils)
        {
            _clientUtils = clientUtils;
        }

        /// <summary>
        /// The Cancelled object is created in the worker domain and reached from the client through
        /// the marshaler, letting a client token cancel worker code.
        /// </summary>
        public TaskMarshaler<T> RunAsync<T>(Func<CancellationToken, Task<T>> function)
        {
            var tm = (TaskMarshaler<T>)_clientUtils.CreateTaskMarshaler(typeof(T).AssemblyQualifiedName);

            var cs = new Cancelled();
            tm.SetCancelledHandler(cs);

            // The continuation follows the run's task, so a token cancelled before the run starts
            // or a function throwing before it returns its task still completes the marshaler.
            Task.Run(() =>
            {
                return function(cs.CancellationTokenSource.Token);
            }, cs.CancellationTokenSource.Token).ContinueWith(t =>
            {
                // Detaches the handler before disconnecting cs so a late client cancel does
                // not call a disconnected object.
                tm.SetCancelledHandler(null);
                System.Runtime.Remoting.RemotingServices.Disconnect(cs);
                SetTaskMarshalerResult(tm, t);
            });

            return tm;
        }

        public TaskMarshaler<T> RunAsync<T>(Func<Task<T>> function)
        {
            var tm = (TaskMarshaler<T>)_clientUtils.CreateTaskMarshaler(typeof(T).AssemblyQualifiedName);

            Task.Run(() =>
            {
                return function();
            }).ContinueWith(t =>
            {
                SetTaskMarshalerResult(tm, t);
            });

            return tm;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void SetTaskMarshalerResult<T>(TaskMarshaler<T> tm, Task<T> t)
        {
            if (t.IsFaulted)
            {
                // Passes the inner exceptions rather than the AggregateException so the awaiting
                // side sees the original errors.
                tm.SetException(t.Exception.InnerExceptions.ToArray());
            }
            else if (t.IsCanceled)
            {
                tm.SetCanceled();
            }
            else
            {
                tm.SetResult(t.Result);
            }
        }
    }

    public class Client
    {
        // ClientUtils is never unloaded, so that we don't hit any Marshal issues.
        private ClientUtils _clientUtils = new ClientUtils();
        private AppDomain _appDomain;

        public AppDomain CreateAppDomain(string applicationBase = null, string configFilename = null)
        {
            // SetupInformation returns a copy, so editing it does not alter the current domain.
            var info = AppDomain.CurrentDomain.SetupInformation;

            if (!String.IsNullOrEmpty(applicationBase))
                info.ApplicationBase = applicationBase;

            if (!String.IsNullOrEmpty(configFilename))
                info.ConfigurationFile = configFilename;

            _appDomain = AppDomain.CreateDomain("worker:" + Guid.NewGuid().ToString(), AppDomain.CurrentDomain.Evidence, info);

            return _appDomain;
        }

        /// <summary>
        /// The worker type must have a constructor taking ClientUtils, which is passed as the only
        /// argument.
        /// </summary>
        public T CreateWorker<T>(string assemblyName, string typeName)
        {
            var args = new[] { _clientUtils };
            return (T)_appDomain.CreateInstanceAndUnwrap(
                assemblyName,
                typeName,
                false,
                BindingFlags.Default,
                null,
                args,
                null,
                null);
        }
    }
}

namespace Pelvotor.Nwi.Common.AppDomainIsolation.Internal
{
    public class Cancelled : MarshalByRefObject
    {
        public CancellationTokenSource CancellationTokenSource => _cts;

        public void Cancel()
        {
            _cts.Cancel();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private CancellationTokenSource _cts = new CancellationTokenSource();
    }
}
