/*
 * Tests token generation and validation and short URL creation and decoding, including the
 * messages for empty or duplicate subjects, tokens and targets.
 */
using SytaZo.Shared.Api.ShortUrl;
using SytaZo.Shared.Api.TokenGenerator;

namespace SytaZo.Tests.Shared;

public class TokenGeneratorAndShortUrlTests : ServerContext
{
    /// <summary>
    /// Maps 'C' to the given contact id and 'U' to 1.
    /// </summary>
    private static TokenSubject Subject(string id, int contactId) => new() { Id = id, TokenPairs = new Dictionary<char, int> { ['C'] = contactId, ['U'] = 1 } };

    private static GenerateTokenPost Tokens(params TokenSubject[] subjects) => new() { Subjects = subjects, CustomRules = [] };

    [Fact]
    public async Task GeneratedTokens_Validate_AndAnUnknownContactIsAnError()
    {
        await SignInAsync();

        // Tokens are returned in the same order as the subjects. The subject with contact 999 is
        // returned with HasError set instead of failing the whole call.
        var tokens = (await Api.TokenGenerator.GenerateTokensAsync(Tokens(Subject("XX", 1), Subject("YY", 999)))).Item!;

        Assert.Equal([("XX", false), ("YY", true)], tokens.Select(t => (t.Identifier, t.HasError)));
        // A generated token validates; a made-up string does not. The results are returned in
        // input order.
        var valid = (await Api.TokenGenerator.ValidateTokensAsync(new([tokens[0].Value, "C1U1-falsk"], []))).Item!;
        Assert.Equal([true, false], valid.Select(v => v.IsValid));
    }

    [Fact]
    public async Task ShortUrl_DecodesToItsTarget()
    {
        await SignInAsync();

        // Asks for one short URL with target type event and id 1.
        var shortUrl = Assert.Single((await Api.ShortUrl.GenerateShortUrlsAsync(new([new("a", "event", [1], null!)]))).Item!);

        Assert.Equal("insamling.hjalpforeningen.example", shortUrl.ShortUri.Host);
        // Decoding the short URI returns the full target URL in Value.
        var target = (await Api.ShortUrl.DecodeShortUrlAsync(shortUrl.ShortUri)).Item!.Value;
        Assert.Equal("https://insamling.hjalpforeningen.example/event/1", target!.AbsoluteUri);
    }

    [Fact]
    public async Task ArgumentChecks_FailWithoutCallingTheServer()
    {
        Assert.Equal("Atleast 1 subject is required", (await Api.TokenGenerator.GenerateTokensAsync(Tokens())).Description);
        // Subject Ids must be unique within one call, even when the contact ids differ. Target Ids
        // on short URLs follow the same rule.
        Assert.Equal("Each Id for your subjects must be unique", (await Api.TokenGenerator.GenerateTokensAsync(Tokens(Subject("XX", 1), Subject("XX", 2)))).Description);
        Assert.Equal("Atleast 1 token is required", (await Api.TokenGenerator.ValidateTokensAsync(new([], []))).Description);
        Assert.Equal("Atleast 1 target is required", (await Api.ShortUrl.GenerateShortUrlsAsync(new([]))).Description);
        Assert.Equal("Each Id for your targets must be unique",
            (await Api.ShortUrl.GenerateShortUrlsAsync(new([new("a", "event", [1], ""), new("a", "event", [2], "")]))).Description);
    }
}
