/*
 * ISystemClock that reads the machine's local and UTC time; Current is a shared instance for code
 * that accepts any ISystemClock.
 */
using System;

namespace Dalsanor.Common
{
    public class SystemClock : ISystemClock
    {
        public static readonly ISystemClock Current = new SystemClock();

        public System.DateTime Now
        {
          get
          {
            return System.DateTime.Now;
          }
        }

        public System.DateTime UtcNow
        {
          get
          {
            return System.DateTime.UtcNow;
          }
        }
    }
}
