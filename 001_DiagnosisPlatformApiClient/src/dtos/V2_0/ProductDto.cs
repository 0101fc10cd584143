/*
 * Deserialisation target for product details.
 */
using System.Text.Json.Serialization;

namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class ProductDto
    {
        public bool? Basis { get; set; }
        public string InstallerTechnology { get; set; }
        /// <summary>
        /// The JSON field type binds to AppType, while the other two properties use their own
        /// names.
        /// </summary>
        [JsonPropertyName("type")]
        public string AppType { get; set; }
    }
}
