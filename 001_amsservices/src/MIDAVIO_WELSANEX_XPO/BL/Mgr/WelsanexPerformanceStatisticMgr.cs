/*
 * Appends timing lines to one file per component; a component must be registered with its file
 * before its timings are written.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace WELSANEX.BL.Mgr
{
    /// <summary>
    /// Czasy wykonania operacji komponentu, linia "czas;operacja;ms" w pliku komponentu
    /// </summary>
    public class WelsanexPerformanceStatisticMgr
    {
        private static readonly ConcurrentDictionary<string, string> components = new ConcurrentDictionary<string, string>();

        public static void RegisterComponent(string name, string fileName)
        {
            // The file is placed under the application base folder, and registering the same name
            // again replaces its file.
            components[name] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        public static void WritePerformanceStatistic(string name, string operation, long miliseconds)
        {
            string fileName;
            // Names that were never registered are dropped silently. The lock keeps concurrent
            // appends in this process from interleaving.
            if (components.TryGetValue(name, out fileName))
                lock (components)
                    File.AppendAllText(fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss};{1};{2}{3}", DateTime.Now, operation, miliseconds, Environment.NewLine));
        }
    }
}
