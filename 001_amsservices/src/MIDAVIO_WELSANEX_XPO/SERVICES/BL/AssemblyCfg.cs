namespace WELSANEX.SERVICES.BL
{
    /// <summary>
    /// Assembly modułu, ścieżka względem katalogu usługi
    /// </summary>
    public class AssemblyCfg
    {
        public string Path;
    }
}
