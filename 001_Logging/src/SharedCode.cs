using System;
using System.IO;
using Dalderio.Addin.Integration;
using GARVAREN.Common.Logging;
using MwPDMApi;

/// <summary>
/// The add-in's shared services: the logging mediator, the host's API, the database connection,
/// the host's localized names, the revision scheme and the window positions. Initialize sets them
/// up once per process; SetApplication makes an add-in's logger the current one.
/// </summary>
internal static class SharedCode
{
	private static LoggingMediator _mediator;

	/// <summary>
	/// Created on first use, so that assembly resolution can log before Initialize has run.
	/// </summary>
	internal static ILogger Log
	{
		get
		{
			if (_mediator == null)
			{
				_mediator = new LoggingMediator();
			}
			return _mediator;
		}
	}

	internal static PdmApi MyMwPdmApi { get; set; }
	internal static IDatabaseConnection DBConnection { get; set; }
	internal static GeneralLibrary General_Library { get; } = new GeneralLibrary();
	internal static Localization Localizer { get; set; }
	internal static RevisionScheme RevScheme { get; set; }
	private static IWindowsManager _winPositions;
	private static string _windowPositionsFile;

	/// <summary>
	/// Created on first use by a window, from the per-user file that Initialize names.
	/// </summary>
	internal static IWindowsManager WinPositions
	{
		get
		{
			if (_winPositions == null)
			{
				_winPositions = new WindowsManager(_windowPositionsFile);
			}
			return _winPositions;
		}
	}

	/// <summary>
	/// Registers the application's logger in the mediator, then creates the host's API object,
	/// the database connection it names, the localizer and the revision scheme, and names the
	/// per-user file of the window positions.
	/// </summary>
	internal static void Initialize(string appName)
	{
		((ILoggingMediator)Log).RegisterLogger(new GARVAREN_Logger_NLOG(appName));
		Log.RemoveOldLogs();
		Log.TraceStart("SharedCode", System.Reflection.MethodBase.GetCurrentMethod().ToString(), appName);

		MyMwPdmApi = new PdmApi();
		MyMwPdmApi.GetDatabaseConnectionInfo(out string server, out string database, out string user, out string password);
		DBConnection = new SqlDatabaseConnection(server, database, user, password);
		Localizer = new Localization();
		RevScheme = new RevisionScheme();
		_windowPositionsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARVAREN", appName, "WindowPositions.xml");

		Log.TraceEnd("SharedCode", System.Reflection.MethodBase.GetCurrentMethod().ToString(), appName);
	}

	internal static void SetApplication(string appName)
	{
		((ILoggingMediator)Log).SetLogger(appName);
	}
}
