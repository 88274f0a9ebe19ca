/*
 * Runs a caller's delegate through SharePoint's SPSecurity.RunWithElevatedPrivileges, which is
 * found by reflection, by rebinding the delegate's method to SharePoint's own CodeToRunElevated
 * delegate type.
 */
using System;

namespace SharePointMonitor
{
    public static class SP_Security
    {
        public delegate void CodeToRunElevated();
        
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode, object targetInstance)
        {
            var methodInfo = SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.SPSecurity").GetMethod(
                "RunWithElevatedPrivileges");

            // targetInstance becomes the new delegate's target, so it must suit secureCode.Method.
            var delegateToMe = Delegate.CreateDelegate(
                SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.SPSecurity+CodeToRunElevated"), targetInstance,
                secureCode.Method);

            methodInfo.Invoke(null, new object[] { delegateToMe });
        }
    }
}
