/*
 * Holds a fixed catalog of syslog message templates and %NAME% placeholder macros and answers
 * lookups against it. Templates narrows the catalog by filter using a list of allowed ids per
 * filter, and Macros returns the entries tagged with the requested filter. The two default
 * properties read fixed array positions. GetSyslogTemplateByText maps stored template text back to
 * its catalog entry and falls back to the Custom entry. All data lives in two static arrays that
 * are initialized when the class is first used; nothing here reads the file names the entries
 * carry.
 */
using System.Linq;

namespace MonitorService.Model
{
    public static class SyslogTemplates
    {
        /// <summary>
        /// Result order follows _templates, not the id lists below. For FileOper the result is the
        /// ten entries other than SharePointDefault, and for SharePoint it is SharePointDefault
        /// followed by Custom. Any other filter value gets all eleven entries. Custom is in both
        /// lists, so a hand-written template can be chosen under either filter.
        /// </summary>
        public static SyslogTemplate[] Templates(SyslogTemplateFilter filter)
        {
            // An entry added to _templates with a new id is not returned for FileOper or
            // SharePoint until its id is added to the matching list here; it still appears for any
            // other filter value.
            if (filter == SyslogTemplateFilter.FileOper)
            {
                return
                    _templates.Where(
                        t => new[]
                        {
                            SyslogTemplateEnum.LEEF, SyslogTemplateEnum.CEFT, SyslogTemplateEnum.QRadar,
                            SyslogTemplateEnum.AlienVault, SyslogTemplateEnum.LogRythm, SyslogTemplateEnum.Splunk,
                            SyslogTemplateEnum.Arcsight, SyslogTemplateEnum.McAfee, SyslogTemplateEnum.Defend,
                            SyslogTemplateEnum.Custom
                        }.Contains(t.Id)).ToArray();
            }
            else if (filter == SyslogTemplateFilter.SharePoint)
            {
                // File-operation entries use tokens such as %CLASS_NAME% and %PERPETRATOR% that
                // have no macro under the SharePoint filter, so this filter offers only its own
                // entry and Custom.
                return
                    _templates.Where(
                        t => new[]
                        {
                            SyslogTemplateEnum.SharePointDefault, SyslogTemplateEnum.Custom
                        }.Contains(t.Id)).ToArray();
            }

            // Any filter value not matched above gets the whole catalog, including
            // SharePointDefault alongside the file-operation entries.
            return _templates;
        }

        /// <summary>
        /// This uses plain equality with no fallback, so a filter value that no macro is tagged
        /// with yields an empty array. FileOper yields 40 macros and SharePoint yields 32, each in
        /// declaration order. Tokens shared by both filters are returned once per filter, as
        /// separate Macro objects.
        /// </summary>
        public static Macro[] Macros(SyslogTemplateFilter filter)
        {
            return _macros.Where(m => m.Filter == filter).ToArray();
        }

        /// <summary>
        /// Reads by position, not by id: index 0 is the first entry of _templates. Inserting or
        /// reordering entries changes what this returns without any compile error.
        /// </summary>
        public static string GetDefaultTemplate => _templates[0].Template;

        /// <summary>
        /// Index 9 currently holds the SharePointDefault entry. Adding an entry before it shifts it
        /// to index 10 and this property then returns the Custom entry's text.
        /// </summary>
        public static string GetDefaultTemplateSharePoint => _templates[9].Template;

        /// <summary>
        /// string.Equals(string) is ordinal and case-sensitive, so any difference in case, spacing
        /// or tabs maps the text to Custom. The scan runs in array order and the first exact match
        /// wins. A null argument makes every Equals call return false, so null also yields Custom.
        /// The fallback uses First, which throws InvalidOperationException if no entry with the
        /// Custom id exists, so that entry must stay in the array.
        /// </summary>
        public static SyslogTemplate GetSyslogTemplateByText(string templateText)
        {
            return _templates.FirstOrDefault(t => t.Template.Equals(templateText)) ??
                   _templates.First(t => t.Id == SyslogTemplateEnum.Custom);
        }
        

