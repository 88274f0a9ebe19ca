/*
 * Holds two public string constants, a dotted number and a label.
 */
using System;

namespace GuardVersion
{
    class Version
    {
        public const string GUARD_VER_TEXT = "10.6.0.88";
        public const string GUARD_OBJECT = "V10.6.0.Latest"; 
}
}
