/*
 * Validates Oracle connection parameters, test-opens a connection, and keeps the resulting
 * connection string and schema so later GetNewConnection calls can open fresh connections;
 * Initialize must succeed first or GetNewConnection throws. Initialize also hashes a machine
 * fingerprint and stores it on the app object. The class exposes three timers, a license check
 * guarded by a busy flag on the app, and an event whose subscriber list is updated without locks.
 * Firing that event also logs the message as an error through the app's logger.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Models;
using VelvaTo.Oracle.Utilities;

namespace VelvaTo.Oracle.Controllers
{
	public class Engine
	{
		//Main app interface class
		private readonly ISmartApp _smartApp;

		//Event handler
		private EventHandler _eventFired;

		//database connection data
		private string _connectionString;
		/// <summary>
		/// Schema is kept next to the connection string because every connection opened by
		/// GetNewConnection is opened with both.
		/// </summary>
		private string _schema;

		//timer
		private Timer _restartSageAPITimer = new Timer(1000 * 60 * 240);
		/// <summary>
		/// 1000 * 30 = 30,000 ms, so this timer's interval is 30 seconds.
		/// </summary>
		private Timer _applicationIsRunning = new Timer(1000 * 30);
		/// <summary>
		/// 1000 * 900 = 900,000 ms, so this timer's interval is 15 minutes.
		/// </summary>
		private Timer _licenseCheckTimer = new Timer(1000 * 900);

		//system settings
		private VelvaTo.Core.Models.SystemSettings _systemSettings = new VelvaTo.Core.Models.SystemSettings();

		//constructor for no params
		public Engine() { }


		/// <summary>
		/// Initialize, LicenseCheck, RestartSageAPI and OnEventMessageFired all dereference
		/// _smartApp, so they need an Engine built with this constructor.
		/// </summary>
		public Engine(ISmartApp smartApp) : this()
		{
			_smartApp = smartApp;
		}

		//raises the event and logs the data
		protected virtual void OnEventMessageFired(EventArgs e, string data)
		{
			// Subscribers receive only e; the data text goes to the logger alone. The null check
			// means firing with no subscribers still logs.
			_eventFired?.Invoke(this, e);
			_smartApp.Logger.Error(data);
		}

		//EventHandler delegate event
		public event EventHandler eventFired
		{
			// Lock-free add: read the current delegate, build the combined one, and swap it in
			// only if the field still holds what was read; if another thread changed it in
			// between, retry with the new value.
			add
			{
				EventHandler handler = _eventFired;
				EventHandler handler2;
				do
				{
					handler2 = handler;
					EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _eventFired, value2, handler2);
				}while(handler != handler2);
			}
			remove
			{
				EventHandler handler = _eventFired;
				EventHandler handler2;
				do
				{
					handler2 = handler;
					EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _eventFired, value2, handler2);
				}while(handler != handler2);
			}
		}

		public Timer RestartSageAPITimer
		{
			get { return _restartSageAPITimer; }
			set { _restartSageAPITimer = value; }
		}

		public Timer ApplicationIsRunning
		{
			get { return _applicationIsRunning; }
			set { _applicationIsRunning = value; }
		}

		public Timer LicenseCheckTimer
		{
			get { return _licenseCheckTimer; }
			set { _licenseCheckTimer = value; }
		}

		public VelvaTo.Core.Models.SystemSettings SystemSettings
		{
			get { return _systemSettings; }
			set { _systemSettings = value; }
		}

		/// <summary>
		/// oldConnectionFile is joined to names by plain concatenation, so it must end with a path
		/// separator. For a config path ending in "App.exe.config", stripping two extensions gives
		/// "App" and the target becomes oldConnectionFile + "App.ini". The template is copied only
		/// when that file is missing, the ConnectionString key is rewritten only when it differs,
		/// and only the file name is returned.
		/// </summary>
		private static string GetConnectionString(string oldConnectionFile, string connectionFile, string dataSource)
		{
			string fn_return_value;
			string newConnectionFile = oldConnectionFile + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath)) + ".ini";

			//if the new file doesn't exist, copy it over
			if(!File.Exists(newConnectionFile))
			{
				File.Copy(oldConnectionFile + connectionFile, newConnectionFile);
			}

			IniFileController _iniFileController = new IniFileController(newConnectionFile);

			string connectionStringFromFile = _iniFileController.ReadManually("ConnectionString");

			if(dataSource != connectionStringFromFile)
			{
				//write it here so if they change it, it will stick
				_iniFileController.WriteManually("ConnectionString", dataSource);
			}

			fn_return_value = Path.GetFileName(newConnectionFile);

			return fn_return_value;
		}

		// returns the IsConnected value
		public bool IsConnected
		{
			get
			{
				// True only means a successful Initialize stored a connection string; no
				// connection is held open.
				return !string.IsNullOrEmpty(_connectionString);
			}
		}

		//get a new Connection only
		internal OracleConnection GetNewConnection()
		{
			if(!IsConnected)
			{
				throw new InvalidOperationException("Connection not initialized.");
			}

			// For query method use
			return ConectionUtility.OpenConnection(_connectionString, _schema);
		}

		public SmartResponse Initialize(object parameters)
		{
			//cast the params
			ConfigParameters config = parameters as ConfigParameters;

			try
			{
				//check to see if it is valid
				string validationResult = ConectionUtility.IsValidConectionParameters(config);
				// The validator returns null for valid parameters; any other value is the error
				// text sent back as BadRequest.
				switch(validationResult)
				{
					case null:
						break;
					default:
						return new SmartResponse()
						{
							Status = HttpStatusCode.BadRequest,
							Data = validationResult
						};
				}

				//at this point we know that the config is valid and all required settings are present

				//get the connection string
				string connectionString = ConectionUtility.BuildConnectionString(config);

				//check the connection
				try
				{
					// The connection is opened and disposed at once purely to prove the server is
					// reachable. On an OracleException the method returns before touching
					// _connectionString, so earlier state stays as it was.
					using(var fakeConnection = ConectionUtility.OpenConnection(connectionString, config.Schema))
					{
					}
				}
				catch(OracleException ex)
				{
					_smartApp.Logger.Error(ex);

					//response for down server or wrong db, etc
					return new SmartResponse()
					{
						Status = HttpStatusCode.InternalServerError,
						Data = "Unable to connect to the SQL Server. Error Message: " + ex.Message
					};
				}

				//if the db is reachable, then set the connection string
				_connectionString = connectionString;
				// Both values are assigned only after the test connection succeeded.
				_schema = config.Schema;

				//get the fiscalnumber
				_smartApp._fiscalNumber = GetCpuID();
			}
			catch(Exception ex)
			{
				_smartApp.Logger.Error(ex);

				return new SmartResponse()
				{
					Status = HttpStatusCode.InternalServerError,
					Data = "Unable to connect to the SQL Server. Error Message: " + ex.Message
				};
			}

			//Smart Response
			return new SmartResponse()
			{
				Status = HttpStatusCode.OK,
				Data = "Successfully Initialized!"
			};
		}

		//get cpuID
		private static string GetCpuID()
		{
			// Joins the first processor's ProcessorId, the first non-empty disk serial and the MAC
			// of the first up, non-loopback interface. A missing part adds nothing, so processorId
			// "P" with no disk serial and no interface gives "P--".
			string fiscalNumber = "";
			// address of the first active, non-loopback network interface
			string motherboard = NetworkInterface.GetAllNetworkInterfaces()
				.Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Select(nic => nic.GetPhysicalAddress().ToString())
				.FirstOrDefault();

			string processorId = "";
			string diskSerial = "";
			using(var searcher = new ManagementObjectSearcher("select * from Win32_Processor"))
			{
				foreach(var mo in searcher.Get())
				{
					processorId = mo["ProcessorId"]?.ToString();
					break;
				}
			}

			using(var searcher = new ManagementObjectSearcher("select * from Win32_PhysicalMedia"))
			{
				foreach(var mo in searcher.Get())
				{
					diskSerial = mo["SerialNumber"]?.ToString()?.Trim();
					if (!string.IsNullOrEmpty(diskSerial))
						break;
				}
			}
			string combinedFingerprint = processorId + "-" + diskSerial + "-" + motherboard;

			using(SHA256 sha256 = SHA256.Create())
			{
				byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(combinedFingerprint));
				// BitConverter gives "AB-CD-..." for the 32-byte hash; removing the dashes leaves
				// 64 uppercase hex characters.
				fiscalNumber = BitConverter.ToString(hash).Replace("-", "");
			}

			return fiscalNumber;
		}

		//Sage API: flag the service for restart
		public void RestartSageAPI()
		{
			// Only raises a flag on the app object; no restart happens in this method.
			_smartApp.SageApiNeedsRestart = true;
		}

		//License check
		public bool LicenseCheck()
		{
			bool fn_return_value = false;
			try
			{
				// The busy flag stops a second check from starting while one is still running.
				if(!_smartApp.LicenseIsBeingChecked)
				{
					try
					{
						_smartApp.LicenseIsBeingChecked = true;
						// Licensing runs only after the app reports itself initialized; otherwise
						// the call just sets and clears the flag.
						if(_smartApp.IsInitialized)
						{
							LicensingController licensingController = new LicensingController(_smartApp, false);
							licensingController.Init(true, true);
						}
					}
					catch(Exception ex)
					{
						string innEx = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
						_smartApp.Logger.Error($"Smart Error - LicenseCheck() Internal has thrown exception: {ex.Message}, Inner Exception: {innEx}, Stack Trace: {ex.StackTrace}");
					}
					finally
					{
						// Cleared in finally so a failing check does not block every later one.
						_smartApp.LicenseIsBeingChecked = false;
					}
				}

			}
			catch(Exception ex)
			{
				string innEx = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
				_smartApp.Logger.Error($"Smart Error - LicenseCheck() External has thrown exception: {ex.Message}, Inner Exception: {innEx}, Stack Trace: {ex.StackTrace}");
			}
			return fn_return_value;
		}

		public static SmartResponse ExecuteWhileInvoke(Func<SmartResponse> methodToExecute)
		{
			return methodToExecute.Invoke();
		}

		public static void RunTaskAndCloseForm(Action<object[]> methodRun, params object[] parameters)
		{
			// methodRun runs on the thread pool. The empty continuation is scheduled on the
			// synchronization context current at call time; FromCurrentSynchronizationContext
			// throws InvalidOperationException when the calling thread has none.
			Task.Run(() => ExecuteWhileInvoke(() =>
			{
				methodRun(parameters);
				return null;
			})).ContinueWith(t => { }, TaskScheduler.FromCurrentSynchronizationContext());
		}
	}
}
