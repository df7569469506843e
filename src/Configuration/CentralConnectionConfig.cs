namespace Thrift.Configuration
{
    /// <summary>
    /// The settings of the whole cluster, which a game sets at start-up from its own settings file
    /// or code, before it asks for any server or client.
    /// </summary>
    public static class CentralConnectionConfig
    {
        public static CentralHubConfig config;
    }
}
