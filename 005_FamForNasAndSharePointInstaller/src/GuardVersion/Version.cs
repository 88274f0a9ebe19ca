/*
 * Holds version constants; GUARD_VER_TEXT is passed to each installer constructor.
 */
using System;

namespace GuardVersion 
{
    class Version 
    {
        public const string GUARD_OBJECT="V10.6.0.Latest";
        public const string GUARD_VER_TEXT="10.6.0.88";
    }
}
