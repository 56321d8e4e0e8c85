/*
 * Token pair with UTC expiries, plus a refresh request carrying only the refresh token.
 */
namespace SytaZo.Shared.Api.Security;

public record Jwt(string AccessToken, string RefreshToken, DateTime AccessTokenExpiresOnUtc, DateTime RefreshTokenExpiresOnUtc);

public record RefreshCredentials(string RefreshToken);
