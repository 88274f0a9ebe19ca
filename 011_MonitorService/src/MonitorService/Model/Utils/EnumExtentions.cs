/*
 * Extension methods that parse strings into enum members and test flags. Both parse overloads
 * share one implementation that checks the name before calling Enum.Parse.
 */
using System;
using System.Linq;

namespace MonitorService.Model.Utils
{
  public static class EnumExtentions
  {
    public static bool TryParse35<TEnum>(this string value, out TEnum result) where TEnum : struct, IConvertible
    {
      return TryParse35(value, false, out result);
    }

    public static bool TryParse35<TEnum>(this string value, bool ignoreCase, out TEnum result) where TEnum : struct, IConvertible
    {
      TEnum enumResult;

      // Only names are accepted. The case-sensitive branch uses Enum.IsDefined with a string,
      // which matches names only, so "2" or "A, B" fail. The other branch compares lower-cased
      // names.
      bool succededParse = value != null
                             && (ignoreCase
                               ? Enum.GetNames(typeof (TEnum)).Any(x => x.ToLower() == value.ToLower())
                               : Enum.IsDefined(typeof (TEnum), value));

      if (succededParse)
      {
        enumResult = (TEnum)Enum.Parse(typeof(TEnum), value, true);
      }
      else
      {
        // On failure, result is default(TEnum) and the method returns false; null input takes this
        // path.
        enumResult = default(TEnum);
      }

      result = enumResult;

      return succededParse;
    }

    public static bool HasFlag35(this Enum variable, Enum value)
    {
      // A null variable counts as no flags set, while a null flag or a flag of a different type is
      // a caller error.
      if (variable == null)
      {
        return false;
      }

      if (value == null)
      {
        throw new ArgumentNullException("value");
      }

      if (value.GetType() != variable.GetType())
      {
        throw new ArgumentException(
          string.Format(
            "Enumeration type mismatch.  The flag is of type '{0}', was expecting '{1}'.",
            value.GetType(), variable.GetType()));
      }

      // True when every bit of value is set in variable; for example, 6 & 4 == 4 gives true. A
      // zero flag always gives true.
      ulong num = Convert.ToUInt64(value);
      return ((Convert.ToUInt64(variable) & num) == num);
    }
  }
}
