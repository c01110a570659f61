/*
 * Parses strings into enum members or, through a TypeDescriptor converter, into any type.
 */
using System;
using System.ComponentModel;

public static class EnumExtensions
{
    public static bool TryParse<TEnum>(string value, out TEnum wd) where TEnum : struct
    {
        // IsDefined rejects numeric text such as "99", which Enum.TryParse accepts even when no
        // member has that value.
        return Enum.TryParse(value, out wd) && Enum.IsDefined(typeof(TEnum), wd);
    }

    public static object Parse(string value, Type type)
    {
        var converter = TypeDescriptor.GetConverter(type);
        if (converter != null) return converter.ConvertFromString(value);

        return null;
    }
}
