/*
 * Installs and starts the local configuration agent as a Windows service, and turns account names
 * into security identifiers on a target host. LocalAgent checks the agent's TCP port, installs the
 * service from a binary beside the running assembly, switches its start type and starts it;
 * installation is skipped when the service already exists. AccountLookup searches WMI's
 * Win32_Account class when the account is local or the host is a domain controller, and falls back
 * to an LDAP search of the account's domain for non-local accounts. Both classes log through NLog
 * and turn failures into a plain Exception with the original message.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

using Branding;

using Configuration.Management.Deployment.Wmi;

using Configuration.Utils;

using MonitorService.Model;
using MonitorService.Model.Utils;

using Dalsanor.Common;



using NLog;
using ModelUtils = MonitorService.Model.Utils;

namespace Configuration.Management.Deployment
{
    class LocalAgent
    {
        /// <summary>
        /// Queried on every read rather than cached, so it reflects the service state at the moment
        /// of the call; InstallAgentService uses it to make a repeated install do nothing.
        /// </summary>
        public bool IsInstalled
        {
            get { return ModelUtils.ServiceUtil.IsServiceInstalled ( ServiceName ); }
        }

        /// <summary>
        /// Asserts that ResourceDataProvider TCP port is not occupied by another application.
        /// </summary>
        public void EnsureAgentPortIsNotOccupied ()
        {

            // The port is checked only for the net.tcp protocol; with any other protocol the
            // method returns without looking at the port.
            if ( ManagementConfig.AgentProtocol == "net.tcp" )
            {
                if ( NetworkUtils.IsTcpPortOccupied ( ManagementConfig.AgentPort ) )
                {
                    // The failure is logged before the throw, so it is recorded whatever the
                    // caller does with the exception.
                    Log.Fatal ( "TCP port {0} is already in use.", ManagementConfig.AgentPort );
                    throw new Exception ( "TCP port {0} is already in use.".FormatWith ( ManagementConfig.AgentPort ) );
                }
            }
        }

        public void InstallAgentService ()
        {
            try
            {
                // Returning here also skips the start-type change below, so an existing service
                // keeps the start type it already has.
                if ( IsInstalled )
                {
                    Log.Debug ( "The Agent service is already installed." );
                    return;
                }

                // The service binary must be deployed in the same directory as the executing
                // assembly, because its path is built from that directory and ServiceFileName.
                var assemblyDirectory = Path.GetDirectoryName ( Assembly.GetExecutingAssembly ().Location );
                var serviceBinaryPath = Path.Combine ( assemblyDirectory, ServiceFileName );

                Log.Info ( "Installing the Agent service" );
                Log.Debug ( "Agent service path: {0}", serviceBinaryPath );
                ModelUtils.ServiceUtil.Install (
                    ServiceName,
                    ServiceDisplayName,
                    ServiceDescription,
                    serviceBinaryPath );

                Log.Info ( "Enabling the Agent service" );
                // The start type is changed only after Install has returned; an exception from
                // either call ends up in the catch below.
                ModelUtils.ServiceUtil.TryChangeStartType ( ServiceName, true );
            }
            catch ( Exception e )
            {
                Log.ErrorException ( "Failed to install the Agent service.", e );
                // The new exception carries only the original message, not the original as its
                // inner exception; the full exception survives only in the log entry above.
                throw new Exception ( "Failed to install the Agent service. {0}".FormatWith ( e.Message ) );
            }
        }

        public void StartAgentService ()
        {
            try
            {
                Log.Debug ( "Starting the Agent service" );
                // Whatever StartAsync returns is discarded, so only exceptions thrown while making
                // the call itself reach the catch below.
                ModelUtils.ServiceUtil.StartAsync ( ServiceName );
            }
            catch ( Exception e )
            {
                Log.ErrorException ( "Failed to start the Agent service.", e );
                throw new Exception ( "Failed to start the Agent service. {0}".FormatWith ( e.Message ) );
            }
        }

        /// <summary>
        /// The service identity strings come from the Strings class and are read once, when this
        /// class is first used.
        /// </summary>
        private static readonly string ServiceName = Strings.ConfigurationAgentServiceName;
        private static readonly string ServiceFileName = Strings.ConfigurationAgentServiceFileName;
        private static readonly string ServiceDisplayName = Strings.ConfigurationAgentServiceDisplayName;
        private static readonly string ServiceDescription = Strings.ConfigurationAgentServiceDescription;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger ();
    }

    class AccountLookup
    {
        /// <summary>
        /// Resolves a SID of the given account.
        /// </summary>
        /// <param name="connection">A connection to the target host..</param>
        /// <param name="accountName">An account name (e.g. AD\User1, User1@corp.example, LocalAccount, LOCALHOST\LocalAccount ).</param>
        /// <returns>A resolved SID.</returns>
        /// <exception cref="Exception">Thrown if a SID cannot be resolved.</exception>
        public SecurityIdentifier ResolveSid ( Connection connection, string accountName )
        {
            // A null from TryResolveSid means neither WMI nor LDAP found the account, and it
            // becomes an exception here; errors raised during the search are already thrown by
            // TryResolveSid.
            var sid = TryResolveSid ( connection, accountName );
            if ( sid == null )
                throw new Exception ( "Cannot resolve a SID of the account '{0}'.".FormatWith ( accountName ) );
            return sid;
        }

        /// <summary>
        /// Attempts to resolve a SID of the given account.
        /// </summary>
        /// <param name="connection">A connection to the target host..</param>
        /// <param name="accountName">An account name (e.g. AD\User1, User1@corp.example, LocalAccount, LOCALHOST\LocalAccount ).</param>
        /// <returns>A resolved SID or null if the account doesn't exist.</returns>
        public SecurityIdentifier TryResolveSid ( Connection connection, string accountName )
        {
            // These checks run before the try, so their exceptions reach the caller unwrapped.
            Arg.IsNotNull ( connection, "connection" );
            Arg.IsNotNullOrEmpty ( accountName, "accountName" );

            try
            {
                // Credentials is used here only to split the account name into its Domain,
                // UserName and FullName parts; the empty password plays no part in the lookup.
                var credentials = new Credentials ( accountName, "" );
                SecurityIdentifier sid = null;

                // The account counts as local when its domain is a dot or equals the connection's
                // host name without regard to case, so with host HOST1 a domain of host1 is local.
                var accountIsLocal = credentials.Domain.EqualsNoCase ( connection.Host )
                                     || credentials.Domain == ".";
                // On a domain controller the WMI search also runs for non-local accounts, and LDAP
                // remains the fallback when it finds nothing.
                var targetHostIsDc = new WmiEnvironment ( connection.WmiConnection ).IsDomainController ();

                Log.Debug ( "Resolving a SID of '{0}'. Account is local: {1}; Target host is a DC: {2}.", credentials.FullName, accountIsLocal, targetHostIsDc );

                if ( accountIsLocal || targetHostIsDc )
                {
                    Log.Debug ( "Searching for account with WMI." );

                    var domain = credentials.Domain;
                    // The WQL filter is matched against the host name, so a dot domain is replaced
                    // by connection.Host before the query is built.
                    if ( domain == "." )
                        domain = connection.Host;

                    // Both values are escaped because they sit inside single-quoted WQL literals;
                    // only the first matching instance is used.
                    var instance = connection.WmiConnection.Class ( "Win32_Account" )
                                             .Instances ( "Name='{0}' and Domain='{1}'".FormatWith ( EscapeWql ( credentials.UserName ), EscapeWql ( domain ) ) )
                                             .FirstOrDefault ();
                    if ( instance != null )
                    {
                        var sidString = instance["SID"] as string;
                        Log.Debug ( "Account found, SID: {0}.", sidString );

                        // A missing or empty SID property leaves sid null, which for a non-local
                        // account lets the LDAP search below run.
                        if ( !sidString.IsNullOrEmpty () )
                            sid = new SecurityIdentifier ( sidString );
                    }
                    else
                    {
                        Log.Debug ( "WMI search returned no results." );
                    }
                }

                // LDAP runs for non-local accounts whenever WMI was skipped or found nothing; a
                // local account never reaches it, so an unmatched local account returns null.
                if ( sid == null && !accountIsLocal )
                {
                    Log.Debug ( "Searching for account with LDAP." );

                    using ( var rootEntry = connection.GetDirectoryEntry ( "LDAP://{0}".FormatWith ( credentials.Domain ) ) )
                    using ( var searcher = new DirectorySearcher (
                        searchRoot: rootEntry,
                        filter: "(|(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))(&(objectCategory=group)(sAMAccountName={0})))".FormatWith ( EscapeLdap ( credentials.UserName ) ),
                        propertiesToLoad: new[] { "objectSid" },
                        scope: SearchScope.Subtree ) )
                    {
                        var result = searcher.FindOne ();
                        if ( result != null )
                        {
                            // objectSid is loaded in its binary form, which SecurityIdentifier
                            // reads starting at offset 0.
                            var sidBytes = result.Properties["objectSid"][0] as byte[];
                            Log.Debug ( "Account found, SID array length: {0}.", sidBytes.Length );
                            sid = new SecurityIdentifier ( sidBytes, 0 );
                            Log.Debug ( "Account found, SID: {0}.", sid );
                        }
                        else
                        {
                            Log.Debug ( "LDAP search returned no results." );
                        }
                    }
                }

                return sid;
            }
            catch ( Exception e )
            {
                // Failures of the WMI query, the directory search and SID parsing are all rethrown
                // with the account name, keeping the original as the inner exception.
                throw new Exception ( "Cannot resolve a SID of the account '{0}'. {1}.".FormatWith ( accountName, e.Message ), e );
            }
        }

        /// <summary>
        /// Null passes through unchanged.
        /// </summary>
        private static string EscapeWql ( string value )
        {
            if ( value == null )
                return value;
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not doubled again; O'Neil becomes O\'Neil.
            return value.Replace ( "\\", "\\\\" ).Replace ( "'", "\\'" );
        }

        /// <summary>
        /// Replaces each character with special meaning in an LDAP filter by a backslash and its
        /// two-digit hex code, so a*b becomes a\2ab; null passes through unchanged.
        /// </summary>
        private static string EscapeLdap ( string value )
        {
            if ( value == null )
                return value;

            var sb = new StringBuilder ();
            foreach ( var c in value )
            {
                switch ( c )
                {
                    case '\\':
                        sb.Append ( "\\5c" );
                        break;
                    case '*':
                        sb.Append ( "\\2a" );
                        break;
                    case '(':
                        sb.Append ( "\\28" );
                        break;
                    case ')':
                        sb.Append ( "\\29" );
                        break;
                    case '\0':
                        sb.Append ( "\\00" );
                        break;
                    default:
                        sb.Append ( c );
                        break;
                }
            }
            return sb.ToString ();
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger ();
    }
}
