/*
 * Shared static helpers for a plugin host. WriteLog sends messages to a Windows event log, to
 * message boxes or to the console. The other methods load assemblies from a list file, find
 * PluginBase subclasses in the loaded assemblies, build plugin instances from deserialized
 * SerializablePlugin records, and poll a file until an exclusive open succeeds. Plugin types
 * resolve only if their assembly is already in the domain, so LoadDllsFromFiles must run before
 * ReadPluginListFromJSON or CreatePluginInstance. Messages logged before EventLog is set go to
 * message boxes or the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using PluginsLib.Plugin;

namespace PluginsLib.Classes
{
	/// <summary>
	/// Lower values are more severe; an event log entry is written only when its value is at most
	/// LoggingLevel.
	/// </summary>
	public enum EventLogType
	{
		Details = 4,
		Information = 3,
		Warning = 2,
		Error = 1,
		CardinalError = 0,
	}

	public static class Utility
	{
		/// <summary>
		/// Passed as the event ID of each event log entry and incremented after each write.
		/// </summary>
		public static int eventID = 0;
		public static bool LoggingEnabled = true;
		public static bool WinFormsApp = false; //to change to true if plugin is used as winforms interaction app
		/// <summary>
		/// With the default 3, Details (4) entries are dropped while Information, Warning, Error
		/// and CardinalError are written.
		/// </summary>
		public static int LoggingLevel = 3;
		public static System.Diagnostics.EventLog EventLog;
		/// <summary>
		/// In WinForms mode every message is appended here with no separator between messages.
		/// </summary>
		public static string LOG = "";

		public static void WriteLog( string pMessage, EventLogType pLogType = EventLogType.Information )
		{
			DateTime dtn = DateTime.Now;
			pMessage = pMessage + " | time: " + dtn.ToLongTimeString() + ":" + dtn.Millisecond.ToString();

			// The event log takes precedence over the other outputs, and the level filter applies
			// only in this branch, so message boxes and console output show every level.
			if( ( LoggingEnabled ) && ( EventLog != null ) )
			{
				switch( pLogType )
				{
					case EventLogType.Details:
						if( (int)pLogType <= LoggingLevel )
							EventLog.WriteEntry( pMessage, System.Diagnostics.EventLogEntryType.Information, eventID++ );
						break;
					case EventLogType.Information:
						if( (int)pLogType <= LoggingLevel )
							EventLog.WriteEntry( pMessage, System.Diagnostics.EventLogEntryType.Information, eventID++ );
						break;
					case EventLogType.Warning:
						if( (int)pLogType <= LoggingLevel )
							EventLog.WriteEntry( pMessage, System.Diagnostics.EventLogEntryType.Warning, eventID++ );
						break;
					case EventLogType.Error:
					// Both severities map to an Error entry; CardinalError is 0, so it passes any
					// non-negative LoggingLevel.
					case EventLogType.CardinalError:
						if( (int)pLogType <= LoggingLevel )
							EventLog.WriteEntry( pMessage, System.Diagnostics.EventLogEntryType.Error, eventID++ );
						break;
				}
			}
			else
				if( ( LoggingEnabled ) && ( WinFormsApp ) )
			{
				LOG += pMessage;
				System.Windows.Forms.MessageBox.Show( pMessage );
			}
			else
			{
				try
				{
					Console.WriteLine( pMessage );
				}
				catch( Exception )
				{

				}
			}
		}

		public static PluginBase CreatePluginInstance( SerializablePlugin pSerPlugin )
		{
			var mAppDomain = AppDomain.CurrentDomain;
			var asms = mAppDomain.GetAssemblies();

			foreach( var asm in asms )
			{
				// Matches on the short type name, so the first loaded assembly with a type of that
				// name wins, whatever its namespace.
				var tmpType = asm.GetTypes().Where( t => t.Name == pSerPlugin.ClassName ).FirstOrDefault();

				if( tmpType != null )
				{
					// The matched type needs a public constructor taking the settings path and
					// then the plugin name.
					Object[] tmpParameters = new Object[] { pSerPlugin.SettingsPath, pSerPlugin.PluginName };

					var plugin = (PluginBase)Activator.CreateInstance( tmpType, tmpParameters );
					return plugin;
				}
			}

			return null;
		}

		public static List<PluginBase> ReadPluginListFromJSON( string pPath )
		{


			List<PluginBase> tmpPluginList = new List<PluginBase>();

			try
			{

				// A missing file and any exception both yield null, whereas unresolved entries are
				// logged and skipped, so the returned list can be empty or partial.
				if( File.Exists( pPath ) == true )
				{
					using( StreamReader sr = File.OpenText( pPath ) )
					{
						JsonSerializer TmpJSONS = new JsonSerializer();
						var tmp = new List<SerializablePlugin>();
						tmp = (List<SerializablePlugin>)TmpJSONS.Deserialize( sr, tmp.GetType() );

						foreach( var tmpSerP in tmp )
						{
							var plObj = CreatePluginInstance( tmpSerP );

							if( plObj != null )
							{
								tmpPluginList.Add( plObj );
							}
							else
							{
								WriteLog( "Plugin class not found: " + tmpSerP.ClassName, EventLogType.Error );
							}
						}

						return tmpPluginList;
					}


				}

			}
			catch( Exception ex )
			{
				WriteLog( "ReadPluginListFromJSON: " + ex.Message, EventLogType.Error );
				return null;
			}

			return null;
		}

		public static string[] GetAvailablePluginNames()
		{
			var mAppDomain = AppDomain.CurrentDomain;
			var asms = mAppDomain.GetAssemblies();
			List<String> tmpResult = new List<string>();

			Type baseType = typeof( PluginBase );

			string ttAssName = "";
			foreach( var asm in asms )
			{
				try
				{
					ttAssName = asm.FullName;
					// Only direct subclasses of PluginBase match; a class deriving from another
					// plugin class is not listed.
					var tt = asm.GetTypes().Where( t => t.BaseType == baseType );

					foreach( var item in tt )
					{
						tmpResult.Add( item.Name );
					}
				}
				catch( Exception )
				{
					WriteLog( "Load DLL failed " + ttAssName, EventLogType.Error );
				}
			}

			string[] tmpR = tmpResult.ToArray();
			return tmpR;
		}

		public static bool IsFileLocked( FileInfo file )
		{
			FileStream stream = null;
			try
			{
				// Asking for read-write access with no sharing fails with an IOException while
				// another handle is open; other exceptions propagate to the caller.
				stream = file.Open( FileMode.Open, FileAccess.ReadWrite, FileShare.None );
			}
			catch( IOException )
			{
				return true;
			}
			finally
			{
				if( stream != null )
					stream.Close();
			}

			return false;
		}

		public static void WaitWhileFileIsLocked( FileInfo file, bool LogIfLocked = false, int NumberOfSecondsToWait = 120 )
		{
			if( !File.Exists( file.FullName ) )
			{
				throw new Exception( file.FullName + " DOES NOT EXIST" );
			}
			int tmpCounter = 0;

			while( IsFileLocked( file ) )
			{
				// Polls every 500 ms, so the limit is twice the seconds: with 120 it throws once
				// the counter reaches 241, about 120.5 s in.
				if( tmpCounter > ( NumberOfSecondsToWait * 2 ) )
				{
					throw new Exception( file.FullName + " LOCKED FOR " + NumberOfSecondsToWait.ToString() + "s" );
				}

				tmpCounter++;
				Thread.Sleep( 500 );

				// Logs on every second poll, roughly once a second.
				if( ( LogIfLocked ) && ( tmpCounter % 2 == 0 ) )
				{
					WriteLog( file.FullName + " LOCKED", EventLogType.Details );
				}
			}
		}

		public static void LoadDllsFromFiles( string pFilePath, string DLLDir )
		{
			if( File.Exists( pFilePath ) )
			{
				string tmpLine;
				StreamReader sr = new StreamReader( pFilePath );

				// Each line is a file name relative to DLLDir; a failing line is logged and the
				// remaining lines are still loaded.
				while( ( tmpLine = sr.ReadLine() ) != null )
				{
					try
					{
						string tmpFName = Path.Combine( DLLDir, tmpLine );
						byte[] tmpAssemblyRaw = File.ReadAllBytes( tmpFName );

						// Loading from a byte array leaves no handle open on the DLL file.
						Assembly.Load( tmpAssemblyRaw );

					}
					catch( Exception ex )
					{
						Utility.WriteLog( "Fail loading dll: " + tmpLine + " {" + ex.Message + "}", EventLogType.Error );
					}
				}
				sr.Close();
			}
			else
			{
				Utility.WriteLog( "File with dlls not found: " + pFilePath, EventLogType.Error );
			}

		}

		public static void LoadDllsFromFiles( string pFilePath, string DLLDir, AppDomain appDomain )
		{
			if( File.Exists( pFilePath ) )
			{
				string tmpLine;
				StreamReader sr = new StreamReader( pFilePath );

				while( ( tmpLine = sr.ReadLine() ) != null )
				{
					try
					{
						string tmpFName = Path.Combine( DLLDir, tmpLine );
						byte[] tmpAssemblyRaw = File.ReadAllBytes( tmpFName );

						// Same as the overload above, except that the bytes go into the given
						// domain rather than the current one.
						appDomain.Load( tmpAssemblyRaw );

					}
					catch( Exception ex )
					{
						Utility.WriteLog( "Fail loading dll: " + tmpLine + " {" + ex.Message + "}", EventLogType.Error );
					}
				}
				sr.Close();
			}
			else
			{
				Utility.WriteLog( "File with dlls not found: " + pFilePath, EventLogType.Error );
			}

		}
	}
}
