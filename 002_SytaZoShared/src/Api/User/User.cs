/*
 * Holds an immutable user record with account, client, culture and time zone data, plus an
 * extension that rebuilds the user's time zone from its serialized string without throwing.
 */
namespace SytaZo.Shared.Api.User;

public record User(int UserId, string Username, int FkClientId, string Email, DateTime? Created, DateTime? LastLogin,
    DateTime? LastPasswordChange, int FailedPasswordAttempts, bool IsLocked, bool IsActive, Guid? Guid, int FkContactId,
    string CultureCode, bool TermsAccepted, DateTime RecordInsertDate, DateTime? RecordUpdateDate, int? RecordFkUserId,
    string ClientDomain, string ClientShortName, string ClientSubdomain, string TimeZoneId, string TimeZoneSerializedString);

public static class UserExtensions
{
    public static TimeZoneInfo GetTimeZone(this User user, out bool isException, out Exception exception)
    {
        try
        {
            // Out parameters must be assigned on every path, so they are set before parsing can
            // fail.
            isException = false;
            exception = null;
            return TimeZoneInfo.FromSerializedString(user.TimeZoneSerializedString);
        }
        catch (Exception ex)
        {
            isException = true;
            exception = ex;
            // On any parse failure, the caller gets the machine's local zone, and only isException
            // shows it isn't the user's own zone.
            return TimeZoneInfo.Local;
        }
    }
}
