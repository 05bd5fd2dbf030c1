namespace Quavolia.Photon
{
    /// <summary>
    /// Gets Loggers for use by classes.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Returns a new UnityLogger on every call; none are shared or cached.
        /// </summary>
        public static ILogger GetCurrentClassLogger()
        {
            return new UnityLogger();
        }
    }
}
