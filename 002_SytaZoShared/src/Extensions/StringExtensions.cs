namespace SytaZo.Shared.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Truncates a string to <paramref name="length"/> length and adds two dots if the string is longer than <paramref name="length"/>
    /// </summary>
    public static string Truncuate(this string value, int length) =>
        value == null || value.Length <= length ? value : value[..length] + "..";
}
