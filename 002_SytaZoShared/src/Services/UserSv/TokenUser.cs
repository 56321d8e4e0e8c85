/*
 * Defines an immutable record describing an authenticated user's identity and permissions.
 */
namespace SytaZo.Shared.Services.UserSv
{
    public record class TokenUser(IReadOnlyCollection<string> Permissions, int AdminLevel, string AuthenticationMethod, int ContactId, bool IsAuthenticated, int UserId, string UserName)
    {
    }
}
