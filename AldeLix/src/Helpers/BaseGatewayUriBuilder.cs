using AldeLix.Services.Singletones.SettingsService;

namespace AldeLix.Helpers
{
    public static class BaseGatewayUriBuilder
    {
        public static string Build()
        {
            var uriString =
                $"{(SettingsService.Instance.Config.UseHttpsConnection ? "https" : "http")}" +
                        $"://{SettingsService.Instance.Config.GatewayIp}" +
                        $":{SettingsService.Instance.Config.GatewayPort}";
            
            return uriString;
        }
    }
}
