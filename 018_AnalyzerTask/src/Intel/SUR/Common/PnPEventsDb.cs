/*
 * Keeps a pnp_events table of events, with optional foreground-application subevents, in the
 * PnPEvents.atldb file through a DBQueryEngine. Callers construct it with a folder and call
 * InitConnection to open the file, then CreatePnPTable to make sure the table exists. After that
 * they add rows with AddForegroundAppRow or read them all with GetDataTable. Setup and write
 * failures are logged and reported as false or a silent return rather than thrown. Dispose
 * releases the query engine that every method shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.OleDb;

namespace Intel.SUR.Common
{
	public class PnPEventsDb : IDisposable
	{
		#region Constants and Members

		public const string ATLDbName = "PnPEvents.atldb";

		private const string FgndAppSubeventCategory = "ForegroundApp";
		private const string PnPTableName = "pnp_events";
		public const string EventNameColumn = "event_name";
		public const string EventTsColumn = "ts";
		public const string EventDurationColumn = "duration";
		public const string SubeventCategoryColumn = "subevent_category";
		public const string SubeventNameColumn = "subevent_name";
		public const string SubeventTsColumn = "subevent_ts";
		public const string SubeventDurationColumn = "subevent_duration";

		private string _atlDbPath;
		private DBQueryEngine _dbQueryEngine;
		private SvcLogger _logger;
		private bool disposed = false;

		#endregion


		#region Constructor

		/// <summary>
		/// Only builds the path and an unopened engine; the file is not touched until
		/// InitConnection.
		/// </summary>
		public PnPEventsDb(string dbFolder, SvcLogger logger)
		{
			_logger = logger;
			_atlDbPath = Path.Combine(dbFolder, ATLDbName);
			_dbQueryEngine = new DBQueryEngine();
		}

		#endregion


		#region Public

		public DataTable GetDataTable()
		{
			// Return all PnP events stored in pnp_events table of atldb.
			DataTable pnpEvents = _dbQueryEngine.RetrieveTableData("select * from pnp_events");
			return pnpEvents;
		}

		/// <summary>
		/// Subevent columns are written only when a non-blank subevent name and a duration are both
		/// given. Otherwise only the three event columns are inserted, the subevent columns keep
		/// their null defaults, and subeventTs is ignored. Timestamps are stored as strings from
		/// CommonHelper.ToDCAReportStringMs.
		/// </summary>
		public void AddForegroundAppRow(string eventName, DateTime eventTs, double eventDurationSec, string subeventName, DateTime subeventTs, double? subeventDurationSec)
		{
			try
			{
				string queryStatement = string.Empty;
				List<Tuple<string, object>> parameters = new List<Tuple<string, object>>();
				if(string.IsNullOrWhiteSpace(subeventName) || !subeventDurationSec.HasValue)
				{
					queryStatement = "insert into pnp_events (event_name, ts, duration) values (@eventName, @eventTs, @eventDurationSec)";
					parameters.Add(new Tuple<string, object>("@eventName", eventName));
					parameters.Add(new Tuple<string, object>("@eventTs", CommonHelper.ToDCAReportStringMs(eventTs)));
					parameters.Add(new Tuple<string, object>("@eventDurationSec", eventDurationSec));
				}
				else
				{
					queryStatement = "insert into pnp_events (event_name, ts, duration, subevent_category, subevent_name, subevent_ts, subevent_duration) values (@eventName, @eventTs, @eventDurationSec, @FgndAppSubeventCategory, @subeventName, @subeventTs, @subeventDurationSec)";
					parameters.Add(new Tuple<string, object>("@eventName", eventName));
					parameters.Add(new Tuple<string, object>("@eventTs", CommonHelper.ToDCAReportStringMs(eventTs)));
					parameters.Add(new Tuple<string, object>("@eventDurationSec", eventDurationSec));
					// The subevent category is always the fixed ForegroundApp value, never taken
					// from the caller.
					parameters.Add(new Tuple<string, object>("@FgndAppSubeventCategory", FgndAppSubeventCategory));
					parameters.Add(new Tuple<string, object>("@subeventName", subeventName));
					parameters.Add(new Tuple<string, object>("@subeventTs", CommonHelper.ToDCAReportStringMs(subeventTs)));
					parameters.Add(new Tuple<string, object>("@subeventDurationSec", subeventDurationSec));
				}

                _dbQueryEngine.RunQuery(queryStatement, parameters);

			}
			catch (Exception e)
			{
				// Errors are only logged, so the caller cannot tell whether the row was stored.
				_logger.Log(SvcLogger.LogLevel.Error, string.Format("Exception while adding row to PnPEvents.atldb: ") + e.Message);
			}
		}				

		#endregion


		#region Interface Methods

		/// <summary>
		/// Init database connection for PnP events database.
		/// </summary>
		/// <returns>Succeeded or not</returns>
		public bool InitConnection()
		{
			try
			{
				return _dbQueryEngine.InitDBConnection(_atlDbPath, _logger);
			}
			catch (Exception e)
			{
				_logger.Log(SvcLogger.LogLevel.Error, string.Format("Exception while creating {0}: ", ATLDbName) + e.Message);
				return false;
			}
		}

		/// <summary>
		///  Create pnp_event table if not exist using database connection initialized in constructor.
		/// </summary>
		/// <returns></returns>
		public bool CreatePnPTable()
		{
			try
			{
				// Every subevent column defaults to null, which lets the short insert in
				// AddForegroundAppRow leave them unset.
				string queryString = @"create table if not exists pnp_events (
																event_name varchar(255),
																ts datetime, 
																duration float,
																subevent_category varchar(255) default null,
																subevent_name varchar(255) default null,
																subevent_ts datetime default null, 
																subevent_duration float default null
															);";

				return _dbQueryEngine.RunQuery(queryString);
			}
			catch (Exception e)
			{
				_logger.Log(SvcLogger.LogLevel.Error, string.Format("Exception while creating {0}: ", ATLDbName) + e.Message);
				return false;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag makes repeat calls do nothing. The finalizer passes false, so the
		/// managed engine is left alone during finalization.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if(_dbQueryEngine != null)
					{
						_dbQueryEngine.Dispose();
					}
				}

				disposed = true;
			}
		}

		~PnPEventsDb()
		{
			Dispose(false);
		}

		#endregion

	}
}
