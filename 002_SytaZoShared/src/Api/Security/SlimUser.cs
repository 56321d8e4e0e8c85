/*
 * Carries a user's user and contact ids, first and last name, and organization.
 */
namespace SytaZo.Shared.Api.Security;

public record SlimUser(int UserId, int ContactId, string FirstName, string LastName, string Organization);
