using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using WELSANEX.BL.Mgr;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.UI.WIN.REPORTS
{
    public class ReportMgr
    {
        /// <summary>
        /// Writes the devices' latest moving availability to Name_yyyyMMddHHmmss.csv in the ReportsFolder (appSettings)
        /// and mails it to the recipients (";"-separated), if any, as mailSettings say. Returns the file's path.
        /// </summary>
        public string RaportToFile(StatisticsRaportSnapshotCfg cfg, string recipients)
        {
            // An absolute ReportsFolder replaces the base directory in Path.Combine. A missing
            // setting (null) makes it throw.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ReportsFolder"]);
            Directory.CreateDirectory(folder);
            // Time is kept to the second, so two reports of one name in the same second write the
            // same file.
            string fileName = Path.Combine(folder, string.Format("{0}_{1:yyyyMMddHHmmss}.csv", cfg.Name, DateTime.Now));
            var lines = new List<string> { "Device;Availability" };
            // Invariant culture keeps the output the same on every machine: 97.456 gives "97.46".
            using (var session = new SessionWelsanex())
                lines.AddRange(DeviceAvailabilityStatisticMgr.GetLatestMovingStatistics(session)
                    .Select(s => string.Format(CultureInfo.InvariantCulture, "{0};{1:0.00}", s.Device.Name, s.Availability)));
            File.WriteAllLines(fileName, lines);

            // Null recipients means no mail, and empty entries drop out: "A;;B;" gives two
            // addresses.
            string[] addresses = (recipients ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (addresses.Length > 0)
            {
                // SmtpClient as mailSettings say: Mono's SmtpClient reads the section's network part (host, port, SSL, credentials), not the delivery method
                var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                using (var message = new MailMessage { From = new MailAddress(smtp.From), Subject = cfg.Name, Body = Path.GetFileName(fileName) })
                using (var client = new SmtpClient(smtp.Network.Host, smtp.Network.Port)
                {
                    DeliveryMethod = smtp.DeliveryMethod,
                    PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation
                })
                {
                    foreach (string address in addresses)
                        message.To.Add(address.Trim());
                    // The attachment reads the file just written, and disposing the message
                    // releases it.
                    message.Attachments.Add(new Attachment(fileName));
                    client.Send(message);
                }
            }
            return fileName;
        }
    }
}
