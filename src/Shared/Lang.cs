using UnityEngine;

namespace EliteLevels.Shared;

/// <summary>
/// <br/><br/>
/// <b>[Language-aware string helper]</b>
/// <br/><br/>
/// Reads the game's configured language (<c>PlayerPrefs</c> key <c>language</c>)
/// once in <see cref="Init"/> and picks the Korean or English string in <see cref="T"/>.
/// </summary>
internal static class Lang
{
    internal static bool IsKorean { get; private set; }

    internal static void Init()
    {
        // "English" is the default when the game has saved no language.
        var lang = PlayerPrefs.GetString("language", "English");
        // Only the exact, case-sensitive value "Korean" selects Korean.
        IsKorean = lang == "Korean";
    }

    /// <summary>
    /// This returns English until Init has run.
    /// </summary>
    internal static string T(string ko, string en) => IsKorean ? ko : en;
}
