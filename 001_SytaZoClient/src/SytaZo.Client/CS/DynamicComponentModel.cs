/*
 * Describes one component read from JSON: its order, type name and named parameters;
 * deserialization leaves the runtime Type unset.
 */
using System.Text.Json.Serialization;

namespace SytaZo.Client.CS;

public class DynamicComponentModel
{
    [JsonPropertyName("order")]
    public int Order { get; set; }

    [JsonPropertyName("type")]
    public string TypeAsString { get; set; }

    [JsonIgnore]
    public Type Type { get; set; }

    [JsonPropertyName("parameters")]
    public IDictionary<string, object> Parameters { get; set; }
}
