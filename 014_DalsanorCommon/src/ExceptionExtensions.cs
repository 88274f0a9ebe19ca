using System;
using System.Collections.Generic;

namespace Dalsanor.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception and of each inner exception, joined in order with " ".
        /// </summary>
        public static string ConcatMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (var e = exception; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }

            return string.Join(" ", messages);
        }
    }
}
