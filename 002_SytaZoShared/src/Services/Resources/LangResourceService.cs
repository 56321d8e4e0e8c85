/*
 * Looks up localized text by key from resource sets whose names end in a normalized language code.
 * When the lookup fails it returns the key in brackets, e.g. "[Save]", unless the caller asks for
 * the exception instead.
 */
using System.Resources;
using System.Reflection;
using SytaZo.Shared.Api;

namespace SytaZo.Shared.Services.Resources;

public class LangResourceService
{
    private static readonly string[] _swe = ["se", "sv", "sesv", "svse", "se-sv", "sv-se", "se_sv", "sv_se"];
    private static readonly string[] _eng = ["en", "us", "enus", "usen", "en-us", "us-en", "en_us", "us_en"];

    public static string Txt(string name, string lang, bool throwIfNotFound = false)
    {
        // E.g. "SV-se" becomes "sv_SE"; unrecognized codes such as "de" pass through unchanged and
        // are used as they are in the resource name.
        lang = FormatLang(lang);
        try
        {
            return new ResourceManager($"SytaZo.Shared.Resources.SystemModule_Lang_{lang}", Assembly.GetExecutingAssembly())
                .GetString(name) ?? throw new MissingManifestResourceException(name);
        }
        catch
        {
            // The catch covers a missing resource set as well as a missing key.
            if (throwIfNotFound)
                throw;
            return $"[{name}]";
        }

    }

    private static string FormatLang(string lang)
    {
        if (lang == "sv_SE" || lang == "en_US")
            return lang;
        
        if (_swe.Contains(lang, StringComparer.InvariantCultureIgnoreCase))
            return "sv_SE";
        if (_eng.Contains(lang, StringComparer.InvariantCultureIgnoreCase))
            return "en_US";
        return lang;
    }
}
