/*
 * Parses a string as a Guid without throwing: any exception from the Guid constructor, including
 * for null, yields false and Guid.Empty.
 */
using System;

namespace MonitorService.Model.Utils
{
  public static class GuidExtentions
  {
    public static bool TryParseGuid(this string s, out Guid guid)
    {
      try
      {
        guid = new Guid(s);
        return true;
      }
      catch
      {
        guid = Guid.Empty;
        return false;
      }
    }
  }
}
