/*
 * Calls the REST endpoints of a remote API through RestSharp and returns typed models. Every
 * endpoint has four entry points: a plain method and an Async method that return only Data, each
 * delegating to a WithHttpInfo twin that does the work. That twin checks required arguments and
 * has PrepareCall build headers, credentials and body from the shared Configuration. It then fills
 * path parameters, sends through Configuration.ApiClient, lets CheckResponse turn a rejected
 * response into an exception, and wraps status, flattened headers and the deserialized body in an
 * ApiResponse. Configuration and ExceptionFactory are the only instance state, and every call
 * reads both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public partial class DefaultApi : IDefaultApi
    {
        /// <summary>
        /// This field starts as a factory that returns null for every response, so no response
        /// counts as an error. Both constructors replace it with
        /// Configuration.DefaultExceptionFactory before any call can run.
        /// </summary>
        private IO.Swagger.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class.
        /// </summary>
        public DefaultApi(String basePath)
        {
            // Only BasePath is set here. Default headers, credentials and the ApiClient are
            // whatever this freshly constructed Configuration holds.
            this.Configuration = new IO.Swagger.Client.Configuration { BasePath = basePath };

            // The value goes through the property, whose setter stores it without checks, so the
            // shared default factory lands in _exceptionFactory.
            ExceptionFactory = IO.Swagger.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class
        /// using Configuration object
        /// </summary>
        public DefaultApi(IO.Swagger.Client.Configuration configuration)
        {
            // A null argument falls back to a fresh Configuration. After either constructor,
            // Configuration is non-null until someone assigns null through its public setter,
            // which would make the next call fail when PrepareCall reads it.
            this.Configuration = configuration ?? new IO.Swagger.Client.Configuration();

            // This is the same default factory as in the base-path constructor, so both kinds of
            // instance decide about failures in the same way.
            ExceptionFactory = IO.Swagger.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            // Reads the URL the REST client actually holds rather than Configuration.BasePath, so
            // it shows whatever the ApiClient made of the configured path.
            return this.Configuration.ApiClient.RestClient.BaseUrl.ToString();
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        /// <value>An instance of the Configuration</value>
        public IO.Swagger.Client.Configuration Configuration { get; set; }

        /// <summary>
        /// Provides a factory method hook for the creation of exceptions.
        /// </summary>
        public IO.Swagger.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                // Invoking a multicast delegate returns only the last handler's result, so the
                // exceptions built by earlier handlers would be lost. The getter refuses such a
                // value, and because CheckResponse reads this property, every API call then throws
                // InvalidOperationException. A null factory passes this check and turns off
                // response checking.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            // The setter stores any delegate, including null or a multicast one; validation
            // happens only when the property is read.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Headers, basic authentication and the body of one call; the same for every operation.
        /// </summary>
        private void PrepareCall(String methodName, object body, out Dictionary<String, String> headerParams,
            out Dictionary<String, String> pathParams, out Object postBody, out String contentType)
        {
            // Returned empty. Operations whose path has placeholders add their entries after this
            // call, keyed by the placeholder text.
            pathParams = new Dictionary<String, String>();
            // Copies DefaultHeader, so the Accept and Authorization entries set below belong to
            // this call only and never change the shared configuration dictionary.
            headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            // Stays null unless a body is passed, so the GET and DELETE operations send no
            // payload.
            postBody = null;

            // ApiClient chooses both the content type and the accept value from the single offer
            // application/json.
            contentType = this.Configuration.ApiClient.SelectHeaderContentType(new String[] { "application/json" });
            String accept = this.Configuration.ApiClient.SelectHeaderAccept(new String[] { "application/json" });
            // When the selection yields null, no Accept header is sent.
            if (accept != null)
                headerParams.Add("Accept", accept);

            // Only the POST operations pass a model here. It is serialized once with
            // ApiClient.Serialize, and that text becomes localVarPostBody.
            if (body != null)
                postBody = this.Configuration.ApiClient.Serialize(body);

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Either a user name or a password is enough to add the header. For Username u and
                // Password p the encoded text is "u:p"; with a null Password it is "u:", because
                // concatenating null adds nothing. The indexer overwrites any Authorization
                // already present in the copied DefaultHeader.
                headerParams["Authorization"] = "Basic " + ApiClient.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password);
            }
        }

        /// <summary>
        /// Returns normally when there is no factory or the factory returns null. Otherwise it
        /// throws the exception the factory built, so callers never receive the ApiResponse of a
        /// rejected call.
        /// </summary>
        private void CheckResponse(String methodName, IRestResponse response)
        {
            // The property is read once for the null test and again for the call, and each read
            // runs the multicast check.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory(methodName, response);
                if (exception != null) throw exception;
            }
        }

        /// <summary>
        /// Flattens the response headers into a name-to-text map stored in ApiResponse.
        /// </summary>
        private static Dictionary<String, String> GetHeaders(IRestResponse response)
        {
            var headers = new Dictionary<String, String>();
            // The indexer assignment means that when a header name repeats, the last value wins. A
            // null value is stored as null instead of being skipped.
            foreach (var h in response.Headers)
                headers[h.Name] = h.Value == null ? null : h.Value.ToString();
            return headers;
        }

        /// <summary>
        /// DELETE /audit_destinations/amqp/{destination_name}
        /// </summary>
        public void AuditDestinationsAmqpDestinationNameDelete(string destinationName)
        {
            // Discards the ApiResponse; failures still surface as exceptions thrown from the
            // WithHttpInfo call.
            AuditDestinationsAmqpDestinationNameDeleteWithHttpInfo(destinationName);
        }

        /// <summary>
        /// DELETE /audit_destinations/amqp/{destination_name}
        /// </summary>
        public ApiResponse<Object> AuditDestinationsAmqpDestinationNameDeleteWithHttpInfo(string destinationName)
        {
            // verify the required parameter 'destinationName' is set
            if (destinationName == null)
                throw new ApiException(400, "Missing required parameter 'destinationName' when calling DefaultApi->AuditDestinationsAmqpDestinationNameDelete");

            // Reached only for a non-null name, because the check above throws ApiException 400
            // locally without sending a request; an empty string passes. The braces stay in this
            // path and go to ApiClient together with localVarPathParams.
            var localVarPath = "/audit_destinations/amqp/{destination_name}";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            // A null body here leaves localVarPostBody null, so the DELETE carries no payload.
            PrepareCall("AuditDestinationsAmqpDestinationNameDelete", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);
            // The key must equal the placeholder text destination_name exactly. For
            // destinationName "audit1" the map holds destination_name → the ParameterToString form
            // of "audit1".
            localVarPathParams.Add("destination_name", this.Configuration.ApiClient.ParameterToString(destinationName));

            // The query, form-field and file collections are new and empty on every call; only the
            // headers, path parameters, body and content type vary between operations.
            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.DELETE, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            // Runs before the result is built, so a response the factory rejects never becomes an
            // ApiResponse.
            CheckResponse("AuditDestinationsAmqpDestinationNameDelete", localVarResponse);

            // Data is null because this DELETE has no response model; only the numeric status,
            // such as 200, and the headers are returned.
            return new ApiResponse<Object>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                null);
        }

        /// <summary>
        /// DELETE /audit_destinations/amqp/{destination_name}
        /// </summary>
        public async System.Threading.Tasks.Task AuditDestinationsAmqpDestinationNameDeleteAsync(string destinationName)
        {
            // Awaits the HTTP-info variant and drops its result, like the synchronous wrapper.
            await AuditDestinationsAmqpDestinationNameDeleteAsyncWithHttpInfo(destinationName);
        }

        /// <summary>
        /// DELETE /audit_destinations/amqp/{destination_name}
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<Object>> AuditDestinationsAmqpDestinationNameDeleteAsyncWithHttpInfo(string destinationName)
        {
            // verify the required parameter 'destinationName' is set
            if (destinationName == null)
                throw new ApiException(400, "Missing required parameter 'destinationName' when calling DefaultApi->AuditDestinationsAmqpDestinationNameDelete");

            // The preparation matches the synchronous DELETE; only the send step differs.
            var localVarPath = "/audit_destinations/amqp/{destination_name}";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("AuditDestinationsAmqpDestinationNameDelete", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);
            localVarPathParams.Add("destination_name", this.Configuration.ApiClient.ParameterToString(destinationName));

            // CallApiAsync is awaited and its result cast, so the caller's thread is free while
            // the request runs. CheckResponse then runs after the await, on the continuation.
            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.DELETE, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("AuditDestinationsAmqpDestinationNameDelete", localVarResponse);

            return new ApiResponse<Object>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                null);
        }

        /// <summary>
        /// GET /audit_destinations/amqp
        /// </summary>
        public List<AMQPAuditDestination> AuditDestinationsAmqpGet()
        {
            ApiResponse<List<AMQPAuditDestination>> localVarResponse = AuditDestinationsAmqpGetWithHttpInfo();
            // Returns only the deserialized list; the status code and headers are dropped.
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /audit_destinations/amqp
        /// </summary>
        public ApiResponse<List<AMQPAuditDestination>> AuditDestinationsAmqpGetWithHttpInfo()
        {
            // There are no required parameters, so there is no null check and the path has no
            // placeholders to fill.
            var localVarPath = "/audit_destinations/amqp";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("AuditDestinationsAmqpGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            // A rejected response throws here, before deserialization is attempted.
            CheckResponse("AuditDestinationsAmqpGet", localVarResponse);

            // Deserialize returns object. The cast to List<AMQPAuditDestination> throws
            // InvalidCastException if ApiClient produced another type.
            return new ApiResponse<List<AMQPAuditDestination>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AMQPAuditDestination>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AMQPAuditDestination>)));
        }

        /// <summary>
        /// GET /audit_destinations/amqp
        /// </summary>
        public async System.Threading.Tasks.Task<List<AMQPAuditDestination>> AuditDestinationsAmqpGetAsync()
        {
            ApiResponse<List<AMQPAuditDestination>> localVarResponse = await AuditDestinationsAmqpGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /audit_destinations/amqp
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<List<AMQPAuditDestination>>> AuditDestinationsAmqpGetAsyncWithHttpInfo()
        {
            var localVarPath = "/audit_destinations/amqp";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("AuditDestinationsAmqpGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            // Awaited send; the rest matches the synchronous GET step for step.
            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("AuditDestinationsAmqpGet", localVarResponse);

            return new ApiResponse<List<AMQPAuditDestination>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AMQPAuditDestination>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AMQPAuditDestination>)));
        }

        /// <summary>
        /// POST /audit_destinations/amqp
        /// </summary>
        public AMQPAuditDestination AuditDestinationsAmqpPost(AMQPAuditDestination target)
        {
            // Returns the model the server sends back for the POST, not the target object that was
            // passed in.
            ApiResponse<AMQPAuditDestination> localVarResponse = AuditDestinationsAmqpPostWithHttpInfo(target);
            return localVarResponse.Data;
        }

        /// <summary>
        /// POST /audit_destinations/amqp
        /// </summary>
        public ApiResponse<AMQPAuditDestination> AuditDestinationsAmqpPostWithHttpInfo(AMQPAuditDestination target)
        {
            // verify the required parameter 'target' is set
            if (target == null)
                throw new ApiException(400, "Missing required parameter 'target' when calling DefaultApi->AuditDestinationsAmqpPost");

            // Same path as the GET of destinations; only the HTTP method and the body differ.
            var localVarPath = "/audit_destinations/amqp";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            // target is the body argument, so PrepareCall serializes it and picks the JSON content
            // type sent with it.
            PrepareCall("AuditDestinationsAmqpPost", target, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.POST, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("AuditDestinationsAmqpPost", localVarResponse);

            // The response body is deserialized as a single AMQPAuditDestination rather than a
            // list.
            return new ApiResponse<AMQPAuditDestination>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (AMQPAuditDestination)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(AMQPAuditDestination)));
        }

        /// <summary>
        /// POST /audit_destinations/amqp
        /// </summary>
        public async System.Threading.Tasks.Task<AMQPAuditDestination> AuditDestinationsAmqpPostAsync(AMQPAuditDestination target)
        {
            ApiResponse<AMQPAuditDestination> localVarResponse = await AuditDestinationsAmqpPostAsyncWithHttpInfo(target);
            return localVarResponse.Data;
        }

        /// <summary>
        /// POST /audit_destinations/amqp
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<AMQPAuditDestination>> AuditDestinationsAmqpPostAsyncWithHttpInfo(AMQPAuditDestination target)
        {
            // verify the required parameter 'target' is set
            if (target == null)
                throw new ApiException(400, "Missing required parameter 'target' when calling DefaultApi->AuditDestinationsAmqpPost");

            // Reached only for a non-null target. A null one faults the returned task with
            // ApiException 400 before any request is made, because exceptions thrown inside an
            // async method are stored on its task.
            var localVarPath = "/audit_destinations/amqp";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("AuditDestinationsAmqpPost", target, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.POST, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("AuditDestinationsAmqpPost", localVarResponse);

            // Same single-object deserialization as the synchronous POST.
            return new ApiResponse<AMQPAuditDestination>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (AMQPAuditDestination)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(AMQPAuditDestination)));
        }

        /// <summary>
        /// GET /sysinfo
        /// </summary>
        public SysInfo SysinfoGet()
        {
            ApiResponse<SysInfo> localVarResponse = SysinfoGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /sysinfo
        /// </summary>
        public ApiResponse<SysInfo> SysinfoGetWithHttpInfo()
        {
            // A plain GET with no parameters and no body; the only per-call inputs are the headers
            // and credentials taken from Configuration.
            var localVarPath = "/sysinfo";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("SysinfoGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("SysinfoGet", localVarResponse);

            // The body is read as one SysInfo object rather than a list.
            return new ApiResponse<SysInfo>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (SysInfo)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(SysInfo)));
        }

        /// <summary>
        /// GET /sysinfo
        /// </summary>
        public async System.Threading.Tasks.Task<SysInfo> SysinfoGetAsync()
        {
            ApiResponse<SysInfo> localVarResponse = await SysinfoGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /sysinfo
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<SysInfo>> SysinfoGetAsyncWithHttpInfo()
        {
            var localVarPath = "/sysinfo";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("SysinfoGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            // The async variants pass the same method name as the synchronous ones, so an
            // ExceptionFactory cannot tell them apart by that name.
            CheckResponse("SysinfoGet", localVarResponse);

            return new ApiResponse<SysInfo>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (SysInfo)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(SysInfo)));
        }

        /// <summary>
        /// GET /volumes/access_points/ftpdirs
        /// </summary>
        public List<AccessPoint> VolumesAccessPointsFtpdirsGet()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = VolumesAccessPointsFtpdirsGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points/ftpdirs
        /// </summary>
        public ApiResponse<List<AccessPoint>> VolumesAccessPointsFtpdirsGetWithHttpInfo()
        {
            // The four access-point GETs differ only in this path, and all of them deserialize to
            // List<AccessPoint>.
            var localVarPath = "/volumes/access_points/ftpdirs";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsFtpdirsGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAccessPointsFtpdirsGet", localVarResponse);

            // Deserialized as List<AccessPoint>, the same model used by the shares, NFS-export and
            // all-access-point calls.
            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/access_points/ftpdirs
        /// </summary>
        public async System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsFtpdirsGetAsync()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = await VolumesAccessPointsFtpdirsGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points/ftpdirs
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsFtpdirsGetAsyncWithHttpInfo()
        {
            // The async variant builds the identical request, so switching between sync and async
            // does not change what is sent.
            var localVarPath = "/volumes/access_points/ftpdirs";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsFtpdirsGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAccessPointsFtpdirsGet", localVarResponse);

            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/access_points
        /// </summary>
        public List<AccessPoint> VolumesAccessPointsGet()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = VolumesAccessPointsGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points
        /// </summary>
        public ApiResponse<List<AccessPoint>> VolumesAccessPointsGetWithHttpInfo()
        {
            // Parent path of the ftpdirs, nfsexports and shares routes, requested here without any
            // query parameters.
            var localVarPath = "/volumes/access_points";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAccessPointsGet", localVarResponse);

            // An empty JSON array in the response would give an empty list; the cast is the same
            // as in the other access-point GETs.
            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/access_points
        /// </summary>
        public async System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsGetAsync()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = await VolumesAccessPointsGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsGetAsyncWithHttpInfo()
        {
            var localVarPath = "/volumes/access_points";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAccessPointsGet", localVarResponse);

            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/access_points/nfsexports
        /// </summary>
        public List<AccessPoint> VolumesAccessPointsNfsexportsGet()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = VolumesAccessPointsNfsexportsGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points/nfsexports
        /// </summary>
        public ApiResponse<List<AccessPoint>> VolumesAccessPointsNfsexportsGetWithHttpInfo()
        {
            // Only this path sets the NFS-export call apart from the other access-point GETs.
            var localVarPath = "/volumes/access_points/nfsexports";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsNfsexportsGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            // This name labels the operation for ExceptionFactory, so a factory can treat failures
            // per operation.
            CheckResponse("VolumesAccessPointsNfsexportsGet", localVarResponse);

            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/access_points/nfsexports
        /// </summary>
        public async System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsNfsexportsGetAsync()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = await VolumesAccessPointsNfsexportsGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points/nfsexports
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsNfsexportsGetAsyncWithHttpInfo()
        {
            var localVarPath = "/volumes/access_points/nfsexports";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsNfsexportsGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAccessPointsNfsexportsGet", localVarResponse);

            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/access_points/shares
        /// </summary>
        public List<AccessPoint> VolumesAccessPointsSharesGet()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = VolumesAccessPointsSharesGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points/shares
        /// </summary>
        public ApiResponse<List<AccessPoint>> VolumesAccessPointsSharesGetWithHttpInfo()
        {
            // Shares route; request building and response handling match the access-point GETs
            // above.
            var localVarPath = "/volumes/access_points/shares";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsSharesGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAccessPointsSharesGet", localVarResponse);

            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/access_points/shares
        /// </summary>
        public async System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsSharesGetAsync()
        {
            ApiResponse<List<AccessPoint>> localVarResponse = await VolumesAccessPointsSharesGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/access_points/shares
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsSharesGetAsyncWithHttpInfo()
        {
            var localVarPath = "/volumes/access_points/shares";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAccessPointsSharesGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            // Each call sends a new request; nothing from earlier responses is kept on the
            // instance.
            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAccessPointsSharesGet", localVarResponse);

            return new ApiResponse<List<AccessPoint>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AccessPoint>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AccessPoint>)));
        }

        /// <summary>
        /// GET /volumes/auditing
        /// </summary>
        public List<AuditingConfig> VolumesAuditingGet()
        {
            ApiResponse<List<AuditingConfig>> localVarResponse = VolumesAuditingGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/auditing
        /// </summary>
        public ApiResponse<List<AuditingConfig>> VolumesAuditingGetWithHttpInfo()
        {
            // Reads the auditing configurations as List<AuditingConfig>, with no parameters or
            // body.
            var localVarPath = "/volumes/auditing";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAuditingGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAuditingGet", localVarResponse);

            return new ApiResponse<List<AuditingConfig>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AuditingConfig>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AuditingConfig>)));
        }

        /// <summary>
        /// GET /volumes/auditing
        /// </summary>
        public async System.Threading.Tasks.Task<List<AuditingConfig>> VolumesAuditingGetAsync()
        {
            ApiResponse<List<AuditingConfig>> localVarResponse = await VolumesAuditingGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes/auditing
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<List<AuditingConfig>>> VolumesAuditingGetAsyncWithHttpInfo()
        {
            var localVarPath = "/volumes/auditing";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAuditingGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAuditingGet", localVarResponse);

            return new ApiResponse<List<AuditingConfig>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<AuditingConfig>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<AuditingConfig>)));
        }

        /// <summary>
        /// POST /volumes/auditing
        /// </summary>
        public AuditingConfig VolumesAuditingPost(AuditingConfig auditing)
        {
            // Returns the AuditingConfig the server sends back after the POST.
            ApiResponse<AuditingConfig> localVarResponse = VolumesAuditingPostWithHttpInfo(auditing);
            return localVarResponse.Data;
        }

        /// <summary>
        /// POST /volumes/auditing
        /// </summary>
        public ApiResponse<AuditingConfig> VolumesAuditingPostWithHttpInfo(AuditingConfig auditing)
        {
            // verify the required parameter 'auditing' is set
            if (auditing == null)
                throw new ApiException(400, "Missing required parameter 'auditing' when calling DefaultApi->VolumesAuditingPost");

            // Same path as the auditing GET; the POST below sends the serialized auditing argument
            // as its body.
            var localVarPath = "/volumes/auditing";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAuditingPost", auditing, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.POST, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAuditingPost", localVarResponse);

            // A single AuditingConfig is deserialized here, unlike the list returned by the GET on
            // the same path.
            return new ApiResponse<AuditingConfig>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (AuditingConfig)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(AuditingConfig)));
        }

        /// <summary>
        /// POST /volumes/auditing
        /// </summary>
        public async System.Threading.Tasks.Task<AuditingConfig> VolumesAuditingPostAsync(AuditingConfig auditing)
        {
            ApiResponse<AuditingConfig> localVarResponse = await VolumesAuditingPostAsyncWithHttpInfo(auditing);
            return localVarResponse.Data;
        }

        /// <summary>
        /// POST /volumes/auditing
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<AuditingConfig>> VolumesAuditingPostAsyncWithHttpInfo(AuditingConfig auditing)
        {
            // verify the required parameter 'auditing' is set
            if (auditing == null)
                throw new ApiException(400, "Missing required parameter 'auditing' when calling DefaultApi->VolumesAuditingPost");

            // Reached only for a non-null auditing value; otherwise the returned task is faulted
            // with ApiException 400 and nothing is sent.
            var localVarPath = "/volumes/auditing";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesAuditingPost", auditing, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.POST, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesAuditingPost", localVarResponse);

            return new ApiResponse<AuditingConfig>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (AuditingConfig)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(AuditingConfig)));
        }

        /// <summary>
        /// GET /volumes
        /// </summary>
        public List<Volume> VolumesGet()
        {
            // Returns only the volume list; call VolumesGetWithHttpInfo when the status code or
            // headers are needed.
            ApiResponse<List<Volume>> localVarResponse = VolumesGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes
        /// </summary>
        public ApiResponse<List<Volume>> VolumesGetWithHttpInfo()
        {
            // Top-level volumes route, requested with no parameters and no body.
            var localVarPath = "/volumes";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            IRestResponse localVarResponse = (IRestResponse)this.Configuration.ApiClient.CallApi(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesGet", localVarResponse);

            // Deserialized as List<Volume>. A rejected response has already thrown in
            // CheckResponse, so this line sees only accepted responses.
            return new ApiResponse<List<Volume>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<Volume>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<Volume>)));
        }

        /// <summary>
        /// GET /volumes
        /// </summary>
        public async System.Threading.Tasks.Task<List<Volume>> VolumesGetAsync()
        {
            ApiResponse<List<Volume>> localVarResponse = await VolumesGetAsyncWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// GET /volumes
        /// </summary>
        public async System.Threading.Tasks.Task<ApiResponse<List<Volume>>> VolumesGetAsyncWithHttpInfo()
        {
            var localVarPath = "/volumes";
            Dictionary<String, String> localVarHeaderParams, localVarPathParams;
            Object localVarPostBody;
            String localVarHttpContentType;
            PrepareCall("VolumesGet", null, out localVarHeaderParams, out localVarPathParams, out localVarPostBody, out localVarHttpContentType);

            // Awaited send; afterwards the steps match VolumesGetWithHttpInfo.
            IRestResponse localVarResponse = (IRestResponse)await this.Configuration.ApiClient.CallApiAsync(localVarPath,
                Method.GET, new List<KeyValuePair<String, String>>(), localVarPostBody, localVarHeaderParams, new Dictionary<String, String>(),
                new Dictionary<String, FileParameter>(), localVarPathParams, localVarHttpContentType);

            CheckResponse("VolumesGet", localVarResponse);

            // Same list result as the synchronous VolumesGet path, delivered through the task.
            return new ApiResponse<List<Volume>>((int)localVarResponse.StatusCode, GetHeaders(localVarResponse),
                (List<Volume>)this.Configuration.ApiClient.Deserialize(localVarResponse, typeof(List<Volume>)));
        }

    }
}
