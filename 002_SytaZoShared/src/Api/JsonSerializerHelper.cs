using System.Text.Json;
using System.Text.Json.Serialization;

namespace SytaZo.Shared.Api;

public class JsonSerializerHelper
{
    /// <summary>
    /// Built on first access and then shared by every caller, so all API serialization uses one
    /// options instance.
    /// </summary>
    private static JsonSerializerOptions _serializerOptions;

    /// <summary>
    /// The default serializer options that are used when serializing and deserializing API responses.
    /// </summary>
    public static JsonSerializerOptions DefaultSerializerOptions =>
        _serializerOptions ??= new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase, //With this, instead of having to use [JsonPropertyName("...") for snake case we can just use camelcase
            Converters = { new JsonStringEnumConverter() } //Same for enums
        };
}
