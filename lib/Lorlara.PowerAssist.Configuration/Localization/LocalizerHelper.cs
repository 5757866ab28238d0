using System.Resources;

namespace Lorlara.PowerAssist.Configuration.Localization;

/// <summary>
/// Looks a key up in the Strings resource; a key it lacks comes back as it is.
/// </summary>
public static class LocalizerHelper
{
    private static readonly ResourceManager Resources =
        new("Lorlara.PowerAssist.Configuration.Localization.Strings", typeof(LocalizerHelper).Assembly);

    public static string GetLocalizedString(string key) => Resources.GetString(key) ?? key;
}
