using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDefaultApi : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Remove  Remove destination from persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="destinationName">Name of the destination to be deleted</param>
        void AuditDestinationsAmqpDestinationNameDelete(string destinationName);

        /// <summary>
        ///  Remove  Remove destination from persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="destinationName">Name of the destination to be deleted</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AuditDestinationsAmqpDestinationNameDeleteWithHttpInfo(string destinationName);
        /// <summary>
        ///  Readback Query persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;AMQPAuditDestination&gt;</returns>
        List<AMQPAuditDestination> AuditDestinationsAmqpGet();

        /// <summary>
        ///  Readback Query persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;AMQPAuditDestination&gt;</returns>
        ApiResponse<List<AMQPAuditDestination>> AuditDestinationsAmqpGetWithHttpInfo();
        /// <summary>
        ///  Update Update/replace persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>AMQPAuditDestination</returns>
        AMQPAuditDestination AuditDestinationsAmqpPost(AMQPAuditDestination target);

        /// <summary>
        ///  Update Update/replace persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of AMQPAuditDestination</returns>
        ApiResponse<AMQPAuditDestination> AuditDestinationsAmqpPostWithHttpInfo(AMQPAuditDestination target);
        /// <summary>
        /// Read Retrieve system info from Nasuni Filer.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>SysInfo</returns>
        SysInfo SysinfoGet();

        /// <summary>
        /// Read Retrieve system info from Nasuni Filer.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of SysInfo</returns>
        ApiResponse<SysInfo> SysinfoGetWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;AccessPoint&gt;</returns>
        List<AccessPoint> VolumesAccessPointsFtpdirsGet();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;AccessPoint&gt;</returns>
        ApiResponse<List<AccessPoint>> VolumesAccessPointsFtpdirsGetWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;AccessPoint&gt;</returns>
        List<AccessPoint> VolumesAccessPointsGet();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;AccessPoint&gt;</returns>
        ApiResponse<List<AccessPoint>> VolumesAccessPointsGetWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;AccessPoint&gt;</returns>
        List<AccessPoint> VolumesAccessPointsNfsexportsGet();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;AccessPoint&gt;</returns>
        ApiResponse<List<AccessPoint>> VolumesAccessPointsNfsexportsGetWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;AccessPoint&gt;</returns>
        List<AccessPoint> VolumesAccessPointsSharesGet();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;AccessPoint&gt;</returns>
        ApiResponse<List<AccessPoint>> VolumesAccessPointsSharesGetWithHttpInfo();
        /// <summary>
        ///  Read Retrieve loglevel configuration per volumes
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;AuditingConfig&gt;</returns>
        List<AuditingConfig> VolumesAuditingGet();

        /// <summary>
        ///  Read Retrieve loglevel configuration per volumes
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;AuditingConfig&gt;</returns>
        ApiResponse<List<AuditingConfig>> VolumesAuditingGetWithHttpInfo();
        /// <summary>
        ///  Update Update loglevel configuration per volume
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>AuditingConfig</returns>
        AuditingConfig VolumesAuditingPost(AuditingConfig auditing);

        /// <summary>
        ///  Update Update loglevel configuration per volume
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of AuditingConfig</returns>
        ApiResponse<AuditingConfig> VolumesAuditingPostWithHttpInfo(AuditingConfig auditing);
        /// <summary>
        ///  VolumesGet  Query volume names
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;Volume&gt;</returns>
        List<Volume> VolumesGet();

        /// <summary>
        ///  VolumesGet  Query volume names
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;Volume&gt;</returns>
        ApiResponse<List<Volume>> VolumesGetWithHttpInfo();
        #endregion Synchronous Operations
        #region Asynchronous Operations
        /// <summary>
        ///  Remove  Remove destination from persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="destinationName">Name of the destination to be deleted</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AuditDestinationsAmqpDestinationNameDeleteAsync(string destinationName);

        /// <summary>
        ///  Remove  Remove destination from persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="destinationName">Name of the destination to be deleted</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AuditDestinationsAmqpDestinationNameDeleteAsyncWithHttpInfo(string destinationName);
        /// <summary>
        ///  Readback Query persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;AMQPAuditDestination&gt;</returns>
        System.Threading.Tasks.Task<List<AMQPAuditDestination>> AuditDestinationsAmqpGetAsync();

        /// <summary>
        ///  Readback Query persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;AMQPAuditDestination&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<AMQPAuditDestination>>> AuditDestinationsAmqpGetAsyncWithHttpInfo();
        /// <summary>
        ///  Update Update/replace persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of AMQPAuditDestination</returns>
        System.Threading.Tasks.Task<AMQPAuditDestination> AuditDestinationsAmqpPostAsync(AMQPAuditDestination target);

        /// <summary>
        ///  Update Update/replace persistent list of amqp audit destinations.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (AMQPAuditDestination)</returns>
        System.Threading.Tasks.Task<ApiResponse<AMQPAuditDestination>> AuditDestinationsAmqpPostAsyncWithHttpInfo(AMQPAuditDestination target);
        /// <summary>
        /// Read Retrieve system info from Nasuni Filer.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of SysInfo</returns>
        System.Threading.Tasks.Task<SysInfo> SysinfoGetAsync();

        /// <summary>
        /// Read Retrieve system info from Nasuni Filer.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (SysInfo)</returns>
        System.Threading.Tasks.Task<ApiResponse<SysInfo>> SysinfoGetAsyncWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;AccessPoint&gt;</returns>
        System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsFtpdirsGetAsync();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;AccessPoint&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsFtpdirsGetAsyncWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;AccessPoint&gt;</returns>
        System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsGetAsync();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;AccessPoint&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsGetAsyncWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;AccessPoint&gt;</returns>
        System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsNfsexportsGetAsync();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;AccessPoint&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsNfsexportsGetAsyncWithHttpInfo();
        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;AccessPoint&gt;</returns>
        System.Threading.Tasks.Task<List<AccessPoint>> VolumesAccessPointsSharesGetAsync();

        /// <summary>
        ///  Query  Query individual volume info.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;AccessPoint&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<AccessPoint>>> VolumesAccessPointsSharesGetAsyncWithHttpInfo();
        /// <summary>
        ///  Read Retrieve loglevel configuration per volumes
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;AuditingConfig&gt;</returns>
        System.Threading.Tasks.Task<List<AuditingConfig>> VolumesAuditingGetAsync();

        /// <summary>
        ///  Read Retrieve loglevel configuration per volumes
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;AuditingConfig&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<AuditingConfig>>> VolumesAuditingGetAsyncWithHttpInfo();
        /// <summary>
        ///  Update Update loglevel configuration per volume
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of AuditingConfig</returns>
        System.Threading.Tasks.Task<AuditingConfig> VolumesAuditingPostAsync(AuditingConfig auditing);

        /// <summary>
        ///  Update Update loglevel configuration per volume
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (AuditingConfig)</returns>
        System.Threading.Tasks.Task<ApiResponse<AuditingConfig>> VolumesAuditingPostAsyncWithHttpInfo(AuditingConfig auditing);
        /// <summary>
        ///  VolumesGet  Query volume names
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of List&lt;Volume&gt;</returns>
        System.Threading.Tasks.Task<List<Volume>> VolumesGetAsync();

        /// <summary>
        ///  VolumesGet  Query volume names
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (List&lt;Volume&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Volume>>> VolumesGetAsyncWithHttpInfo();
        #endregion Asynchronous Operations
    }
}
