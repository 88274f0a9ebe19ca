/*
 * Manages one remote configuration agent from a client. It tracks the agent's host, credentials,
 * install state, version, status and monitored storage devices as change-notifying properties, and
 * runs remote calls against the agent service. Remote calls go through CallClientAsync, which
 * queues CallClientAsyncImpl on the thread pool. That method opens an AgentServiceClient, starts
 * the call, closes or aborts the client when the result arrives, and hands the result to the
 * caller's completion through _syncContext. Install, uninstall and service start use AgentDeploy
 * over a Connection instead, and returned INI file contents feed _iniFileManager, which backs
 * Devices, while a shared counter of running operations drives IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Authentication;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Configuration.Management.Client;
using Configuration.Management.Deployment;
using Configuration.Model;
using Configuration.Utils;
using MonitorService.Model;
using MonitorService.Model.Utils;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management
{
	public class Agent: NotifyPropertyChanged
	{
		/// <summary>
		/// Turns a native function pointer, given as a 64-bit integer, into a delegateDef delegate
		/// and adapts it to Action&lt;Exception, object&gt;. Both arguments are forwarded in the
		/// order they arrive, and the pointer must refer to a function whose signature matches
		/// delegateDef.
		/// </summary>
		public Action<Exception, object> MakeCallback(long value)
		{
			delegateDef func = (delegateDef) Marshal.GetDelegateForFunctionPointer(new IntPtr(value), typeof(delegateDef));
			return (o, e) => func(o, e);
		}

		/// <summary>
		/// Wraps the same kind of integer pointer value in a CallbackContainer without converting
		/// it to a delegate.
		/// </summary>
		public CallbackContainer MakeCallbackObject(long value)
		{
			CallbackContainer container = new CallbackContainer();
            container.Value = new IntPtr(value);
		    return container;
		}

		private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Supplies the measurements that CallClientAsyncImpl uses to time each remote call.
		/// </summary>
		private static readonly Dalsanor.Common.Performance.Profiler Profiler = Dalsanor.Common.Performance.ProfilerManager.GetCurrentClassProfiler();

		/// <summary>
		/// Both id and host must be non-empty, which Arg.IsNotNullOrEmpty checks. A null
		/// credentials argument falls back to Credentials.CurrentUser. The install state starts as
		/// Unknown until RefreshAsync or an install step determines it.
		/// </summary>
		public Agent(string id, string host, Credentials credentials)
		{
			Dalsanor.Common.Arg.IsNotNullOrEmpty(id, "id");
			Dalsanor.Common.Arg.IsNotNullOrEmpty(host, "host");

			Id = id;
			Credentials = credentials ?? Credentials.CurrentUser;
			_host = host;
			_netbiosName = null;
			_installState = InstallState.Unknown;
			_syncContext = new SyncContext();

			_iniFileManager = new IniFileManager();
			_agentSettings = new AgentSettings();
		}

		public string Id { get; private set; }

		/// <summary>
		/// A null value is stored as Credentials.CurrentUser, so the property does not return null.
		/// Each remote call builds its own client or connection from this value, so new credentials
		/// apply from the next call on.
		/// </summary>
		public Credentials Credentials
		{
			get { return _credentials; }
			set
			{
				if (Equals(value, _credentials))
					return;

				_credentials = value ?? Credentials.CurrentUser;

				RaisePropertyChanged(() => Credentials);
			}
		}

		/// <summary>
		/// Changing the host discards what was learned about the previous machine: the reported
		/// NetBIOS name is cleared and the install state goes back to Unknown until the next
		/// refresh. A null or empty host is rejected, but only after the equality check, so
		/// assigning the current value again does nothing.
		/// </summary>
		public string Host
		{
			get { return _host; }
			set
			{
				if (value == _host)
					return;

				Dalsanor.Common.Arg.IsNotNullOrEmpty(value, "host");
			
				_host = value;
				NetbiosName = null;
				InstallState = InstallState.Unknown;
				RaisePropertyChanged(() => Host);
			}
		}

		/// <summary>
		/// Falls back to Host while no name has been reported. RefreshAsync fills it from the
		/// status HostName, and the Host setter clears it.
		/// </summary>
		public string NetbiosName
		{
			get { return _netbiosName ?? _host; }
			private set
			{
				if (value == _netbiosName)
					return;

				_netbiosName = value;
				RaisePropertyChanged(() => NetbiosName);
			}
		}

		/// <summary>
		/// True while _activeAsyncOperations is above zero. Change notifications are raised only
		/// when the counter crosses between 0 and 1 (see IncrementAsyncOperations and
		/// DecrementAsyncOperations).
		/// </summary>
		public bool IsBusy
		{
			get { return _activeAsyncOperations > 0; }
		}

		public AgentVersion Version
		{
			get { return _version; }
			set
			{
				if (Equals(value, _version))
					return;

				_version = value;
				RaisePropertyChanged(() => Version);
			}
		}

		/// <summary>
		/// Matches name against each device's Host, not its section name. An exception thrown while
		/// enumerating Devices is logged and reported as false.
		/// </summary>
		public bool HasDevice(string name)
		{
			try
			{
				return Devices.Any(o => o.Host == name);
			}
			catch (Exception e)
			{
				Log.Error("Failed to check if agent {0} has device {1}. {2}", Id, name, e.Message);
			}
			return false;
		}

		/// <summary>
		/// Set by RefreshAsync, RefreshDevicesAsync, InstallAsync and UninstallAsync. RefreshAsync
		/// resets a Failed state to Unknown before it contacts the agent.
		/// </summary>
		public InstallState InstallState
		{
			get { return _installState; }
			set
			{
				if (value == _installState)
					return;

				_installState = value;
				RaisePropertyChanged(() => InstallState);
			}
		}

		/// <summary>
		/// Human-readable companion to InstallState. It is cleared to an empty string when a
		/// refresh or install starts or reports a current agent.
		/// </summary>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			private set
			{
				if (value == _errorMessage)
					return;

				_errorMessage = value;
				RaisePropertyChanged(() => ErrorMessage);
			}
		}

		/// <summary>
		/// Last status reported by the agent. It is set to null when the agent could not be
		/// contacted, during install, or after uninstall.
		/// </summary>
		public AgentStatus Status
		{
			get { return _status; }
			set
			{
				if (Equals(value, _status))
					return;

				_status = value;
				RaisePropertyChanged(() => Status);
			}
		}

		/// <summary>
		/// Live collection owned by _iniFileManager. It changes whenever a call returns updated INI
		/// file contents and _iniFileManager.Update runs.
		/// </summary>
		public ObservableCollection<StorageDevice> Devices
		{
			get { return _iniFileManager.Devices; }
		}

		/// <summary>
		/// Parsed from the INI file content by RefreshDevicesAsync and written back by
		/// SaveAgentSettingsAsync. A null assignment is replaced with a fresh default
		/// AgentSettings.
		/// </summary>
		public AgentSettings AgentSettings
		{
			get { return _agentSettings; }
			set
			{
				if(Equals(value, _agentSettings))
					return;

				_agentSettings = value ?? new AgentSettings();
				RaisePropertyChanged(() => AgentSettings);
			}
		}

        /// <summary>
        /// Shows the pattern most public operations follow. The completion, or a logging default,
        /// is wrapped so that running it lowers the busy counter, and the counter is raised just
        /// before the call starts, so the two stay balanced. The result object from the agent is
        /// passed to completion in the position of the state argument.
        /// </summary>
        public void ResolveAccountAsync(string account, Action<Exception, object> completion = null, object userState = null)
        {
            completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("ResolveAccount"));
            IncrementAsyncOperations();

            CallClientAsync<ResolveResult>("ResolveAccount",
                                          (client, callback, state) => client.ResolveAccountAsync(account, callback, state),
                                          (statusException, result, state) =>
                                          {
                                              _syncContext.Call(() => completion(statusException, result));
                                          },
                                          this);
        }
		
		/// <summary>
		/// Follows the same pattern as ResolveAccountAsync. The IsInGroupResult from the agent
		/// reaches completion as its second argument.
		/// </summary>
		public void IsUserInGroupAsync(string sid_account, string sid_group, Action<Exception, object> completion = null, object userState = null)
        {
            completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("IsUserInGroup"));
            IncrementAsyncOperations();

            CallClientAsync<IsInGroupResult>("IsUserInGroup",
                                          (client, callback, state) => client.IsUserInGroupAsync(sid_account, sid_group, callback, state),
                                          (statusException, result, state) =>
                                          {
                                              _syncContext.Call(() => completion(statusException, result));
                                          });
        }
		
		/// <summary>
		/// Asks the agent to check the given user and password for local administrator membership.
		/// The answer arrives as an IsInGroupResult in the second argument of completion.
		/// </summary>
		public void IsUserLocalAdminAsync(string user, string password, Action<Exception, object> completion = null, object userState = null)
        {
            completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("IsUserLocalAdmin"));
            IncrementAsyncOperations();

            CallClientAsync<IsInGroupResult>("IsUserLocalAdmin",
                                          (client, callback, state) => client.IsUserLocalAdminAsync(user, password, callback, state),
                                          (statusException, result, state) =>
                                          {
                                              _syncContext.Call(() => completion(statusException, result));
                                          });
        }

		/// <summary>
		/// Sends the directory parameters (DN, subtree scope, filter and UID) to the agent and
		/// passes its TranslateUIDResult to completion.
		/// </summary>
		public void TranslateUID_to_SID_Async(string DN, bool scope_subtree, string filter, uint UID, Action<Exception, object> completion = null, object userState = null)
		{
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("TranslateUID_to_SID_Async"));
			IncrementAsyncOperations();

			CallClientAsync<TranslateUIDResult>("TranslateUID_to_SID", (client, callback, state) => client.TranslateUID_to_SID_Async(DN, scope_subtree, filter, UID, callback, state), (statusException, result, state) =>
			{
				_syncContext.Call(() => completion(statusException, result));
			}, this);
		}

		/// <summary>
		/// Uses a 180-second client timeout instead of the 60-second default of CallClientAsync.
		/// </summary>
		public void TestSharePoint_Async(string urls, string userName, string password, Action<Exception, object> completion = null, object userState = null)
		{
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("TestSharePoint_Async"));
			IncrementAsyncOperations();

			CallClientAsync<TestSharePointResult>("TestSharePoint", (client, callback, state) => client.TestSharePoint_Async(urls, userName, password, callback, state), (statusException, result, state) =>
			{
				_syncContext.Call(() => completion(statusException, result));
			}, this, timeoutSec: 180);
		}

		/// <summary>
		/// Uses the same 180-second timeout as TestSharePoint_Async.
		/// </summary>
		public void TestNasuni_Async(TestNasuniInput input, Action<Exception, object> completion = null, object userState = null)
		{
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("TestNasuni_Async"));
			IncrementAsyncOperations();

			CallClientAsync<TestNasuniResult>("TestNasuni", (client, callback, state) => client.TestNasuni_Async(input, callback, state), (statusException, result, state) =>
			{
				_syncContext.Call(() => completion(statusException, result));
			}, this, timeoutSec: 180);
		}

        /// <summary>
        /// Determines the agent's state in two stages. First it asks the agent for its status; if
        /// that succeeds, the reported version decides between Installed and Outdated, and devices
        /// are reloaded only when the INI file hash differs from the one last loaded. If the status
        /// call fails, it looks for an installed version directly on the host through AgentDeploy.
        /// It can then start the service when a current agent is installed but unreachable.
        /// </summary>
        public void RefreshAsync(bool startAgentIfStopped = true, Action<Exception, object> completion = null, object userState = null)
		{
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Refresh"));
			IncrementAsyncOperations();

			// Clears a previous failure so the refresh does not keep showing the old error while
			// it runs.
			if(InstallState == InstallState.Failed)
			{
				InstallState = InstallState.Unknown;
				ErrorMessage = "";
			}
		    
			CallClientAsync<AgentStatus>("Get status", (client, callback, state) => client.GetStatusAsync(callback, state), (statusException, status, state) =>
			{
                Status = status;

			    if (statusException == null)
			    {
			        NetbiosName = status.HostName;
					Version = new AgentVersion(status.ProductCode, status.AgentVersion);

			        // Example: an agent reporting a version equal to or above
			        // AgentDeploy.CurrentAgentVersion counts as Installed. Any lower version is
			        // Outdated, yet the refresh itself still completes without an error.
			        if (status.AgentVersion >= AgentDeploy.CurrentAgentVersion)
			        {
			            InstallState = InstallState.Installed;
						ErrorMessage = "";
			        }
			        else
			        {
			            InstallState = InstallState.Outdated;
						ErrorMessage = "The agent is outdated. Please upgrade.";
			        }
			        
			        // The already wrapped completion is passed on, and RefreshDevicesAsync adds
			        // its own increment and wrapper. As a result, the counter raised by this
			        // refresh is released only after the devices are reloaded. When the hashes
			        // match, completion runs at once with no error.
			        if(status.IniFileHash != _iniFileManager.LastFileHash)
			        {
						RefreshDevicesAsync(completion, userState);
			        }
			        else
			        {
					    _syncContext.Call(() => completion(null, userState));
			        }
			        return;
                }
                
                // The status call failed, so the installed version is looked up over a separate
                // Connection. That connection is disposed as soon as the lookup reports back.
                Status = null;
			    var connection = new Connection(_host, Credentials);
			    var deploy = new AgentDeploy(connection);

				deploy.FindInstalledVersionAsync((findException, agentVersion) =>
				                                      {
				                                          connection.Dispose();

														  Version = agentVersion;

				                                          if (findException != null)
				                                          {
				                                              InstallState = InstallState.Failed;
				                                              ErrorMessage = "Cannot detect if an agent is installed. " + findException.Message;
				                                              _syncContext.Call(() => completion(findException, userState));
				                                              return;
				                                          }
				                                          
				                                          if (agentVersion != null)
				                                          {
				                                              // A current agent that cannot be contacted still
				                                              // counts as Installed, with a message pointing at
				                                              // the agent port. StartAgentServiceAsync then
				                                              // refreshes with startAgentIfStopped false, so this
				                                              // chain tries to start the service at most once.
				                                              if (agentVersion.Version >= AgentDeploy.CurrentAgentVersion)
				                                              {
				                                                  InstallState = InstallState.Installed;
                                                                  ErrorMessage = "Agent is installed, but cannot be contacted. Check if port {0} is blocked by a firewall.".FormatWith(ManagementConfig.AgentPort);

				                                                  if(startAgentIfStopped)
				                                                      StartAgentServiceAsync();
				                                              }
				                                              else
				                                              {
				                                                  InstallState = InstallState.Outdated;
				                                                  ErrorMessage = "The agent is outdated. Please upgrade.";
				                                              }
				                                          }
				                                          else
				                                          {
				                                              InstallState = InstallState.NotInstalled;
				                                              ErrorMessage = "Agent is not installed.";
				                                          }

														  // The original status error reaches the caller only
														  // when the agent is installed but unreachable.
														  // NotInstalled and Outdated results are reported as
														  // a successful refresh, and InstallState and
														  // ErrorMessage carry the outcome.
														  if (InstallState == InstallState.Installed)
						                                      _syncContext.Call(() => completion(statusException, userState));
					                                      else
						                                      _syncContext.Call(() => completion(null, userState));
				                                      });
			}, this);
		}

	    /// <summary>
	    /// Starts the agent's service through AgentDeploy on a new Connection, which is disposed
	    /// when the start reports back. On success it calls RefreshAsync(false), so the new status
	    /// is loaded without another start attempt.
	    /// </summary>
	    public void StartAgentServiceAsync(Action<Exception, object> completion = null, object userState = null)
        {
            completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Start agent service"));
    
            var connection = new Connection(_host, Credentials);
            var deploy = new AgentDeploy(connection);
            IncrementAsyncOperations();
            deploy.StartAgentServiceAsync(exception =>
                                              {
                                                  connection.Dispose();

												  if(exception == null)
													  RefreshAsync(false);

                                                  _syncContext.Call(() => completion(exception, userState));
                                              });
	    }

		/// <summary>
		/// Reloads the whole INI file from the agent, updates Devices through _iniFileManager and
		/// re-parses AgentSettings from the same content. A failure marks the install state as
		/// Failed and sets ErrorMessage.
		/// </summary>
		public void RefreshDevicesAsync(Action<Exception, object> completion = null, object userState = null)
		{
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Refresh devices"));
			IncrementAsyncOperations();

			GetIniFileAsync((exception, iniFileInfo, _) =>
			{
				if (exception != null)
				{
					InstallState = InstallState.Failed;
					ErrorMessage = "Failed to get monitored devices. " + exception.Message;
					_syncContext.Call(() => completion(exception, userState));
					return;
				}

				_iniFileManager.Update(iniFileInfo);
				AgentSettings = IniFileParser.GetAgentSettings(iniFileInfo.Content);
				_syncContext.Call(() => completion(null, userState));
			}, null);
		}
		
		/// <summary>
		/// This method does not wrap completion; neither do GetIniFileAsync, GetServicesInfoAsync
		/// and CancelSearchAsync. Busy tracking for these calls comes only from the counter inside
		/// CallClientAsyncImpl.
		/// </summary>
		public void SetTraceLevelAsync(ServiceTraceLevel level, Action<Exception, object> completion = null, object userState = null)
        {
            CallClientAsync("Set trace level",
                                          (client, callback, state) => client.SetTraceLevelAsync(level, callback, state),
                                          completion,
                                          userState);
        }

		/// <summary>
		/// The completion receives the agent's current IniFileInfo, whose Content
		/// RefreshDevicesAsync parses into settings and devices.
		/// </summary>
		public void GetIniFileAsync(Action<Exception, IniFileInfo, object> completion, object userState = null)
		{
            CallClientAsync<IniFileInfo>("Get INI file",
                                         (client, callback, state) => client.GetIniFileAsync(callback, state),
                                         completion,
                                         userState);
		}

		/// <summary>
		/// Serializes the current settings into an in-memory INI file and asks the agent to merge
		/// it into its own file. The merged file returned by the agent updates the device list, but
		/// AgentSettings is not re-parsed from it.
		/// </summary>
		public void SaveAgentSettingsAsync(Action<Exception, object> completion = null, object userState = null)
		{
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Save AGENT"));
			// The settings are serialized before the call is queued, so edits to AgentSettings
			// made after this point are not part of this save.
			var iniFile = new MemoryIniFile();
			_agentSettings.Save(iniFile);

			IncrementAsyncOperations();
			CallClientAsync<IniFileInfo>("Save AGENT",
				(client, callback, state) => client.MergeFileAsync(iniFile, callback, state),
				(exception, iniFileInfo, state) =>
				{
					if (exception != null)
					{
						Log.Error("Failed to save agent settings: {0}. {1}", this, exception);
						_syncContext.Call(() => completion(exception, state));
						return;
					}

					Log.Info("Agent settings have been saved successfully. Agent: {0}", this);
					_iniFileManager.Update(iniFileInfo);
					_syncContext.Call(() => completion(null, state));
				}, userState);
		}

		/// <summary>
		/// Picks the lowest free numeric id for the device's section name among devices of the same
		/// type, then saves it through UpdateDeviceAsync, which does the busy-counter wrapping.
		/// Clusters count from 0 and treat an empty id as "0", while other types count from 1.
		/// Example: clusters with ids "" and "1" give the set {"0","1"} and the new id 2;
		/// non-cluster devices with ids "1" and "3" get id 2.
		/// </summary>
		public void AddDeviceAsync(StorageDevice storageDevice, Action<Exception, object> completion = null, object userState = null)
		{
			Dalsanor.Common.Arg.IsNotNull(storageDevice, "storageDevice");
			completion = completion ?? DefaultCompletionHandler("Add device");

			int newIndex;
			if (storageDevice.DeviceType == StorageDeviceType.Cluster)
			{
				var existingNamesIDs = Devices
					.Where(c => c.DeviceType == storageDevice.DeviceType)
					.Select(c => c.Name.Id == "" ? "0" : c.Name.Id)
					.ToLookup(id => id, id => id);
				newIndex = Enumerable.Range(0, int.MaxValue)
					.First(id => !existingNamesIDs.Contains(id.ToString()));
			}
			else
			{
				var existingNamesIDs = Devices
					.Where(c => c.DeviceType == storageDevice.DeviceType)
					.Select(c => c.Name.Id)
					.ToLookup(id => id, id => id);
				newIndex = Enumerable.Range(1, int.MaxValue)
					.First(id => !existingNamesIDs.Contains(id.ToString()));
			}

			// The caller's device object is renamed in place before the save, so it keeps the new
			// name even if the save fails.
			storageDevice.Name = storageDevice.Name.MakeWithNewId(newIndex.ToString());
			UpdateDeviceAsync(storageDevice, completion, userState);
		}

		public void UpdateDeviceAsync(StorageDevice storageDevice, Action<Exception, object> completion = null, object userState = null)
		{
			UpdateDevicesAsync(new[] { storageDevice }, completion, userState);
		}

		/// <summary>
		/// All devices are written into one in-memory INI file and sent as a single merge, so the
		/// caller gets one completion for the whole batch. The returned file contents refresh
		/// Devices.
		/// </summary>
		public void UpdateDevicesAsync(IEnumerable<StorageDevice> storageDevices, Action<Exception, object> completion = null, object userState = null)
		{
			Dalsanor.Common.Arg.IsNotNull(storageDevices, nameof(storageDevices));
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Save device"));

			var devicesList = storageDevices.ToList();
			// An empty list makes no call, but it still raises the counter and runs the wrapped
			// completion so the counter stays balanced.
			if (devicesList.Count == 0)
			{
				IncrementAsyncOperations();
				_syncContext.Call(() => completion(null, userState));
				return;
			}

			var iniFile = new MemoryIniFile();
			devicesList.ForEach(device => device.Save(iniFile));

			IncrementAsyncOperations();
			CallClientAsync<IniFileInfo>("Save device",
				(client, callback, state) => client.MergeFileAsync(iniFile, callback, state),
				(exception, iniFileInfo, state) =>
				{
					if (exception != null)
					{
						_syncContext.Call(() => completion(exception, state));
						return;
					}

					_iniFileManager.Update(iniFileInfo);
					_syncContext.Call(() => completion(null, state));
				}, userState);
		}

		/// <summary>
		/// Toggling renames the device's section from its current name to its MakeEnabled or
		/// MakeDisabled form. If the device is already in the requested state, completion runs at
		/// once without contacting the agent. The counter is raised before that check so that the
		/// wrapped completion's decrement has a matching increment.
		/// </summary>
		public void EnableDeviceAsync(StorageDevice storageDevice, bool enable, Action<Exception, object> completion = null, object userState = null)
		{
			Dalsanor.Common.Arg.IsNotNull(storageDevice, "storageDevice");
			string description = enable ? "Enable device" : "Disable device";
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler(description));
			IncrementAsyncOperations();

			if (storageDevice.IsEnabled == enable)
			{
				_syncContext.Call(() => completion(null, userState));
				return;
			}

			string oldName = storageDevice.Name, newName = enable ? storageDevice.Name.MakeEnabled() : storageDevice.Name.MakeDisabled();
			CallClientAsync<IniFileInfo>(description,
				(client, callback, state) => client.RenameSectionAsync(oldName, newName, callback, state),
				(exception, iniFileInfo, state) =>
				{
					if (exception != null)
					{
						_syncContext.Call(() => completion(exception, state));
						return;
					}

					_iniFileManager.Update(iniFileInfo);
					_syncContext.Call(() => completion(null, state));
				}, userState);
		}

		/// <summary>
		/// Asks the agent to remove the section named after the device. The file contents the agent
		/// returns then refresh Devices.
		/// </summary>
		public void DeleteDeviceAsync(StorageDevice storageDevice, Action<Exception, object> completion = null, object userState = null)
		{
			Dalsanor.Common.Arg.IsNotNull(storageDevice, "storageDevice");
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Delete device"));
			IncrementAsyncOperations();

			CallClientAsync<IniFileInfo>("Delete device",
				(client, callback, state) => client.RemoveSectionAsync(storageDevice.Name, callback, state),
				(exception, iniFileInfo, state) =>
				{
					if (exception != null)
					{
						_syncContext.Call(() => completion(exception, state));
						return;
					}

					_iniFileManager.Update(iniFileInfo);
					_syncContext.Call(() => completion(null, state));
				}, userState);
		}

		/// <summary>
		/// Asks the agent about the four service names taken from Branding.Strings, and passes the
		/// ServiceInfo array it returns to completion.
		/// </summary>
		public void GetServicesInfoAsync(Action<Exception, ServiceInfo[], object> completion = null, object userState = null)
		{
			var names = new[]
			{
				Branding.Strings.ConfigurationAgentServiceName,
				Branding.Strings.CelerraServiceName,
				Branding.Strings.NetAppServiceName,
				Branding.Strings.WindowsDriverServiceName
			};

			CallClientAsync<ServiceInfo[]>("Get services information",
				(client, callback, state) => client.GetServicesInfoAsync(names, callback, state),
				completion,
				userState);
		}

		/// <summary>
		/// Installs or upgrades the agent over a Connection, looking first for an installed
		/// version. The same version is left in place, and any other version goes through the
		/// upgrade path, where a version that is not upgradable is uninstalled first. On success
		/// the caller's completion runs only after SaveAgentSettingsAsync has pushed the current
		/// settings to the agent; on failure it runs directly.
		/// </summary>
		public void InstallAsync(Action<Exception, object> completion = null, object userState = null)
		{
			var logPrefix = GetLogPrefix("Install");
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Install"));

			InstallState = InstallState.Installing;
			ErrorMessage = "";
			Status = null;
			Log.Info("{0} Checking if the agent is already installed.", logPrefix);
            
			var connection = new Connection(_host, Credentials);
			// Replacing completion here means later calls to it dispose the connection first. On
			// success they chain into SaveAgentSettingsAsync with the original wrapped completion,
			// whose decrement pairs with the increment made before FindInstalledVersionAsync.
			var oldCompletion = completion;
            completion = (ex, st) =>
            {
                connection.Dispose();
                if (ex != null)
                {
                    oldCompletion(ex, st);
                    return;
                }
                SaveAgentSettingsAsync(oldCompletion);
            };

		    var deploy = new AgentDeploy(connection);

		    IncrementAsyncOperations();
		    deploy.FindInstalledVersionAsync((ex, agentVersion) =>
		                                     	{
		                                     		if (ex != null)
		                                     		{
		                                     			InstallState = InstallState.Failed;
		                                     			ErrorMessage = "Cannot detect if an agent is installed. " + ex.Message;
		                                     			Log.Error("{0} Failed to detect an existing agent. {1}", logPrefix, ex.Message);
		                                     			_syncContext.Call(() => completion(ex, userState));
		                                     			return;
		                                     		}

		                                     		bool needsUninstall = false;
		                                     		if (agentVersion != null)
		                                     		{
		                                     			Log.Info("{0} The agent is already installed. Version: {1}", logPrefix, agentVersion.Version);
		                                     			// This check uses exact equality, unlike the
		                                     			// greater-or-equal check in RefreshAsync, so an
		                                     			// installed version newer than CurrentAgentVersion
		                                     			// also takes the upgrade path. A matching version
		                                     			// completes at once and then triggers RefreshAsync.
		                                     			if (agentVersion.Version == AgentDeploy.CurrentAgentVersion)
		                                     			{
		                                     				InstallState = InstallState.Installed;
		                                     				_syncContext.Call(() => completion(null, userState));
		                                     				RefreshAsync();
		                                     				return;
		                                     			}

		                                     			InstallState = InstallState.Upgrading;
		                                     			needsUninstall = !agentVersion.IsUpgradable;
		                                     			Log.Info("{0} The agent will be upgraded to version {1}. {2}",
		                                     			         logPrefix,
		                                     			         AgentDeploy.CurrentAgentVersion,
		                                     			         needsUninstall ? "An existing version will be uninstalled first." : "");
		                                     		}

		                                     		// Defined once and used both directly and after a
		                                     		// successful uninstall, so both paths share the same
		                                     		// error handling and the RefreshAsync that follows.
		                                     		Action install = () => deploy.InstallAsync(installException =>
		                                     		                                 	{
		                                     		                                 		if (installException != null)
		                                     		                                 		{
		                                     		                                 			InstallState = InstallState.Failed;
		                                     		                                 			ErrorMessage = installException.Message;
		                                     		                                 			Log.Error("{0} Installation failed. {1}", logPrefix, installException.Message);
		                                     		                                 			_syncContext.Call(() => completion(installException, userState));
		                                     		                                 			return;
		                                     		                                 		}

		                                     		                                 		InstallState = InstallState.Installed;
		                                     		                                 		Log.Info("{0} The latest version of the agent has been installed. Connecting to the agent.", logPrefix);
		                                     		                                 		_syncContext.Call(() => completion(null, userState));
		                                     		                                 		RefreshAsync();
		                                     		                                 	});
		                                     		if (needsUninstall)
		                                     		{
		                                     			Log.Info("{0} Uninstalling the existing agent.", logPrefix);
		                                     			deploy.UninstallAsync(uninstallException =>
		                                     			                      	{
		                                     			                      		if (uninstallException != null)
		                                     			                      		{
		                                     			                      			InstallState = InstallState.Failed;
		                                     			                      			ErrorMessage = uninstallException.Message;
		                                     			                      			Status = null;
		                                     			                      			Log.Error("{0} Failed to uninstall the agent. {1}", logPrefix, uninstallException.Message);
		                                     			                      			_syncContext.Call(() => completion(uninstallException, userState));
		                                     			                      			return;
		                                     			                      		}

		                                     			                      		Log.Info("{0} The previous version has been uninstalled. Installing the latest version.", logPrefix);

		                                     			                      		install();
		                                     			                      	});
		                                     			return;
		                                     		}

		                                     		Log.Info("{0} Installing the agent.", logPrefix);
		                                     		install();
		                                     	});
		}

		/// <summary>
		/// Removes the agent over a new Connection, which is disposed as soon as the uninstall
		/// reports back. On success InstallState becomes NotInstalled and Status is cleared; on
		/// failure the state is Failed with the exception message.
		/// </summary>
		public void UninstallAsync(Action<Exception, object> completion = null, object userState = null)
		{
			var logPrefix = GetLogPrefix("Uninstall");
			completion = WrapActionDecrementAsyncOperations(completion ?? DefaultCompletionHandler("Uninstall"));

			InstallState = InstallState.Uninstalling;
			ErrorMessage = "";
			Log.Info("{0} Uninstalling the agent.", logPrefix);
			var connection = new Connection(_host, Credentials);
			var deploy = new AgentDeploy(connection);

			IncrementAsyncOperations();
			deploy.UninstallAsync(uninstallException =>
			                      	{
										connection.Dispose();

			                      		if (uninstallException != null)
			                      		{
			                      			InstallState = InstallState.Failed;
			                      			ErrorMessage = uninstallException.Message;
			                      			Status = null;
			                      			Log.Error("{0} Failed to uninstall the agent. {1}", logPrefix, uninstallException.Message);
			                      			_syncContext.Call(() => completion(uninstallException, userState));
			                      			return;
			                      		}

			                      		InstallState = InstallState.NotInstalled;
			                      		Status = null;
			                      		Log.Error("{0} The agent was uninstalled.", logPrefix);
			                      		_syncContext.Call(() => completion(null, userState));
			                      	});
		}

		/// <summary>
		/// Starts a search and hands the client to the SearchCallback. The client is kept open
		/// after the start call returns (closeClientOnCompletion false) and stays available to that
		/// callback. On failure the SearchCallback is disposed and the completion receives null in
		/// its place. This completion has no busy-counter wrapper.
		/// </summary>
		public void StartSearchAsync(SearchRequest searchRequest, Action<SearchProgress> progressCallback, Action<SearchProgress> progressCallbackAsync, Action<Exception, SearchCallback, object> completion, object userState = null)
		{
			var search = new SearchCallback(progressCallback, progressCallbackAsync, _syncContext);

			CallClientAsync<string>("Start search",
				(client, callback, state) =>
				{
					search.Client = client;
					client.StartSearchAsync(searchRequest, callback, state);
				},
				(exception, searchId, state) =>
				{
					if (exception != null)
					{
						search.Dispose();
						search = null;
					}
					else
					{
						search.SearchId = searchId;
					}

					(completion ?? DefaultCompletionHandlerWithResult<SearchCallback>(GetLogPrefix("Start search")))(exception, search, state);
				}, userState, closeClientOnCompletion: false, searchCallback: search);

		}

		/// <summary>
		/// Sends the cancel request over a new client of its own. The client kept open by
		/// StartSearchAsync is not used here.
		/// </summary>
		public void CancelSearchAsync(SearchCancelRequest request, Action<Exception, object> completion = null, object userState = null)
		{
			CallClientAsync("Cancel search",
				(client, callback, state) => client.CancelSearchAsync(request, callback, state),
				completion,
				userState);
		}
		
		/// <summary>
		/// Adapter for calls whose only result is an error. It turns the two-argument begin
		/// callback and completion into the three-argument form of CallClientAsync&lt;T&gt;,
		/// passing null as the result.
		/// </summary>
		private void CallClientAsync(string operationDescription, Action<AgentServiceClient, Action<Exception, object>, object> begin, Action<Exception, object> completion, object userState = null)
		{
			var logPrefix = GetLogPrefix(operationDescription);
			Log.Info("{0}", logPrefix);
			completion = completion ?? DefaultCompletionHandler(logPrefix);
			CallClientAsync<object>(operationDescription,
				(client, callback, state) => begin(client, (ex, st) => callback(ex, null, st), state), (exception, result, state) => completion(exception, state), userState);
		}

		/// <summary>
		/// Queues CallClientAsyncImpl on the thread pool so the caller returns at once. If queueing
		/// fails, by a false return or a NotSupportedException, the completion is still called
		/// through _syncContext with the error and default(T).
		/// </summary>
		private void CallClientAsync<T>(string operationDescription, Action<AgentServiceClient, Action<Exception, T, object>, object> begin, Action<Exception, T, object> completion, object userState = null, bool closeClientOnCompletion = true, 
			ISearchCallback searchCallback = null, ushort timeoutSec = 60)
		{
            Exception queueException = null;
            try
            {
                if (!ThreadPool.QueueUserWorkItem(_ => CallClientAsyncImpl(operationDescription, begin, completion, timeoutSec, userState, closeClientOnCompletion, searchCallback)))
                {
                    queueException = new Exception("Failed to queue a work item.");
                }
            }
            catch (NotSupportedException e)
            {
                queueException = e;
            }

            if (queueException != null)
			{
				var logPrefix = GetLogPrefix(operationDescription);
				var compl = completion ?? DefaultCompletionHandlerWithResult<T>(logPrefix);
				Log.Error("{0} Failed to queue a work item.", logPrefix);
				_syncContext.Call(() => compl(queueException, default(T), userState));
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread and creates a new AgentServiceClient for each call, passing
		/// the search callback when one is given. It starts the call through begin and leaves the
		/// callback to close the client on success, abort it on error and pass the result on
		/// through _syncContext. A failure to create the client is reported before the counter is
		/// raised. After that point, the callback or the catch block lowers the counter again in a
		/// finally.
		/// </summary>
		private void CallClientAsyncImpl<T>(string operationDescription, Action<AgentServiceClient, Action<Exception, T, object>, object> begin, Action<Exception, T, object> completion, ushort timeoutSec, object userState = null, bool closeClientOnCompletion = true,
			ISearchCallback searchCallback = null)
		{
			var measurement = Profiler.Measure(operationDescription);
			var logPrefix = GetLogPrefix(operationDescription);
			Log.Info("{0}", logPrefix);
			completion = completion ?? DefaultCompletionHandlerWithResult<T>(logPrefix);

			AgentServiceClient client = null;
			try
			{
				client = searchCallback == null
					? new AgentServiceClient(Host, Credentials, timeoutSec)
					: new AgentServiceClient(Host, Credentials, timeoutSec, searchCallback);

			}
			catch (Exception ex)
			{
				Log.ErrorException("CallClientAsync.", ex);
				_syncContext.Call(() => completion(ex, default(T), userState));
				return;
			}

			// This increment is separate from the one done by the public wrappers, so IsBusy also
			// covers calls such as GetIniFileAsync that have no wrapper.
			IncrementAsyncOperations();
			try
			{
				Action<Exception, T, object> callback = (exception, result, state) =>
				{
					try
					{
                        using (measurement ?? new Dalsanor.Common.Performance.NoOpMeasurement().MarkBlockAs("close"))
                        {
                            try
                            {
						        if (exception == null)
						        {
						            // With closeClientOnCompletion false the client stays open for
						            // its search callback, but an error still aborts it.
						            if (closeClientOnCompletion)
						            {
						                client.Close();
						            }
						        }
						        else
						        {
						            Log.ErrorException("{0} {1}".FormatWith(logPrefix, exception.Message), exception);
						            client.Abort();
						        }
                            }
                            catch (Exception closeException)
                            {
                                // Close errors are only logged; the completion still receives the
                                // original exception and result.
                                Log.ErrorException("{0} Failed to close the connection to the agent. {1}".FormatWith(logPrefix, closeException.Message), closeException);
                            }
                        }

						if (measurement != null)
						{
							Log.Debug("{0} time: {1}", logPrefix, measurement.MeasuredTime);
							measurement.Dispose();
							measurement = null;
						}

						_syncContext.Call(() => completion(exception, result, state));
					}
					finally
					{
						DecrementAsyncOperations();
					}
				};
				begin(client, callback, userState);
			}
			catch (Exception ex)
			{
				// An exception thrown synchronously by begin is handled here instead of in the
				// callback. The timing, abort, completion and counter decrement are done in this
				// block.
				try
				{
					if (measurement != null)
					{
						Log.Debug("{0} time: {1}", logPrefix, measurement.MeasuredTime);
						measurement.Dispose();
						measurement = null;
					}
					Log.ErrorException("{0} {1}".FormatWith(logPrefix, ex.Message), ex);
					client.Abort();
					_syncContext.Call(() => completion(ex, default(T), userState));
				}
				finally
				{
					DecrementAsyncOperations();
				}
			}
		}

		/// <summary>
		/// Example: host "srv01" and operation "Install" give "srv01 - Install: ".
		/// </summary>
		private string GetLogPrefix(string operationDescription)
		{
			return Host + " - " + operationDescription + ": ";
		}

		/// <summary>
		/// The default handlers ignore results and log a failure only at Info level, so a call
		/// started without a completion still leaves a trace.
		/// </summary>
		private Action<Exception, object> DefaultCompletionHandler(string operation)
		{
			var completion = DefaultCompletionHandlerWithResult<object>(operation);
			return (exception, state) => completion(exception, null, state);
		}

		private Action<Exception, T, object> DefaultCompletionHandlerWithResult<T>(string operation)
		{
			return (exception, result, state) =>
			       	{
			       		if (exception != null)
			       			Log.Info("{0} failed: {1}", GetLogPrefix(operation), exception.Message);
			       	};
		}

		/// <summary>
		/// Interlocked keeps the count correct when callbacks on different threads finish together.
		/// IsBusy is announced only on the step from 0 to 1, and more than 50 running operations
		/// only logs a warning.
		/// </summary>
		private void IncrementAsyncOperations()
		{
			var operationsCount = Interlocked.Increment(ref _activeAsyncOperations);
			if (operationsCount == 1)
				RaisePropertyChanged(() => IsBusy);

			if (operationsCount > 50)
				Log.Warn("IncrementAsyncOperations value: {0}", operationsCount);
		}

		/// <summary>
		/// Mirrors the increment: IsBusy is announced on the step from 1 to 0, and a count below
		/// zero is logged as a warning.
		/// </summary>
		private void DecrementAsyncOperations()
		{
            var operationsCount = Interlocked.Decrement(ref _activeAsyncOperations);
            if (operationsCount == 0)
                RaisePropertyChanged(() => IsBusy);

            if (operationsCount < 0)
                Log.Warn("DecrementAsyncOperations value: {0}", operationsCount);
        }

		/// <summary>
		/// The counter is lowered before the caller's completion runs, so inside that completion
		/// IsBusy no longer includes this operation.
		/// </summary>
		private Action<Exception, object> WrapActionDecrementAsyncOperations(Action<Exception, object> completion)
		{
			return (exception, state) =>
			       	{
						DecrementAsyncOperations();
			       		completion(exception, state);
			       	};
		}

		private string _host;
		private InstallState _installState;
		private AgentStatus _status;
		private AgentVersion _version;
		/// <summary>
		/// Completions are delivered through its Call method rather than invoked directly on the
		/// thread-pool or callback thread.
		/// </summary>
		private readonly SyncContext _syncContext;
		private readonly IniFileManager _iniFileManager;
		private Credentials _credentials;
		private string _errorMessage;
		/// <summary>
		/// Changed only through Interlocked in IncrementAsyncOperations and
		/// DecrementAsyncOperations.
		/// </summary>
		private int _activeAsyncOperations;
		private AgentSettings _agentSettings = new AgentSettings();
		/// <summary>
		/// Null means no name has been reported yet, and NetbiosName then returns _host.
		/// </summary>
		private string _netbiosName;
	}
}
