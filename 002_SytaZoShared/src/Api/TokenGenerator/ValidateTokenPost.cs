/*
 * Request record that carries the tokens to validate together with a list of custom ITokenRule
 * instances.
 */
using Bonigi.Common;

namespace SytaZo.Shared.Api.TokenGenerator;

public record ValidateTokenPost(IEnumerable<string> Tokens, IList<ITokenRule> CustomRules);
