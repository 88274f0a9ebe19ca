/*
 * Pairs each enum value with display text, taken from its [Description] attribute or else its
 * name, and looks values up in either direction. GetEnumValues builds the list for a type once and
 * stores it in a static cache under a lock. All the lookup methods go through that cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dalsanor.Common;

namespace MonitorService.Model.Utils
{
  public class EnumValue
  {
    private static readonly object _lock = new object();
    /// <summary>
    /// Cached arrays are handed to callers as they are, so changing one changes every later lookup
    /// for that enum type.
    /// </summary>
    private static readonly Dictionary<Type, EnumValue[]> EnumValuesCache = new Dictionary<Type, EnumValue[]>();

    public object Value { get; private set; }
    public string Description { get; private set; }

    public EnumValue(object value, string description)
    {
      Value       = value;
      Description = description;
    }

    public static string FindDescriptionFor<T>(T value) where T : struct
    {
      // Falls back to value.ToString() when no entry matches, for example a combined flags value
      // that is not a single member.
      string description = GetEnumValues(typeof(T)).Where(v => v.Value.Equals(value)).Select(v => v.Description).FirstOrDefault();
      return description ?? value.ToString();
    }

    public static T GetByDescriptionOrDefault<T>(string value, T defaultValue) where T : struct
    {
      // The description is compared with EqualsNoCase, so for a member without [Description] the
      // name itself matches. The first match in GetValues order wins.
      var item = GetEnumValues(typeof(T)).FirstOrDefault(v => v.Description != null && v.Description.EqualsNoCase(value));
      if (item == null) return defaultValue;

      return (T) item.Value;
    }

    public static string FindDescriptionFor(object value)
    {
      // A non-null value must be an enum, since Enum.GetValues throws ArgumentException for other
      // types.
      if (value == null) return string.Empty;

      string description = GetEnumValues(value.GetType()).Where(v => v.Value.Equals(value)).Select(v => v.Description).FirstOrDefault();
      return description ?? value.ToString();
    }

    public static EnumValue[] GetEnumValues(Type enumType)
    {
      Arg.IsNotNull(enumType, "enumType");
      // The whole build runs inside the lock, so concurrent first calls for a type build the array
      // only once.
      lock (_lock)
      {
        EnumValue[] enumValues;

        if (EnumValuesCache.TryGetValue(enumType, out enumValues))
        {
          return enumValues;
        }
        var values = Enum.GetValues(enumType);
        var tmpEnumValues = new List<EnumValue>(values.Length);

        foreach (var value in values)
        {
          string description = value.ToString();
          // The field is looked up by the value's name, and only the first DescriptionAttribute
          // found is used.
          var descriptionAttrs = enumType.GetField(description).GetCustomAttributes(typeof (DescriptionAttribute), false);
          if (descriptionAttrs.Length > 0)
          {
            description = ((DescriptionAttribute)descriptionAttrs[0]).Description;
          }
          tmpEnumValues.Add(new EnumValue(value, description));

        }

        enumValues = tmpEnumValues.ToArray();
        EnumValuesCache[enumType] = enumValues;

        return enumValues;
      }
    }
  }
}
