/*
 * Sample provider. TemplateDispatcher creates it with a logger and an identity, hands it a
 * sequential item number through Prepare, and Process logs that item. Prepare must run before
 * GetExpectedFinishDateTime, which counts from the preparation time.
 */
using System;
using WELSANEX.BL.Common;
using WELSANEX.SERVICES.BL;

namespace WELSANEX.SERVICES.TEMPLATE
{
    /// <summary>
    /// Wzorzec providera: przetwarza element przekazany przez dispatcher
    /// </summary>
    public class TemplateProvider : ProviderInterface
    {
        private readonly LoggerInterface logger;
        private readonly string identity;
        private DateTime prepared;

        public TemplateProvider(LoggerInterface logger, string identity)
        {
            this.logger = logger;
            this.identity = identity;
        }

        public int Item { get; private set; }

        public string ThreadDebugInfo
        {
            get { return "Item=" + Item; }
        }

        public void Prepare(int item)
        {
            Item = item;
            prepared = DateTime.Now;
        }

        public DateTime GetExpectedFinishDateTime()
        {
            // Finish is expected one minute after Prepare; before any Prepare the result is one
            // minute past DateTime.MinValue.
            return prepared.AddMinutes(1);
        }

        public void Process()
        {
            logger.LogInfo(this, string.Format("Provider {0} processed item {1}", identity, Item));
        }

        public string GetIdentityData()
        {
            // An identity of "3" gives ".P3".
            return ".P" + identity;
        }

        public void Stop()
        {
        }
    }
}
