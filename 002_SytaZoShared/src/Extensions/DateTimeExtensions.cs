using SytaZo.Shared.Api;
using System.Dynamic;
using System.Text.Json;

namespace SytaZo.Shared.Extensions;

public static class DateTimeExtensions
{
    /// <summary>
    /// HH is a 24-hour clock, so 21:05 prints as "21:05". No provider is passed, so ':' becomes the
    /// current culture's time separator.
    /// </summary>
    public const string BonigiDateTimeFormat = "yyyy-MM-dd, HH:mm";
    public const string BonigiDateOnlyFormat = "yyyy-MM-dd";

    /// <summary>
    /// Formats a date to 2025-01-01, 09:30
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static string AsBonigiDateTimeFormat(this DateTime dateTime) => dateTime.ToString(BonigiDateTimeFormat);

    public static string AsBonigiDateOnlyFormat(this DateTime dateTime) => dateTime.ToString(BonigiDateOnlyFormat);

    /// <summary>
    /// Converts a UTC datetime to the user's timezone
    /// </summary>
    /// <param name="utcDatetime"></param>
    /// <param name="userTimezone"></param>
    /// <returns></returns>
    public static DateTime ToUserTimezone(this DateTime utcDatetime, TimeZoneInfo? userTimezone)
    {
        try
        {
            // A null timezone returns the input unchanged, so the caller gets the UTC value back.
            if (userTimezone == null)
                return utcDatetime;
            // Failures, such as a Local-kind input, are rethrown with the input value in the
            // message.
            return TimeZoneInfo.ConvertTimeFromUtc(utcDatetime, userTimezone);
        }
        catch (Exception e)
        {
            throw new Exception("Error in GlobalClasses.Functions.ToUserTimezone(): " + utcDatetime.ToString(),
                innerException: e);
        }
    }
    
    
    /// <summary>
    /// Converts a datetime in the user's timezone to UTC Datetime
    /// </summary>
    /// <param name="userDatetime"></param>
    /// <param name="userTimezone"></param>
    /// <returns></returns>
    public static DateTime ToUtcTimezone(this DateTime userDatetime, TimeZoneInfo? userTimezone)
    {
        try
        {
            // A null timezone returns the input unchanged and does no conversion.
            if (userTimezone == null)
                return userDatetime;
            return TimeZoneInfo.ConvertTimeToUtc(userDatetime, userTimezone);
        }
        catch (Exception e)
        {
            throw new Exception("Error in GlobalClasses.Functions.ToUserTimezone(): " + userDatetime.ToString(),
                innerException: e);
        }
    }

    /// <summary>
    /// Formats the DateTime as a string without seconds.
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static string ToDateTimeWithoutSeconds(this DateTime dateTime)
    {
        #pragma warning disable CA1305 // Specify IFormatProvider
        // "g" is the culture's short date plus short time, so the layout can differ from the
        // Bonigi formats.
        return dateTime.ToString("g");
        #pragma warning restore CA1305 // Specify IFormatProvider
    }

    public static string ToDateTimeWithoutSeconds(this DateTime? dateTime)
    {
        // A null value gives an empty string instead of throwing.
        return dateTime == null ? "" : ToDateTimeWithoutSeconds(dateTime.Value);
    }
}
