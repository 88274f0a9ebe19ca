/*
 * Lists SharePoint releases with display text in Description attributes; Unknown comes first, so
 * it is the default zero value.
 */
using System;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace Configuration.Model
{
    public enum SharePointVersion
    {
        [Description("SharePoint Version Unknown")]
        Unknown,
        [Description("SharePoint 2010")]
        SharePoint2010,
        [Description("SharePoint 2013")]
        SharePoint2013,
        [Description("SharePoint 2016")]
        SharePoint2016,
    }
}
