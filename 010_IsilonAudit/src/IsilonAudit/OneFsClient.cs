/*
 * Wraps the OneFS Platform REST API to read and write audit settings and to list access zones, the
 * cluster version, and SMB and NFS shares. Each public call follows the same path. ComposeRequest
 * builds a JSON request. GetClient supplies a fresh RestClient with basic-auth credentials, a
 * configurable timeout and user agent, and a certificate callback. EnsureStatusIs checks the
 * response before the deserialized data is returned. The only state the methods share is the host
 * and credentials fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Deserializers;
using RestSharp.Serialization.Json;
using Dalsanor.Common;

namespace IsilonAudit
{
    /// <summary>
    /// OneFS REST client.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class OneFsClient
    {
        /// <summary>
        /// Built once in the static constructor and used as the default user agent. A "UserAgent"
        /// config value overrides it on every request.
        /// </summary>
        private static readonly string UserAgent;

        private string _clusterIpOrHostName;
        private string _userName;
        private string _password;

        static OneFsClient()
        {
            UserAgent = Branding.Strings.CelerraServiceOneFsClientName + "/" + new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneFsClient"/> class.
        /// </summary>
        /// <param name="clusterIpOrHostName">IP address or name of the OneFS cluster.</param>
        /// <param name="userName">Username to authenticate with.</param>
        /// <param name="password">User's password.</param>
        public OneFsClient(string clusterIpOrHostName, string userName, string password)
        {
            // Only the host is checked. The user name and password are stored as given and are
            // sent as basic credentials on every request.
            Arg.IsNotNullOrEmpty(clusterIpOrHostName, "clusterIpOrHostName", "Cluster IP or name cannot be empty.");

            _clusterIpOrHostName = clusterIpOrHostName;
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Gets Isilon Audit configuration.
        /// </summary>
        /// <returns>Deserialized auditing configuration.</returns>
        public AuditSettings GetAuditSettings()
        {
            // The "settings" root element makes the deserializer read the object under that JSON
            // key instead of the top level of the body.
            RestRequest request = ComposeRequest("platform/1/audit/settings", Method.GET, "settings");
            IRestResponse<AuditSettings> response = GetClient().Execute<AuditSettings>(request);
            EnsureStatusIs(response, HttpStatusCode.OK);
            return response.Data;
        }

        /// <summary>
        /// Sets Isilon Audit configuration.
        /// </summary>
        /// <param name="settings">Audit configuration to set.</param>
        /// <param name="fieldsToModify">Not used; all fields are sent.</param>
        public void SetAuditSettings(AuditSettings settings, params string[] fieldsToModify)
        {
            Arg.IsNotNull(settings, "settings");
            // No root element is set because this request sends a body and does not parse one.
            RestRequest request = ComposeRequest("platform/1/audit/settings", Method.PUT);
            request.AddBody(settings);
            IRestResponse response = GetClient().Execute(request);
            // Both 204 and 200 count as success for the PUT; any other status throws.
            EnsureStatusIs(response, HttpStatusCode.NoContent, HttpStatusCode.OK);
        }

        public List<AccessZone> GetZones()
        {
            RestRequest request = ComposeRequest("platform/1/zones", Method.GET, "zones");
            IRestResponse<List<AccessZone>> response = GetClient().Execute<List<AccessZone>>(request);
            EnsureStatusIs(response, HttpStatusCode.OK);
            return response.Data;
        }

        public OneFsVersion GetVersion()
        {
            // The "onefs_version" root element picks the version object out of the larger cluster
            // config response.
            RestRequest request = ComposeRequest("platform/1/cluster/config", Method.GET, "onefs_version");
            IRestResponse<OneFsVersion> response = GetClient().Execute<OneFsVersion>(request);
            EnsureStatusIs(response, HttpStatusCode.OK);
            return response.Data;
        }

        /// <summary>
        /// Checks response status and throws WebException with meaningful description if status is wrong.
        /// </summary>
        /// <param name="response">Isilon OneFS response.</param>
        /// <param name="expectedStatuses">Expected status.</param>
        private static void EnsureStatusIs(IRestResponse response, params HttpStatusCode[] expectedStatuses)
        {
            // Transport failures such as timeouts, name resolution errors or a rejected
            // certificate leave ResponseStatus other than Completed and throw here. The HTTP
            // status code is therefore read only for requests that actually completed.
            EnsureSuccessfulResponseStatus(response);

            if (Array.IndexOf(expectedStatuses, response.StatusCode) < 0)
            {
                // The error body is read from its "errors" key. Each entry adds "code - message.
                // ", and the " Details: " prefix goes in only before the first entry. An empty
                // error list leaves the last part of the exception message blank.
                var deserializer = new JsonDeserializer { RootElement = "errors" };
                var errors = new StringBuilder();
                foreach (var error in deserializer.Deserialize<List<ErrorDescription>>(response))
                {
                    if (errors.Length == 0)
                    {
                        errors.Append(" Details: ");
                    }
                    errors.AppendFormat("{0} - {1}. ", error.code, error.message);
                }

                throw new WebException(StringExtensions.FormatWith("Invalid status code {0} \"{1}\" retrieved from OneFS Platform API. Resource: {2}, Method: {3}. {4}",
                    response.StatusCode,
                    response.StatusDescription,
                    response.Request.Resource,
                    response.Request.Method,
                    errors.ToString()));
            }
        }

        /// <summary>
        /// Checks the status of REST server response. If it's not success - throws WebException.
        /// </summary>
        /// <param name="response"></param>
        private static void EnsureSuccessfulResponseStatus(IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new WebException(StringExtensions.FormatWith("Cannot connect to OneFS Platform API. Resource: {0}, Method: {1}, Response Status: {2} {3}",
                    response.Request.Resource,
                    response.Request.Method,
                    response.ResponseStatus,
                    response.ErrorMessage));
            }
        }

        private static RestRequest ComposeRequest(string resource, Method method, string rootElement = null)
        {
            var request = new RestRequest(resource, method) { RequestFormat = DataFormat.Json };
            // A null or empty root element keeps RestSharp's default, so the response is
            // deserialized from the top level of the document.
            if (!rootElement.IsNullOrEmpty())
            {
                request.RootElement = rootElement;
            }
            return request;
        }

        /// <summary>
        /// A new client is built for each call and nothing is cached. Changes to the timeout or
        /// user-agent config values therefore apply from the next request. The timeout is the
        /// config value in milliseconds, 30000 by default, and the TimeSpan round trip returns that
        /// same number.
        /// </summary>
        private RestClient GetClient()
        {
            return new RestClient("https://" + _clusterIpOrHostName)
            {
                Authenticator = new HttpBasicAuthenticator(_userName, _password),
                Timeout = (int)TimeSpan.FromMilliseconds(Config.Get<int>("RequestTimeoutMsec", 30000)).TotalMilliseconds,
                FollowRedirects = true,
                UserAgent = Config.Get("UserAgent", UserAgent),
                RemoteCertificateValidationCallback = ValidateCertificate
            };
        }

        /// <summary>
        /// Manual certificate validation callback of the cluster's requests. A certificate with errors is accepted only if both its issuer and subject mention Isilon.
        /// </summary>
        private static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate that passes normal chain and name validation is accepted as is.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // Both strings are lowercased before the search, so the match ignores case. A missing
            // certificate is rejected whenever there are policy errors.
            return certificate != null 
                && certificate.Issuer.ToLowerInvariant().Contains("isilon") 
                && certificate.Subject.ToLowerInvariant().Contains("isilon");
        }
        /// <summary>
        /// Reports failure through the error out parameter instead of throwing. On return, res is
        /// never null. If the SMB request fails, res is empty. If only the NFS request fails, res
        /// holds just the SMB shares, and error carries the exception message.
        /// </summary>
        public void GetShares(out ShareStruct[] res, out string error)
        {
            res = null;
            error = "";
            ShareStruct[] smbShares = new ShareStruct[0];
            ShareStruct[] nfsShares = new ShareStruct[0];
                try
            {

                 // Get the names of the SMB shares
                    RestRequest request = ComposeRequest("/platform/1/protocols/smb/shares?limit=5000&scope=user", Method.GET, "shares");
                    IRestResponse<List<SmbShare>> response = GetClient().Execute<List<SmbShare>> (request);
                    EnsureStatusIs(response, HttpStatusCode.OK);
                    smbShares = response.Data.Select(i => new ShareStruct { IsNfs = false, Share = i.name, Path = i.path }).ToArray();
                                                                                                            
                // Get the names of the NFS shares
                    RestRequest request1 = ComposeRequest("/platform/2/protocols/nfs/aliases?limit=5000&scope=user", Method.GET, "aliases");
                    IRestResponse<List<SmbShare>> response1 = GetClient().Execute<List<SmbShare>>(request1);
                    EnsureStatusIs(response1, HttpStatusCode.OK);
                    nfsShares = response1.Data.Select(i => new ShareStruct { IsNfs = true, Share = i.name, Path = i.path }).ToArray();

            }

            catch (Exception ex)
            { error = ex.Message; }


            // SMB shares come first and NFS shares follow them. For example, 3 SMB and 2 NFS
            // shares give an array of 5, with the NFS entries at indexes 3 and 4.
            res = new ShareStruct[smbShares.Length + nfsShares.Length];
            smbShares.CopyTo(res, 0);
            nfsShares.CopyTo(res, smbShares.Length);
        }


        /// <summary>
        /// Deserialization class for OneFS platform version.
        /// </summary>
        public class OneFsVersion
        {
            /// <summary>
            /// The property names match the JSON keys of the "onefs_version" object returned by the
            /// cluster config call.
            /// </summary>
            public string build { get; set; }
            public string release { get; set; }
            public string revision { get; set; }
            public string type { get; set; }
            public string version { get; set; }

            /// <summary>
            /// Strips one leading "v" from release before parsing, so "v8.2.1" becomes version
            /// 8.2.1. A string that does not parse yields new Version(), which is 0.0.
            /// </summary>
            public Version ToVersion()
            {
                Version result;
                return Version.TryParse(release.StartsWith("v") ? release.Substring(1) : release, out result) ? result : new Version();
            }

            /// <summary>
            /// Returns the version field rather than release, so the display text may differ from
            /// what ToVersion parses.
            /// </summary>
            public override string ToString()
            {
                return version;
            }
        }
    }
}
