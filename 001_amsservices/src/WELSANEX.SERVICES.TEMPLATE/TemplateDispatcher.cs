using WELSANEX.BL.Common;
using WELSANEX.SERVICES.BL;

namespace WELSANEX.SERVICES.TEMPLATE
{
    /// <summary>
    /// Wzorzec modułu: dispatcher, który zawsze ma pracę, i jego providerzy.
    /// A real module looks for work in Start (devices due, jobs queued) and hands it over in PrepareProvider.
    /// </summary>
    public class TemplateDispatcher : DispatcherInterface
    {
        private LoggerInterface logger;
        private int lastItem;

        public void Init(LoggerInterface logger, DispatcherCfg configuration)
        {
            this.logger = logger;
            logger.LogInfo(this, "Init " + configuration.ServiceName);
        }

        public ProviderInterface CreateProvider(string identity)
        {
            return new TemplateProvider(logger, identity);
        }

        public bool Start()
        {
            return true;
        }

        public void PrepareProvider(ProviderInterface provider)
        {
            ((TemplateProvider)provider).Prepare(++lastItem);
        }

        public void Stop()
        {
            logger.LogInfo(this, "Stop");
        }
    }
}
