using System.Text;

namespace SytaZo.Shared.Services.WebApi;

internal static class QueryParameterHelper
{
    /// <summary>
    /// Precondition: sb must already hold at least one character, since the last one is read to
    /// pick a separator. A null value adds nothing.
    /// </summary>
    internal static StringBuilder AddQueryParameter(this StringBuilder sb, string parameterName, string? value)
    {
        if (value is null)
        {
            return sb;
        }

        // Only add a separator if the last character is not a '?' or a '&'
        if (sb[sb.Length - 1] != '?' && sb[sb.Length - 1] != '&')
            sb.Append('&');
        sb.Append($"{parameterName}={value}");
        return sb;
    }

    internal static StringBuilder AddQueryParameter<T>(this StringBuilder sb, string parameterName, IEnumerable<T>? value)

    {
        if (value is null)
        {
            return sb;
        }

        // Only add a separator if the last character is not a '?' or a '&'
        if (sb[sb.Length - 1] != '?' && sb[sb.Length - 1] != '&')
            sb.Append('&');
        sb.Append($"{parameterName}=");
        foreach (var item in value)
        {
            sb.Append($"{item},");
        }
        // Drops the trailing comma, so [1, 2] gives "ids=1,2". An empty sequence leaves just
        // "ids=".
        if (sb[sb.Length - 1] == ',')
            sb.Length--;

        return sb;
    }
}
