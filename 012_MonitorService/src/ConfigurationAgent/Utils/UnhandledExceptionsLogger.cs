/*
 * Sends exceptions that no code catches in the application domain to the log as fatal entries.
 */
using System;
using System.Windows.Threading;

namespace ConfigurationAgent.Utils
{
	static class UnhandledExceptionsLogger
	{
		static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
		public static void Initialize()
		{
			// Each call adds another subscription, so calling it twice logs every exception twice.
			AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
		}
		private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Log.FatalException("DISPATCHER UNHANDLED EXCEPTION", e.Exception);
		}
		private static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// If the thrown object is not an Exception, the cast yields null and only the message
			// is logged.
			Log.FatalException("DOMAIN UNHANDLED EXCEPTION", e.ExceptionObject as Exception);
		}
	}
}