        /// <summary>
        /// Eleven entries whose order matters to the index-based properties and to the scan in
        /// GetSyslogTemplateByText. Three entries carry a non-empty file name, and the Custom entry
        /// has no template text. Header-style entries separate fields with '|' and list
        /// tab-separated key=value pairs, some of which have no value after '='. The entry at index
        /// 6 puts literal vendor and product text where the other header-style entries use
        /// %COMPANY% and %PRODUCT%.
        /// </summary>
        private static SyslogTemplate[] _templates =
        {
            new SyslogTemplate(
                SyslogTemplateEnum.AlienVault,
                "AlienVault / Generic Syslog",
                "",
                "<37>1 %SYSLOG_DATE% %HOST% %PRODUCT% - %EVENT_NAME% - PolicyName=%SETTING_NAME%\tEvent_Source=%EVENT_SOURCE_TYPE%\tDomain=%EVENT_SOURCE_NAME%\tServer=%ORIGINATING_SERVER%\tServerAddress=%ORIGINATING_SERVER_IP%\tPerpetrator=%PERPETRATOR%\tClientAddress=%ORIGINATING_CLIENT%\tModifiedObject=\tDistinguishedName=%FILE_PATH%\tObjectClass=%CLASS_NAME%\tSuccessfulChange=%SUCCESS%\tBlockedEvent=%BLOCKED_EVENT%\tAttributeName=%ATTRIBUTE_NAME%\tOperation=%OPERATION%\tNewAttributeValue=%ATTRIBUTE_VALUE%\tOldAttributeValue=%OLD_ATTRIBUTE_VALUE%"),
            new SyslogTemplate(
                SyslogTemplateEnum.CEFT,
                "CEF",
                "SyslogCEFTemplate.txt",
                "%SYSLOG_DATE% %HOST% CEF:0|%COMPANY%|%PRODUCT%|%PRODUCT_VERSION%|%EVENT_SOURCE_TYPE%%CLASS_NAME%%EVENT_NAME%%SUCCESS%%BLOCKED_EVENT%|%SETTING_NAME%|3|rt=%TIME_STAMP% sntdom=%EVENT_SOURCE_NAME% suser=%PERPETRATOR% src=%ORIGINATING_CLIENT% duser=%FILE_PATH% shost=%ORIGINATING_SERVER% msg=Policy Name= %SETTING_NAME% Object Class= %CLASS_NAME% Success= %SUCCESS% Blocked= %BLOCKED_EVENT% Attribute Name= %ATTRIBUTE_NAME% New Attribute Value= %ATTRIBUTE_VALUE% Old Attribute Value= %OLD_ATTRIBUTE_VALUE% Operation= %OPERATION%"
                ),
            new SyslogTemplate(
                SyslogTemplateEnum.Arcsight,
                "HP ArcSight",
                "",
                "%SYSLOG_DATE% %HOST% CEF:0|%COMPANY%|%PRODUCT%|%PRODUCT_VERSION%|%EVENT_SOURCE_TYPE%%CLASS_NAME%%EVENT_NAME%|%SETTING_NAME%|3|rt=%TIME_STAMP%\tcat=Events\tsntdom=%EVENT_SOURCE_NAME%\tsuser=%PERPETRATOR%\tsrc=%ORIGINATING_CLIENT%\tduser=\tdhost=%ORIGINATING_SERVER%\tdst=%ORIGINATING_SERVER_IP%\tdvchost=%HOST%\treason=%SETTING_NAME%\tcs1=%CLASS_NAME%\tcs1Label=Object_Class\toutcome=Success-%SUCCESS%\tact=Blocked-%BLOCKED_EVENT%\tcs2=%ATTRIBUTE_NAME%_%OPERATION%\tcs2Label=Attribute_Name\tcs3=%ATTRIBUTE_VALUE%\tcs3Label=New_Attribute_Value\tcs4=%OLD_ATTRIBUTE_VALUE%\tcs4Label=Old_Attribute_Value\tcs5=%OPERATION%\tcs5Label=Reason\tcs6=%FILE_PATH%\tcs6Label=DistinguishedName"),
            new SyslogTemplate(
                SyslogTemplateEnum.LEEF,
                "LEEF",
                "SyslogLeefTemplate.txt",
                "%SYSLOG_DATE% %HOST% LEEF:1.0|%COMPANY%|%PRODUCT%|%PRODUCT_VERSION%|%EVENT_SOURCE_TYPE%%CLASS_NAME%%EVENT_NAME%%SUCCESS%%BLOCKED_EVENT%|cat=%EVENT_NAME%\tdevTimeFormat=yyyy-MM-dd HH:mm:ss.SSS\tdevTime=%TIME_STAMP%\tSettingName=%SETTING_NAME%\tdomain=%EVENT_SOURCE_NAME%\tusrName=%PERPETRATOR%\tsrc=%ORIGINATING_CLIENT%\tdst=%ORIGINATING_SERVER_IP%\tDistinguishedName=%FILE_PATH%\tAffectedObject=\tClassName=%CLASS_NAME%\tOrigServer=%ORIGINATING_SERVER%\tSuccess=%SUCCESS%\tBlocked=%BLOCKED_EVENT%\tAttrName=%ATTRIBUTE_NAME%\tAttrNewValue=%ATTRIBUTE_VALUE%\tAttrOldValue=%OLD_ATTRIBUTE_VALUE%\tOperation=%OPERATION%"
                ),
            new SyslogTemplate(
                SyslogTemplateEnum.LogRythm,
                "LogRhythm",
                "",
                "<37>1 %SYSLOG_DATE% %HOST% %PRODUCT% - %EVENT_NAME% - PolicyName=%SETTING_NAME%\tDomain=%EVENT_SOURCE_NAME%\tServer=%ORIGINATING_SERVER%\tServerAddress=%ORIGINATING_SERVER_IP%\tPerpetrator=%PERPETRATOR%\tClientAddress=%ORIGINATING_CLIENT%\tModifiedObject=\tDistinguishedName=%FILE_PATH%\tObjectClass=%CLASS_NAME%\tSuccessfulChange=%SUCCESS%\tBlockedEvent=%BLOCKED_EVENT%\tAttributeName=%ATTRIBUTE_NAME%\tOperation=%OPERATION%\tNewAttributeValue=%ATTRIBUTE_VALUE%\tOldAttributeValue=%OLD_ATTRIBUTE_VALUE%"),
            new SyslogTemplate(
                SyslogTemplateEnum.McAfee,
                "McAfee",
                "",
                "%SYSLOG_DATE% %HOST% CEF:0|%COMPANY%|%PRODUCT%|%PRODUCT_VERSION%|%EVENT_SOURCE_TYPE%%CLASS_NAME%%EVENT_NAME%%SUCCESS%%BLOCKED_EVENT%|%SETTING_NAME%|3|rt=%TIME_STAMP%\tsntdom=%EVENT_SOURCE_NAME%\tsuser=%PERPETRATOR%\tsrc=%ORIGINATING_CLIENT%\tduser=%FILE_PATH%\tshost=%ORIGINATING_SERVER%\tmsg=Policy_Name=\t%SETTING_NAME%\tObject_Class=\t%CLASS_NAME%\tSuccess=\t%SUCCESS%\tBlocked=\t%BLOCKED_EVENT%\tAttribute_Name=\t%ATTRIBUTE_NAME%\tNew_Attribute_Value=\t%ATTRIBUTE_VALUE%\tOld_Attribute_Value=\t%OLD_ATTRIBUTE_VALUE%\tOperation=\t%OPERATION%"
                ),
            new SyslogTemplate(
                SyslogTemplateEnum.QRadar,
                "QRadar",
                "SyslogQradarTemplate.txt",
                "%SYSLOG_DATE% %HOST% LEEF:1.0|DalsaNor|StealthINTERCEPT|%PRODUCT_VERSION%|%EVENT_SOURCE_TYPE%%CLASS_NAME%%EVENT_NAME%%SUCCESS%%BLOCKED_EVENT%|cat=%EVENT_NAME%\tdevTimeFormat=yyyy-MM-dd HH:mm:ss.SSS\tdevTime=%TIME_STAMP%\tSettingName=%SETTING_NAME%\tdomain=%EVENT_SOURCE_NAME%\tusrName=%PERPETRATOR%\tsrc=%ORIGINATING_SERVER_IP%\tdst=%ORIGINATING_CLIENT%\tDistinguishedName=%FILE_PATH%\tAffectedObject=%FILE_PATH%\tClassName=%CLASS_NAME%\tOrigServer=%ORIGINATING_SERVER%\tSuccess=%SUCCESS%\tBlocked=%BLOCKED_EVENT%\tAttrName=%ATTRIBUTE_NAME%\tAttrNewValue=%ATTRIBUTE_VALUE%\tAttrOldValue=%OLD_ATTRIBUTE_VALUE%\tOperation=%OPERATION%\tReason=%OPERATION%"
                ),
            new SyslogTemplate(
                SyslogTemplateEnum.Splunk,
                "Splunk",
                "",
                "%TIME_STAMP% %HOST% %PRODUCT% - %EVENT_SOURCE_TYPE% %EVENT_NAME% - PolicyName=%SETTING_NAME%\tDomain=%EVENT_SOURCE_NAME%\tServer=%ORIGINATING_SERVER%\tServerAddress=%ORIGINATING_SERVER_IP%\tPerpetrator=%PERPETRATOR%\tClientHost=%ORIGINATING_CLIENT%\tClientAddress=%ORIGINATING_CLIENT%\tTargetHost=\tTargetHostIP=\tModifiedObject=\tDistinguishedName=%FILE_PATH%\tObjectClass=%CLASS_NAME%\tSuccessfulChange=%SUCCESS%\tBlockedEvent=%BLOCKED_EVENT%\tAttributeName=%ATTRIBUTE_NAME%\tOperation=%OPERATION%\tNewAttributeValue=%ATTRIBUTE_VALUE%\tOldAttributeValue=%OLD_ATTRIBUTE_VALUE%"),
            new SyslogTemplate(
                SyslogTemplateEnum.Defend,
                "StealthDEFEND",
                "",
                "%SYSLOG_DATE%|StealthDEFEND|%HOST%|%PRODUCT%|%PRODUCT_VERSION%|cat=%EVENT_NAME% setting=%SETTING_NAME% iotype=Filesystem domain=%EVENT_SOURCE_NAME% time=%TIME_STAMP_UTC% username=%PERPETRATOR% process=%ORIGINATING_CLIENT% filename=%FILE_PATH% sourcehost=%ORIGINATING_SERVER% success=%SUCCESS% blocked=%BLOCKED_EVENT% attrname=%ATTRIBUTE_NAME% attrnewvalue=%ATTRIBUTE_VALUE% attroldvalue=%OLD_ATTRIBUTE_VALUE% sddl=%PERMISSIONS_SDDL_DIFF% uncpath=%UNCPATH% renameuncpath=%RENAMEUNCPATH%"),
            new SyslogTemplate(
                SyslogTemplateEnum.SharePointDefault,
                "LEEF",
                "",
                "%SYSLOG_DATE% %HOST% LEEF:1.0|%COMPANY%|%PRODUCT%|%PRODUCT_VERSION%|%EVENT_SOURCE%%ITEM_TYPE%%EVENT_TYPE%%SUCCESS%%BLOCKED_EVENT%|cat=%EVENT_TYPE%\tdevTimeFormat=yyyy-MM-dd HH:mm:ss.SSS\tdevTime=%TIME_STAMP_UTC%\tOrigServer=%HOST%\tSiteId=%SITE_ID%\tWebTitle=%WEB_TITLE%\tSiteUrl=%SITE_URL%\tDocLocation=%DOC_LOCATION%\tUserId=%USER_ID%\tusrName=%USER_NAME%\tUserLogin=%USER_LOGIN%\tUserSid=%USER_SID%\tItemID=%ITEM_ID%\tItemTitle=%ITEM_TITLE%\tItemType=%ITEM_TYPE%\tEventType=%EVENT_TYPE%\tEventSource=%EVENT_SOURCE%\tEventData=%EVENT_DATA%\tWebApplicationName=%WEB_APPLICATION_NAME%\tLocationType=%LOCATION_TYPE%\tPath=%PATH%\tProtocol=%PROTOCOL%\tFullPath=%FULL_PATH%\tClientIp=%CLIENT_IP%\tAppPrincipalID=%APPPRINCIPAL_ID%\tSourceName=%SOURCE_NAME%\tParam=%PARAM%"),
            new SyslogTemplate(
                SyslogTemplateEnum.Custom,
                "Custom",
                "",
                "")
        };

