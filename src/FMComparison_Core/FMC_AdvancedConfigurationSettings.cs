/*
 * Wraps a single Json.NET JObject payload in one public field.
 */
namespace FMComparison_Core
{
    using Newtonsoft.Json.Linq;

    public class FMC_AdvancedConfigurationSettings
    {
        public JObject Payload;
    }
}
