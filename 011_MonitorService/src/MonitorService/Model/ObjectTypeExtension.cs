/*
 * Maps an ObjectType to the short type code used in TSV rows: File gives FILE, Folder gives FOLD,
 * and any other value gives UNK.
 */
using MonitorService.Model.Utils;

namespace MonitorService.Model
{
    public static class ObjectTypeExtension
    {
        public static string ToTsvString(this ObjectType value)
        { 
            switch (value)
            {
                case ObjectType.File: return "FILE";
                case ObjectType.Folder: return "FOLD";
                default:
                    return "UNK";
            }
        }
    }
}
