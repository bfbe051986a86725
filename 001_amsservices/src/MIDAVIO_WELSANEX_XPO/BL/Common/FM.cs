namespace WELSANEX.BL.Common
{
    /// <summary>
    /// Wspólna instancja managera T
    /// </summary>
    public static class FM<T> where T : new()
    {
        private static readonly T instance = new T();

        public static T Get
        {
            get { return instance; }
        }
    }
}
