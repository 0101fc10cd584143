/*
 * Proxy configuration read from JSON; every property is nullable, so a missing field stays null
 * instead of defaulting to zero or false.
 */
using System.Collections.Generic;

namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class ProxySettingsDto
    {
        public string? Address { get; set; }

        public int? Port { get; set; }

        public string? Username { get; set; }

        public string? Password { get; set; }

        public bool? Enabled { get; set; }

        public List<string>? ByPassList { get; set; }
    }
}
