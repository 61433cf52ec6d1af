using System;
using System.Runtime.CompilerServices;

namespace WelmeRen.Util
{
	/// <summary>
	/// Logger class.
	/// Sad... could use the opensource logger, but it is not written yet, so our own implementation.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// This log levels are available
		/// </summary>
		public enum LogLevel
		{
			DEBUG,
			INFO,
			WARN,
			ERROR,
			FATAL
		}

		/// <summary>
		/// A basic logging delegate.
		/// </summary>
		public delegate void LogDelegate(LogLevel level, string msg, object[] args);

		/// <summary>
		/// The actual event Handler
		/// </summary>
		private static LogDelegate m_LogEvent;

		/// <summary>
		/// A custom logger event listener can be implemented.
		/// This method have to be called after or before any logging request.
		/// 
		/// There could be no console in the client application for example.
		/// </summary>
		public static event LogDelegate LogEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_LogEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_LogEvent -= value; }
		}

		#region Actual logging methods.

		public static void Debug(Object msg) { Log(LogLevel.DEBUG, msg.ToString(), null); }
		public static void Debug(String msg) { Log(LogLevel.DEBUG, msg, null); }
		public static void Debug(String msg, Object arg0) { Log(LogLevel.DEBUG, msg, new Object[]{arg0}); }
		public static void Debug(String msg, Object arg0, Object arg1) { Log(LogLevel.DEBUG, msg, new Object[]{arg0, arg1}); }
		public static void Debug(String msg, Object arg0, Object arg1, Object arg2) { Log(LogLevel.DEBUG, msg, new Object[]{arg0, arg1, arg2}); }
		public static void Debug(String msg, Object arg0, Object arg1, Object arg2, Object arg3) { Log(LogLevel.DEBUG, msg, new Object[]{arg0, arg1, arg2, arg3}); }

		public static void Info(Object msg) { Log(LogLevel.INFO, msg.ToString(), null); }
		public static void Info(String msg) { Log(LogLevel.INFO, msg, null); }
		public static void Info(String msg, Object arg0) { Log(LogLevel.INFO, msg, new Object[]{arg0}); }
		public static void Info(String msg, Object arg0, Object arg1) { Log(LogLevel.INFO, msg, new Object[]{arg0, arg1}); }
		public static void Info(String msg, Object arg0, Object arg1, Object arg2) { Log(LogLevel.INFO, msg, new Object[]{arg0, arg1, arg2}); }
		public static void Info(String msg, Object arg0, Object arg1, Object arg2, Object arg3) { Log(LogLevel.INFO, msg, new Object[]{arg0, arg1, arg2, arg3}); }

		public static void Warn(Object msg) { Log(LogLevel.WARN, msg.ToString(), null); }
		public static void Warn(String msg) { Log(LogLevel.WARN, msg, null); }
		public static void Warn(String msg, Object arg0) { Log(LogLevel.WARN, msg, new Object[]{arg0}); }
		public static void Warn(String msg, Object arg0, Object arg1) { Log(LogLevel.WARN, msg, new Object[]{arg0, arg1}); }
		public static void Warn(String msg, Object arg0, Object arg1, Object arg2) { Log(LogLevel.WARN, msg, new Object[]{arg0, arg1, arg2}); }
		public static void Warn(String msg, Object arg0, Object arg1, Object arg2, Object arg3) { Log(LogLevel.WARN, msg, new Object[]{arg0, arg1, arg2, arg3}); }

		public static void Error(Object msg) { Log(LogLevel.ERROR, msg.ToString(), null); }
		public static void Error(String msg) { Log(LogLevel.ERROR, msg, null); }
		public static void Error(String msg, Object arg0) { Log(LogLevel.ERROR, msg, new Object[]{arg0}); }
		public static void Error(String msg, Object arg0, Object arg1) { Log(LogLevel.ERROR, msg, new Object[]{arg0, arg1}); }
		public static void Error(String msg, Object arg0, Object arg1, Object arg2) { Log(LogLevel.ERROR, msg, new Object[]{arg0, arg1, arg2}); }
		public static void Error(String msg, Object arg0, Object arg1, Object arg2, Object arg3) { Log(LogLevel.ERROR, msg, new Object[]{arg0, arg1, arg2, arg3}); }

		public static void Fatal(Object msg) { Log(LogLevel.FATAL, msg.ToString(), null); }
		public static void Fatal(String msg) { Log(LogLevel.FATAL, msg, null); }
		public static void Fatal(String msg, Object arg0) { Log(LogLevel.FATAL, msg, new Object[]{arg0}); }
		public static void Fatal(String msg, Object arg0, Object arg1) { Log(LogLevel.FATAL, msg, new Object[]{arg0, arg1}); }
		public static void Fatal(String msg, Object arg0, Object arg1, Object arg2) { Log(LogLevel.FATAL, msg, new Object[]{arg0, arg1, arg2}); }
		public static void Fatal(String msg, Object arg0, Object arg1, Object arg2, Object arg3) { Log(LogLevel.FATAL, msg, new Object[]{arg0, arg1, arg2, arg3}); }

		#endregion

		/// <summary>
		/// Logging method.
		/// </summary>
		private static void Log(LogLevel level, String msg, Object[] args)
		{
			#if !DEBUG
			if(level == LogLevel.DEBUG) return;
			#endif

			//1. Log
			ConsoleColor col = GetConsoleColor(level);
			String levelText = GetLevelText(level);

			//Console wirte
#if !WindowsCE
			try
			{
				System.Console.ForegroundColor = col;
			} 
			catch(Exception innerE) {}

			if(args == null)
			{
				System.Console.Out.WriteLine(levelText+msg);
			}
			else
			{
				System.Console.Out.WriteLine(levelText+string.Format(msg, args));
			}
			try
			{
				System.Console.ForegroundColor = ConsoleColor.Gray;
			}
			catch(Exception innerE) {}
#endif

			//2. Custom Delegate
			LogDelegate logEvent = m_LogEvent;
			if(logEvent != null)
			{
				logEvent(level, msg, args);
			}
		}

		/// <summary>
		/// For Console logging...
		/// </summary>
		private static ConsoleColor GetConsoleColor(LogLevel level)
		{
			switch(level)
			{
				case LogLevel.DEBUG:
					return ConsoleColor.DarkGreen;
				case LogLevel.INFO:
					return ConsoleColor.Gray;
				case LogLevel.WARN:
					return ConsoleColor.DarkYellow;
				case LogLevel.ERROR:
					return ConsoleColor.DarkRed;
				case LogLevel.FATAL:
					return ConsoleColor.Red;
			}
			new Exception("Incredible Logging level value!");
			return ConsoleColor.Gray;
		}
		private static String GetLevelText(LogLevel level)
		{
			switch(level)
			{
				case LogLevel.DEBUG:
					return "DEBUG: ";
				case LogLevel.INFO:
					return "INFO : ";
				case LogLevel.WARN:
					return "WARN : ";
				case LogLevel.ERROR:
					return "ERROR: ";
				case LogLevel.FATAL:
					return "FATAL: ";
			}
			new Exception("Incredible Logging level value!");
			return null;
		}
	}
}