        /// <summary>
        /// 72 entries: 40 tagged FileOper followed by 32 tagged SharePoint. Several tokens, such as
        /// %SYSLOG_DATE%, %HOST%, %SUCCESS% and %PROTOCOL%, appear in both groups. %USER_SID% and
        /// %HOST% carry different descriptions per group, so a description lookup by token alone
        /// would be ambiguous. Within each group the declaration order is the order Macros returns.
        /// </summary>
        private static Macro[] _macros =
        {
            //file ops events
            new Macro("%SYSLOG_DATE%", "Date/Time of event (local time, Syslog format)", SyslogTemplateFilter.FileOper),
            new Macro("%TIME_STAMP%", "Date/Time of event (local time)", SyslogTemplateFilter.FileOper),
            new Macro("%TIME_STAMP_UTC%", "Date/Time of event (UTC)", SyslogTemplateFilter.FileOper),
            new Macro("%HOST%", "Message source hostname", SyslogTemplateFilter.FileOper),
            new Macro("%COMPANY%", "Company name", SyslogTemplateFilter.FileOper),
            new Macro("%PRODUCT%", "Product name", SyslogTemplateFilter.FileOper),
            new Macro("%PRODUCT_VERSION%", "Product version", SyslogTemplateFilter.FileOper),
            new Macro("%SYSLOG_EVENTID%", "Event ID", SyslogTemplateFilter.FileOper),
            new Macro("%EVENT_SOURCE_TYPE%", "Event source type", SyslogTemplateFilter.FileOper),
            new Macro("%EVENT_SOURCE_NAME%", "Event source name", SyslogTemplateFilter.FileOper),
            new Macro("%SETTING_NAME%", "Setting name", SyslogTemplateFilter.FileOper),
            new Macro("%EVENT_NAME%", "Event name", SyslogTemplateFilter.FileOper),
            new Macro("%EVENT_CODE%", "Code", SyslogTemplateFilter.FileOper),
            new Macro("%ERTYPE_ID%", "Registration type ID", SyslogTemplateFilter.FileOper),
            new Macro("%FILE_PATH%", "File path", SyslogTemplateFilter.FileOper),
            new Macro("%FILE_NAME%", "File name", SyslogTemplateFilter.FileOper),
            new Macro("%FILE_TYPE%", "File extension", SyslogTemplateFilter.FileOper),
            new Macro("%NEW_FILE_PATH%", "New file path", SyslogTemplateFilter.FileOper),
            new Macro("%NEW_FILE_NAME%", "New file name", SyslogTemplateFilter.FileOper),
            new Macro("%NEW_FILE_TYPE%", "New file extension", SyslogTemplateFilter.FileOper),
            new Macro("%CLASS_NAME%", "Class name", SyslogTemplateFilter.FileOper),
            new Macro("%USER_SID%", "Perpetrator SID", SyslogTemplateFilter.FileOper),
            new Macro("%PERPETRATOR%", "Perpetrator", SyslogTemplateFilter.FileOper),
            new Macro("%ORIGINATING_SERVER%", "Originating Server", SyslogTemplateFilter.FileOper),
            new Macro("%ORIGINATING_SERVER_IP%", "Originating Server IP", SyslogTemplateFilter.FileOper),
            new Macro("%ORIGINATING_CLIENT%", "Originating Client", SyslogTemplateFilter.FileOper),
            new Macro("%ORIGINATING_CLIENT_HOST%", "Resolved Originating Client Host Name", SyslogTemplateFilter.FileOper),
            new Macro("%OBJECT_TYPE%", "Object type", SyslogTemplateFilter.FileOper),
            new Macro("%SUCCESS%", "Success", SyslogTemplateFilter.FileOper),
            new Macro("%BLOCKED_EVENT%", "Blocked", SyslogTemplateFilter.FileOper),
            new Macro("%ATTRIBUTE_NAME%", "Attribute Name", SyslogTemplateFilter.FileOper),
            new Macro("%ATTRIBUTE_VALUE%", "New Attribute Value", SyslogTemplateFilter.FileOper),
            new Macro("%OLD_ATTRIBUTE_VALUE%", "Old Attribute Value", SyslogTemplateFilter.FileOper),
            new Macro("%OPERATION%", "Operation Performed", SyslogTemplateFilter.FileOper),
            new Macro("%PROTOCOL%", "Protocol", SyslogTemplateFilter.FileOper),
            new Macro("%PROTOCOL_VERSION%", "Protocol Version (only for C-mode NetApp)", SyslogTemplateFilter.FileOper),
            new Macro("%UNCPATH%", "UNC Path", SyslogTemplateFilter.FileOper),
            new Macro("%RENAMEUNCPATH%", "Rename UNC Path", SyslogTemplateFilter.FileOper),
            new Macro("%IO_TYPE%", "Type of I/O activity (filesystem, VSS)", SyslogTemplateFilter.FileOper),
            new Macro("%PERMISSIONS_SDDL_DIFF%", "Permission change details in SDDL format, '<REMOVED> <ADDED>' (Windows only)", SyslogTemplateFilter.FileOper),

            //sharepoint events
            new Macro("%SYSLOG_DATE%", "Date/Time of event (local time, Syslog format)", SyslogTemplateFilter.SharePoint),
            new Macro("%TIME_STAMP%", "Date/Time of event (local time)", SyslogTemplateFilter.SharePoint),
            new Macro("%TIME_STAMP_UTC%", "Date/Time of event (UTC)", SyslogTemplateFilter.SharePoint),
            new Macro("%COMPANY%", "Company name", SyslogTemplateFilter.SharePoint),
            new Macro("%PRODUCT%", "Product name", SyslogTemplateFilter.SharePoint),
            new Macro("%PRODUCT_VERSION%", "Product version", SyslogTemplateFilter.SharePoint),
            new Macro("%HOST%", "Host Name", SyslogTemplateFilter.SharePoint),
            new Macro("%SITE_ID%", "Site Id", SyslogTemplateFilter.SharePoint),
            new Macro("%WEB_TITLE%", "Web Title", SyslogTemplateFilter.SharePoint),
            new Macro("%SITE_URL%", "Site Url", SyslogTemplateFilter.SharePoint),
            new Macro("%DOC_LOCATION%", "Document Location", SyslogTemplateFilter.SharePoint),
            new Macro("%USER_ID%", "User Id", SyslogTemplateFilter.SharePoint),
            new Macro("%USER_NAME%", "User Name", SyslogTemplateFilter.SharePoint),
            new Macro("%USER_LOGIN%", "User Login", SyslogTemplateFilter.SharePoint),
            new Macro("%USER_SID%", "User SID", SyslogTemplateFilter.SharePoint),
            new Macro("%ITEM_ID%", "Item ID", SyslogTemplateFilter.SharePoint),
            new Macro("%ITEM_TITLE%", "Item Title", SyslogTemplateFilter.SharePoint),
            new Macro("%ITEM_TYPE%", "Item Type", SyslogTemplateFilter.SharePoint),
            new Macro("%EVENT_TYPE%", "Event Type", SyslogTemplateFilter.SharePoint),
            new Macro("%EVENT_SOURCE%", "Event Source", SyslogTemplateFilter.SharePoint),
            new Macro("%EVENT_DATA%", "Event Data", SyslogTemplateFilter.SharePoint),
            new Macro("%WEB_APPLICATION_NAME%", "Web Application Name", SyslogTemplateFilter.SharePoint),
            new Macro("%LOCATION_TYPE%", "Location Type", SyslogTemplateFilter.SharePoint),
            new Macro("%PATH%", "Path", SyslogTemplateFilter.SharePoint),
            new Macro("%PROTOCOL%", "Protocol", SyslogTemplateFilter.SharePoint),
            new Macro("%FULL_PATH%", "Full Path", SyslogTemplateFilter.SharePoint),
            new Macro("%CLIENT_IP%", "Client IP", SyslogTemplateFilter.SharePoint),
            new Macro("%APPPRINCIPAL_ID%", "AppPrincipal ID", SyslogTemplateFilter.SharePoint),
            new Macro("%SOURCE_NAME%", "Source Name", SyslogTemplateFilter.SharePoint),
            new Macro("%PARAM%", "Event Parameters", SyslogTemplateFilter.SharePoint),
            new Macro("%SUCCESS%", "Success", SyslogTemplateFilter.SharePoint),
            new Macro("%BLOCKED_EVENT%", "Blocked", SyslogTemplateFilter.SharePoint)
        };
    }
    
}
