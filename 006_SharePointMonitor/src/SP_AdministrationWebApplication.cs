/*
 * Reads the static Local property of the SharePoint administration web application type by
 * reflection and wraps whatever object it returns in an SP_WebApplication.
 */
namespace SharePointMonitor
{
    static class SP_AdministrationWebApplication
    {
        public static SP_WebApplication Local
        {
            get
            {
                var SPAdministrationWebApplication_local_value = SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.Administration.SPAdministrationWebApplication").GetProperty("Local").GetValue(null, null);
                return new SP_WebApplication(SPAdministrationWebApplication_local_value);
            }
        }
    }
}
