/*
 * Token generation request body with JSON names subjects and customRules; both properties stay
 * null when their key is absent.
 */
using System.Text.Json.Serialization;

using Bonigi.Common;

namespace SytaZo.Shared.Api.ShortUrl;

public class GenerateTokenPost
{
    [JsonPropertyName("subjects")]
    public IEnumerable<TokenSubject> Subjects { get; set; }

    [JsonPropertyName("customRules")]
    public IList<ITokenRule> CustomRules { get; set; }        
}
