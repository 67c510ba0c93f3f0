/*
 * Holds the current language and raises OnLanguageChange only when an assignment changes it. The
 * string table is fetched from LDB on first use and cached once it is non-null. isCJK holds only
 * for zhCN and isKMG is its exact complement.
 */
using System;

public static class Localization
{
    public static Language language
    {
        get
        {
            return lang;
        }
        set
        {
            if (lang != value)
            {
                lang = value;
                if (OnLanguageChange != null)
                {
                    OnLanguageChange(lang);
                }
            }
        }
    }

    public static bool isCJK
    {
        get
        {
            return lang == Language.zhCN;
        }
    }

    public static bool isKMG
    {
        get
        {
            return lang != Language.zhCN;
        }
    }

    public static Action<Language> OnLanguageChange;

    public static StringProtoSet strings
    {
        get
        {
            if (_strings != null)
            {
                return _strings;
            }
            _strings = LDB.strings;
            return _strings;
        }
    }

    /// <summary>
    /// Starts as enUS until an assignment changes it.
    /// </summary>
    private static Language lang = Language.enUS;

    private static StringProtoSet _strings;
}
