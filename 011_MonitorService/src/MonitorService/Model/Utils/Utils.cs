/*
 * Flag values that combine by bitwise OR, and size units that each hold 1024 times the one before.
 */
using System;

namespace MonitorService.Model.Utils
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }

    public enum FileSizeUnit : ulong
    {
        Byte = 1,
        KB = 1024,
        MB = 1048576,
        GB = 1073741824
    }
}
