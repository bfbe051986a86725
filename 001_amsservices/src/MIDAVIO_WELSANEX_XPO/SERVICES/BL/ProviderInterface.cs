using System;

namespace WELSANEX.SERVICES.BL
{
    /// <summary>
    /// Wykonuje pracę przygotowaną przez dispatcher, we własnym wątku
    /// </summary>
    public interface ProviderInterface
    {
        string ThreadDebugInfo { get; }
        DateTime GetExpectedFinishDateTime();
        void Process();
        string GetIdentityData();
        void Stop();
    }
}
