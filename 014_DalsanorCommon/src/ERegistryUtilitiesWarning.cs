using System;

namespace Dalsanor.Common
{
    /// <summary>
    /// The message reads "func: path (message)" or "func: path/value (message)".
    /// </summary>
    public class ERegistryUtilitiesWarning : Exception
    {
        private const string ExceptionKeyFormat = "{0}: {1} ({2})";
        private const string ExceptionValueFormat = "{0}: {1}/{2} ({3})";

        /// <summary>
        /// Parameter names do not match their order: callers pass the function name first, so it
        /// lands in the key path slot.
        /// </summary>
        public ERegistryUtilitiesWarning(string keypath, string message, string funcName)
            : base(string.Format(ExceptionKeyFormat, funcName, keypath, message))
        {
        }

        public ERegistryUtilitiesWarning(string keypath, string valuename, string message, string funcName)
            : base(string.Format(ExceptionValueFormat, funcName, keypath, valuename, message))
        {
        }
    }
}
