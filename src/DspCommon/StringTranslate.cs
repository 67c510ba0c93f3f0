/*
 * Extension methods that turn a string key or numeric id into text, in the current language or in
 * a given one. Only enUS, zhCN and frFR are mapped. When the table, the entry or the language
 * mapping is missing, the fallback is the key itself for strings (empty for null) and "Text " plus
 * the id for numbers; id 42 gives "Text 42".
 */
using UnityEngine;

public static class StringTranslate
{
    public static string Translate(this string s)
    {
        if (s == null)
        {
            return string.Empty;
        }

        var set = Localization.strings;
        if (set == null)
        {
            return s;
        }

        // Looks up the entry by its key.
        var proto = set[s];

        if (proto == null)
        {
            return s;
        }

        if (Localization.language == Language.enUS)
        {
            return proto.ENUS;
        }

        if (Localization.language == Language.zhCN)
        {
            return proto.ZHCN;
        }

        if (Localization.language == Language.frFR)
        {
            return proto.FRFR;
        }

        return s;
    }

    public static string Translate(this string s, Language language)
    {
        if (s == null)
        {
            return string.Empty;
        }

        var set = Localization.strings;
        if (set == null)
        {
            return s;
        }

        var proto = set[s];

        if (proto == null)
        {
            return s;
        }

        if (language == Language.enUS)
        {
            return proto.ENUS;
        }

        if (language == Language.zhCN)
        {
            return proto.ZHCN;
        }

        if (language == Language.frFR)
        {
            return proto.FRFR;
        }

        return s;
    }

    public static string Translate(this int s)
    {
        var set = Localization.strings;
        if (set == null)
        {
            return "Text " + s;
        }

        // Ids are looked up with Select rather than the string indexer.
        var proto = set.Select(s);

        if (proto == null)
        {
            return "Text " + s;
        }

        if (Localization.language == Language.enUS)
        {
            return proto.ENUS;
        }

        if (Localization.language == Language.zhCN)
        {
            return proto.ZHCN;
        }

        if (Localization.language == Language.frFR)
        {
            return proto.FRFR;
        }

        return "Text " + s;
    }

    public static string Translate(this int s, Language language)
    {
        var set = Localization.strings;
        if (set == null)
        {
            return "Text " + s;
        }

        var proto = set.Select(s);

        if (proto == null)
        {
            return "Text " + s;
        }

        if (language == Language.enUS)
        {
            return proto.ENUS;
        }

        if (language == Language.zhCN)
        {
            return proto.ZHCN;
        }

        if (language == Language.frFR)
        {
            return proto.FRFR;
        }

        return "Text " + s;
    }
}
