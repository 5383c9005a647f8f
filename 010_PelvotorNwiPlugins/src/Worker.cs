/*
 * Creates one worker in a separate application domain and exposes its IWorker proxy. Initialise
 * must run before Instance is read, because Instance dereferences _instance without a null check.
 * The constructor sets up the domain from the worker sub-directory beside this assembly, with the
 * worker's config file. It then asks Client to create the named worker type from the named
 * assembly as an IWorker.
 */
using System.IO;
using System.Reflection;
using Pelvotor.Nwi.Common;
using Pelvotor.Nwi.Common.AppDomainIsolation;

namespace Pelvotor.Nwi.Plugins
{
    public class Worker
    {
        public static void Initialise()
        {
            // Later calls keep the first Worker, so the application domain is created only once.
            if (_instance == null)
            {
                _instance = new Worker();
            }
        }

        public static IWorker Instance
        {
            get =>
                _instance._proxy;
        }

        #region Private

        private Worker()
        {
            string subDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), WORKER_SUB_DIR);

            var client = new Client();
            client.CreateAppDomain(subDir, WORKER_ASSEMBY_CONFIG_FILENAME);
            _proxy = client.CreateWorker<IWorker>(WORKER_ASSEMBLY_NAME, WORKER_TYPE);
        }

        private static readonly string WORKER_ASSEMBLY_NAME = "Pelvotor.Nwi.Worker";
        private static readonly string WORKER_TYPE = "Pelvotor.Nwi.Worker.Worker";
        private static readonly string WORKER_ASSEMBY_CONFIG_FILENAME = "Pelvotor.Nwi.Worker.dll.config";
        private static readonly string WORKER_SUB_DIR = "worker";

        private static Worker _instance;
        private IWorker _proxy;
        #endregion
    }
}
