using WELSANEX.BL.Common;

namespace WELSANEX.SERVICES.BL
{
    /// <summary>
    /// Moduł usługi: szuka pracy i przygotowuje dla niej providerów
    /// </summary>
    public interface DispatcherInterface
    {
        void Init(LoggerInterface logger, DispatcherCfg configuration);
        ProviderInterface CreateProvider(string identity);
        /// <summary>true: there is work for a provider</summary>
        bool Start();
        void PrepareProvider(ProviderInterface provider);
        void Stop();
    }
}
