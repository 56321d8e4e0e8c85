/*
 * JSON request subject that pairs a string id with a map from single characters to integers.
 */
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api.ShortUrl;

public class TokenSubject
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("tokenPairs")]
    public IDictionary<char, int> TokenPairs { get; set; }
}
