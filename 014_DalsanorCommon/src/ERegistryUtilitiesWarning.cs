/*
 * Exception the registry helpers throw. Its message is built from the calling function's name, the
 * key path, an optional value name and a reason, e.g. "NewRegistryValue: HKEY_CURRENT_USER\A/Name
 * (Target key not exist)".
 */
using System;

namespace Dalsanor.Common
{
    public class ERegistryUtilitiesWarning : Exception
    {
        private const string ExceptionKeyFormat = "{0}: {1} ({2})";
        private const string ExceptionValueFormat = "{0}: {1}/{2} ({3})";

        public ERegistryUtilitiesWarning(string funcName, string keypath, string message)
            : base(string.Format(ExceptionKeyFormat, funcName, keypath, message))
        {
        }

        public ERegistryUtilitiesWarning(string funcName, string keypath, string valuename, string message)
            : base(string.Format(ExceptionValueFormat, funcName, keypath, valuename, message))
        {
        }
    }
}
