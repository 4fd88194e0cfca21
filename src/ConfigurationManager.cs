using Microsoft.Extensions.Configuration;

namespace DRAVIRIO.Tickets.API
{
    /// <summary>
    /// The app's configuration (appsettings.json and what the host adds), set once at start.
    /// </summary>
    public static class ConfigurationManager
    {
        public static IConfiguration AppSetting { get; set; }
    }
}
