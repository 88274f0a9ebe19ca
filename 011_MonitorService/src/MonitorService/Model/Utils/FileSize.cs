using System;
using Dalsanor.Common;

namespace MonitorService.Model.Utils
{
  public struct FileSize
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FileSize"/> structure.
    /// </summary>
    /// <param name="size">The value of the file size.</param>
    /// <param name="unit">The units of the file size.</param>
    public FileSize(ulong size, FileSizeUnit unit = FileSizeUnit.Byte)
    {
      Size = size;
      Unit = unit;
    }

    public readonly ulong Size;

    public readonly FileSizeUnit Unit;

    /// <summary>
    /// Changes the units of a file size keeping its physical value the same.
    /// </summary>
    /// <param name="desiredUnit">The new units of the file size.</param>
    /// <returns>The same physical value of a file size of the new units.</returns>
    public FileSize ChangeUnit(FileSizeUnit desiredUnit)
    {
      if (Unit == desiredUnit)
        return this;

      // Integer division rounds down: 1536 bytes in KB gives 1KB.
      return new FileSize(ToBytes() / (ulong)desiredUnit, desiredUnit);
    }

    /// <summary>
    /// Converts the size to bytes.
    /// </summary>
    /// <returns>The size in bytes.</returns>
    public ulong ToBytes()
    {
      // Unit values are byte multipliers, e.g. 10MB gives 10 * 1048576 = 10485760; very large
      // sizes silently wrap.
      return Size*(ulong) Unit;
    }

    /// <summary>
    /// Converts the value of the current <see cref="FileSize"/> object to its equivalent string representation.
    /// </summary>
    /// <returns>String representation of the value of the current <see cref="FileSize"/> object.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException"></exception>
    public override string ToString()
    {
      switch (Unit)
      {
        case FileSizeUnit.Byte:
          return Size.ToString();
        case FileSizeUnit.KB:
          return "{0}KB".FormatWith(Size);
        case FileSizeUnit.MB:
          return "{0}MB".FormatWith(Size);
        case FileSizeUnit.GB:
          return "{0}GB".FormatWith(Size);
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public string ToPrettyString()
    {
      const double GBValue = 1024.0 * 1024.0 * 1024.0;
      ulong size = ToBytes();
      // For example 1536MB gives "1.500 GB"; the separators follow the current culture.
      return string.Format("{0:N3} GB", size / GBValue);
    }

    public string ToPrettyStringKB()
    {
      const double KBValue = 1024.0;
      ulong size = ToBytes();
      return string.Format("{0:N1} KB", size / KBValue);
    }

    /// <summary>
    /// Converts the specified string representation of a file size in which file size value followed by file size unit to its <see cref="FileSize"/> object equivalent.
    /// </summary>
    /// <param name="value">A string that contains a file size value followed by a file size unit.</param>
    /// <returns>A <see cref="FileSize"/> object equivalent of file size string representation.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    ///   value is null.
    ///   -or-
    ///   value does not contain a valid string representation of a file size.
    /// </exception>
    public static FileSize Parse(string value)
    {
      FileSize res;
      if (!TryParse(value, out res))
        throw new ArgumentOutOfRangeException(value, "Cannot parse the file size: {0}.".FormatWith(value));
      return res;
    }

    /// <summary>
    /// Converts the specified string representation of a file size in which file size value followed by file size unit to its <see cref="FileSize"/> object equivalent.
    /// </summary>
    /// <param name="value">A string that contains a file size value followed by a file size unit.</param>
    /// <param name="def_val">Value to return if failed to parse 'value'.</param>
    /// <returns>A <see cref="FileSize"/> object equivalent of file size string representation. Or <see cref="def_val"/> if 'value' cannot be parsed.</returns>
    public static FileSize Parse(string value, string def_val)
    {
      FileSize res;
      if (!TryParse(value, out res))
      {
        // Throws when the default string cannot be parsed either.
        return Parse(def_val);
      }
      return res;
    }

    /// <summary>
    /// Tries to convert the specified string representation of a file size in which file size value followed by file size unit to its <see cref="FileSize"/> object equivalent.
    /// </summary>
    /// <param name="value">A string that contains a file size value followed by a file size unit.</param>
    /// <param name="fileSize">
    /// When this method returns, contains a <see cref="FileSize"/> object equivalent of file size string representation if the conversion succeeded, or zero fileSize if the conversion failed.
    /// The conversion fails if the string value parameter is null or is not of the correct format.
    /// This parameter is passed uninitialized.
    /// </param>
    /// <returns>true if value was converted successfully; otherwise, false.</returns>
    public static bool TryParse(string value, out FileSize fileSize)
    {
      fileSize = new FileSize(0, FileSizeUnit.Byte);
      if (value.IsNullOrEmpty())
      {
        return false;
      }

      value = value.Trim();
      FileSizeUnit unit = FileSizeUnit.Byte;
      // Units match without regard to case, with or without a space, e.g. " 10 mb " gives 10MB;
      // any other suffix, including "B", fails.
      if (value.EndsWith("GB", StringComparison.OrdinalIgnoreCase))
      {
        unit = FileSizeUnit.GB;
        value = value.Substring(0, value.Length - 2);
      }
      else if (value.EndsWith("MB", StringComparison.OrdinalIgnoreCase))
      {
        unit = FileSizeUnit.MB;
        value = value.Substring(0, value.Length - 2);
      }
      else if (value.EndsWith("KB", StringComparison.OrdinalIgnoreCase))
      {
        unit = FileSizeUnit.KB;
        value = value.Substring(0, value.Length - 2);
      }

      ulong size;
      // Negative numbers and decimals fail, e.g. "1.5GB"; on failure fileSize stays 0 bytes.
      if (!ulong.TryParse(value.Trim(), out size))
      {
        return false;
      }

      fileSize = new FileSize(size, unit);
      return true;
    }
  }
}
