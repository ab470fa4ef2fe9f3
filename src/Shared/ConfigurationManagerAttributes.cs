/*
 * Holds one optional integer Order; null leaves it unset.
 */
#nullable enable

namespace EliteLevels.Shared
{
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;
    }
}
