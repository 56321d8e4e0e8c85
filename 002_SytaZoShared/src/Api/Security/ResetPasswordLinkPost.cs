/*
 * Carries a user name and email address; the record declares no extra members.
 */
namespace SytaZo.Shared.Api.Security;

public record ResetPasswordLinkPost(string UserName, string EmailAddress)
{
    
}
