/*
 * Stores and reads the app's data in four SQLite files through sqlite-net async connections: a
 * TelroZa file for equipment, test results, faults, fields, logs and photos; a Visual file for
 * inspection setup tables; a Log file for demo packets; and an OBD file for trouble codes. The
 * constructor blocks until Initialize has opened or created every file. Initialize also checks
 * each file's stored version string and recreates or extends its tables when that string differs.
 * SwitchDatabase can point the current TelroZa and Visual connections at demo copies, and every
 * later query goes through whichever connection is current. GetData bulk-loads binary records into
 * the Visual file as batched multi-row INSERT statements, and the Receive methods decode byte
 * payloads that replace whole tables. Async locks serialize fault writes, Visual access, received
 * data and the shared row-ID counter.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SQLite;
using SQLiteNetExtensionsAsync.Extensions;

using TelroZa.Core.VisualInspection;
using TelroZa.Core.AppControl;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using System.Diagnostics;
using TelroZa.Core.Helpers;
using TelroZa.Core.Communication.Interfaces;
using SQLitePCL;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TelroZa.Core.Services
{
	/// <summary>
	/// Each public query runs against whatever ConnectionTelroZa or connectionVisual holds at that
	/// moment, so callers see demo or live data depending on the last SwitchDatabase call.
	/// </summary>
	public class SQLiteDataService : IDataService
	{
		#region Locks
		/// <summary>
		/// Guards writes of visual inspection faults, some TelroZa reads and whole-table
		/// replacement of received TelroZa data.
		/// </summary>
		private AsyncLock alockTelroza;
		/// <summary>
		/// Guards only the shared ID counter. Because it is separate from alockTelroza, code that
		/// already holds alockTelroza can still call GetNewID.
		/// </summary>
		private AsyncLock alockRowID;
		/// <summary>
		/// Guards reads and batch inserts on the current Visual connection.
		/// </summary>
		private AsyncLock alockVisual;

		// not really a lock
		public void InitializeLocks()
		{
			// Runs from the constructor before Initialize, so every lock exists before any
			// database call can need it.
			alockTelroza = new AsyncLock();
			alockVisual = new AsyncLock();
			alockRowID = new AsyncLock();
		}
		#endregion

		#region Delegates
		/// <summary>
		/// Signature of the per-file table builders. InitializeDatabase calls one of them on a
		/// synchronous connection, both when a file is new and when its stored version does not
		/// match.
		/// </summary>
		private delegate void CreateTables(SQLiteConnection connectionSync);
		#endregion

		#region Variables
		/// <summary>
		/// The Live fields keep the connections that Initialize opened, so SwitchDatabase(false)
		/// can restore them after a demo session.
		/// </summary>
		private BMSQLiteAsyncConnection connectionTelroZaLive;
		private BMSQLiteAsyncConnection connectionVisualLive;
		private BMSQLiteAsyncConnection connectionLogLive;
		/// <summary>
		/// Demo connections are created lazily by SwitchDatabase the first time demo mode is
		/// entered. After that they are reused.
		/// </summary>
		private BMSQLiteAsyncConnection connectionTelroZaDemo;
		private BMSQLiteAsyncConnection connectionVisualDemo;
		private BMSQLiteAsyncConnection connectionLogDemo;
		private BMSQLiteAsyncConnection connectionVisual;
		/// <summary>
		/// Current TelroZa connection; it points at either the live or the demo connection.
		/// </summary>
		private BMSQLiteAsyncConnection connectionTelroZa;
		private BMSQLiteAsyncConnection ConnectionTelroZa
		{
			get { return connectionTelroZa; }
			set { connectionTelroZa = value; }
		}
		private BMSQLiteAsyncConnection connectionLog;
		private BMSQLiteAsyncConnection connectionObd;

		private IStorageService storageService;
		private MessageBroker messageBroker;
		private IDGenerator idGenerator;

		/// <summary>
		/// These version strings are compared with the DatabaseInfo row in each file at start-up.
		/// Changing one makes InitializeDatabase rebuild that file's tables on the next run.
		/// </summary>
		string TelroZaDBName = "TelroZa.db";
		string TelroZaDBNameDemo = "TelroZaDemo.db";
		string FlexDataVersion = "1.44";
		string LogDataVersion = "1.05";
		string LogDBName = "Log.db";
		string OBDDBName = "Obd.db";
		string OBDDataVersion = "1.00";
		string LogkDBNameDemo = "LogDemo.db";
		string VisualDataVersion = "1.17";
		string VisualDBName = "Visual.db";
		string VisualDBNameDemo = "VisualDemo.db";

		/// <summary>
		/// Held for the whole of GetData, so two bulk loads into the Visual file never interleave
		/// their delete and insert steps.
		/// </summary>
		AsyncLock dbLock = new AsyncLock();
		#endregion

		#region Constructors
		/// <summary>
		/// Blocks the calling thread until Initialize finishes. Initialize catches every exception,
		/// so a failure there leaves connection fields unassigned instead of failing construction.
		/// </summary>
		public SQLiteDataService(IStorageService storageService, MessageBroker messageBroker)
		{
			this.storageService = storageService;
			this.messageBroker = messageBroker;
			InitializeLocks();

			Task.Run(async () =>
			{
				await Initialize();
			}).Wait();
		}
		#endregion

		#region IDataService - Gas, Lights, Noise and Smoke
		/// <summary>
		/// Insert-or-replace means a Gas row with an existing primary key overwrites the stored row
		/// instead of adding a second one. The other Add methods in this region behave the same
		/// way.
		/// </summary>
		public async Task AddGasAsync(Gas gas)
		{
			await this.TelroZaInsertOrReplaceAsync(gas);
		}

		public async Task AddLightRecordAsync(LightRecord light)
		{
			await this.TelroZaInsertOrReplaceAsync(light);
		}

		public async Task AddNoiseAsync(Noise noise)
		{
			await this.TelroZaInsertOrReplaceAsync(noise);
		}

		public async Task AddSmokeAsync(SmokeItem smokeItem)
		{
			await this.TelroZaInsertOrReplaceAsync(smokeItem);
		}

		/// <summary>
		/// Demo packets go to the current Log connection, which SwitchDatabase leaves unchanged
		/// when it enters demo mode.
		/// </summary>
		public async Task AddDemoPacket(DemoCommPacket packet)
		{
			await connectionLog.InsertAsync(packet);
		}

		/// <summary>
		/// Removes every stored packet for one equipment name and packet type. The table and column
		/// names are fixed, and only the two values are bound as parameters.
		/// </summary>
		public async Task DeleteDemoPackets(string equipmentName, int packetTypeId)
		{
			string commandText = string.Format("DELETE FROM {0} WHERE {1} = ? AND {2} = ?",
				"DemoCommPacket", "EquipmentName", "PacketTypeID");

			await connectionLog.ExecuteAsync(commandText, equipmentName, packetTypeId);
		}

		/// <summary>
		/// Returns the packets ordered by PacketNo, so they come back in the sequence they are
		/// numbered in, whatever order they were inserted in.
		/// </summary>
		public async Task<IEnumerable<DemoCommPacket>> GetDemoPacketListAsync(string equipmentName, int packetTypeId)
		{
			return await connectionLog.Table<DemoCommPacket>().Where(p => p.EquipmentName == equipmentName && p.PacketTypeID == packetTypeId).OrderBy(p => p.PacketNo).ToListAsync();
		}
		#endregion

		#region IDataService - Device checks 
		/// <summary>
		/// A fault may list location items or location groups, but not both. After that check, the
		/// method replaces every stored row with the same FaultGuid by one row for each selected
		/// location, or by a single row when none is selected.
		/// </summary>
		public async Task AddVisualInspectionFaultAsync(VisualInspectionFault item)
		{
			// To avoid random fatal exception (Java.Lang.NullPointerException)
			if (item.PossibleLocationGroups.Count > 0 && item.PossibleLocationItems.Count > 0)
			{
				throw new Exception("Fault must not have location groups and items in the same time!");
			}

			// Stays false when no location is selected, so the no-location insert at the end still
			// runs for faults that have locations but no selection.
			bool itemSaved = false;

			using (await alockTelroza.LockAsync())
			{
				// Clearing the FaultGuid first makes the save idempotent: saving the same fault
				// twice leaves one set of rows, not two.
				await DeleteVisualInspectionFaultsAsync(item.FaultGuid);

				// Add location specific faults.
				if (item.HasLocations)
				{
					// With items
					List<VisualInspectionLocationItem> locItems = item.PossibleLocationItems.Where(l => l.IsSelected).OrderBy(l => l.ID).ToList();

					if (locItems.Count > 0)
					{
						foreach (var il in locItems)
						{
							// The same object is reused for each selected item. Its location
							// fields and ID are overwritten before each insert, so after the
							// method returns the object holds the values of the last row written.
							item.LocationGroupId = il.LocationGroupId;
							item.LocationItemId = il.ID;
							// Each inserted copy gets a fresh ID from the shared counter, so the
							// rows do not collide on their key.
							item.ID = await GetNewID();

							await ConnectionTelroZa.InsertAsync(item);
							itemSaved = true;
						}
					}

					// With groups
                    List<VisualInspectionLocationGroup> locGroups = item.PossibleLocationGroups.Where(l => l.IsSelected).OrderBy(l => l.ID).ToList();

					// Selected groups are stored with LocationItemId 0, which marks a row as
					// covering the whole group.
					if (locGroups.Count > 0)
					{
						foreach (var ig in locGroups)
						{
							item.LocationGroupId = ig.ID;
							item.LocationItemId = 0;
							item.ID = await GetNewID();

							await ConnectionTelroZa.InsertAsync(item);
							itemSaved = true;
						}
					}
				}

				// No specific location.
				if (!itemSaved)
				{
					// The fault keeps whatever location values it already had, and only its ID is
					// refreshed.
					item.ID = await GetNewID();

					await ConnectionTelroZa.InsertAsync(item);
				}
			}
		}

		/// <summary>
		/// The guid argument to string.Format is ignored because the text has no format
		/// placeholder. The value is bound through the ? parameter instead.
		/// </summary>
		public async Task DeleteVisualInspectionFaultsAsync(string guid)
		{
			string commandText = string.Format("DELETE FROM TEMPFAULT WHERE GUIDFAULTLOG = ?", guid);
			await ConnectionTelroZa.ExecuteAsync(commandText,guid);
		}

		public async Task DeleteVisualInspectionTestFaultsAsync(string guid)
		{
			string commandText = string.Format("DELETE FROM TEMPFAULT WHERE TESTGUID = ?", guid);
			await ConnectionTelroZa.ExecuteAsync(commandText, guid);
		}


		/// <summary>
		/// Each item goes through the single-fault path, which clears rows by FaultGuid first. Two
		/// items with the same FaultGuid therefore leave only the rows of the later one.
		/// </summary>
		public async Task AddVisualInspectionFaultsAsync(IEnumerable<VisualInspectionFault> items)
		{
			if(items.Any())
			{
                foreach (VisualInspectionFault item in items )
				{
					await AddVisualInspectionFaultAsync(item);
				}
			}
		}

        /// <summary>
        /// Inserts the faults as given, without expanding them by location. Stored faults for a
        /// test are deleted when its TestGuid first appears in a run of items. Items for one test
        /// must be contiguous, because a later run with the same TestGuid deletes the rows inserted
        /// by the earlier run.
        /// </summary>
        public async Task AddVisualInspectionFaultsAsyncRaw(IEnumerable<VisualInspectionFault> items)
		{
            if (items.Any())
            {
                using (await alockTelroza.LockAsync())
                {
					// Tracks the TestGuid of the previous item. Starting empty means the first
					// item with a non-empty TestGuid always triggers a delete.
					string tguid = "";

					foreach (VisualInspectionFault item in items)
					{
						// prevent crash on insert item
						if (item.TestGuid != "")
						{

							// deletes the faults for this test (when a new test is send)
							if (tguid != item.TestGuid)
							{
								tguid = item.TestGuid;
								await DeleteVisualInspectionTestFaultsAsync(tguid);
							}
							item.ID = await GetNewID();

							await ConnectionTelroZa.InsertAsync(item);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same as AddVisualInspectionFaultsAsyncRaw, except that stored rows are cleared per
		/// FaultGuid instead of per TestGuid. Items with an empty TestGuid are still skipped.
		/// </summary>
		public async Task AddVisualInspectionFaultsAsyncRaw2(IEnumerable<VisualInspectionFault> items)
		{
            if (items.Any())
            {
                using (await alockTelroza.LockAsync())
                {
					// Tracks the FaultGuid of the previous item, so consecutive items that share a
					// FaultGuid are inserted together after a single delete.
					string fguid = "";

					foreach (VisualInspectionFault item in items)
					{
						// prevent crash on insert item
						if (item.TestGuid != "")
						{

							// deletes the faults for this fault guid (when a new fault is send)
							if (fguid != item.FaultGuid)
							{
								fguid = item.FaultGuid;
								await DeleteVisualInspectionFaultsAsync(fguid);
							}
							item.ID = await GetNewID();

							await ConnectionTelroZa.InsertAsync(item);
						}
					}
				}
			}
		}


		public async Task AddVisualInspectionFieldAsync(VisualInspectionField item)
		{
			await this.TelroZaInsertOrReplaceAsync<VisualInspectionField>(item);
		}

		/// <summary>
		/// Unlike AddVisualInspectionFaultsAsync, this takes no lock and writes each field directly
		/// with insert-or-replace.
		/// </summary>
		public async Task AddVisualInspectionFieldsAsync(IEnumerable<VisualInspectionField> fieldList)
		{
			foreach (var item in fieldList)
				await ConnectionTelroZa.InsertOrReplaceAsync(item);
		}

		public async Task DeleteFaultAsync(VisualInspectionFault fault)
		{
			await DeleteVisualInspectionFaultsAsync(fault.FaultGuid);
		}

		/// <summary>
		/// The fault argument is not read. Each call simply consumes the next value of the shared
		/// ID counter.
		/// </summary>
		public async Task<int> GetRowIDAsync(VisualInspectionFault fault)
		{
			return await GetNewID();
		}

		/// <summary>
		/// Deletes every TEMPGAS row whose GUID is not in the list. Each kept ID adds "NOT GUID = ?
		/// AND ", and the final five characters trim the last " AND ". For example, two IDs give
		/// "DELETE FROM TEMPGAS WHERE NOT GUID = ? AND NOT GUID = ?" with both IDs bound in order.
		/// </summary>
		public async Task DeleteGasExceptIdsAsync(List<string> IDsExceptions)
		{
			string commandText = "DELETE FROM TEMPGAS WHERE ";

			for (int i = 0; i < IDsExceptions.Count; i++)
			{
				commandText += "NOT GUID = ? AND ";
			}

			commandText = commandText.Substring(0, commandText.Length - 5);

			object[] arr = IDsExceptions.ToArray();

			await ConnectionTelroZa.ExecuteAsync(commandText, arr);
		}

		/// <summary>
		/// Same clause building as DeleteGasExceptIdsAsync, applied to the TEMPFAULT table.
		/// </summary>
		public async Task DeleteVIFaultsExceptIdsAsync(List<string> IDsExceptions)
		{
			string commandText = "DELETE FROM TEMPFAULT WHERE ";

			for (int i = 0; i < IDsExceptions.Count; i++)
			{
				commandText += "NOT GUID = ? AND ";
			}

			commandText = commandText.Substring(0, commandText.Length - 5);

			object[] arr = IDsExceptions.ToArray();

			await ConnectionTelroZa.ExecuteAsync(commandText, arr);
		}

		/// <summary>
		/// Same clause building as DeleteGasExceptIdsAsync, applied to the TEMPFIELD table.
		/// </summary>
		public async Task DeleteVIFieldsExceptIdsAsync(List<string> IDsExceptions)
		{
			string commandText = "DELETE FROM TEMPFIELD WHERE ";

			for (int i = 0; i < IDsExceptions.Count; i++)
			{
				commandText += "NOT GUID = ? AND ";
			}

			commandText = commandText.Substring(0, commandText.Length - 5);

			object[] arr = IDsExceptions.ToArray();

			await ConnectionTelroZa.ExecuteAsync(commandText, arr);
		}
		#endregion
		/// <summary>
		/// Runs any SQL text on the current TelroZa connection without taking a lock, despite the
		/// Insert in the name.
		/// </summary>
		public async Task ExecuteInsertInTelroza(string commandText, object[] objectsToBind)
		{
			await ConnectionTelroZa.ExecuteAsync(commandText, objectsToBind);
		}

		/// <summary>
		/// Used by GetData for each batched multi-row INSERT. The Visual lock keeps a batch from
		/// running at the same time as other locked Visual reads.
		/// </summary>
		public async Task ExecuteInsertInVisual(string commandtext, object[] objectsToBind)
		{
			using (await alockVisual.LockAsync())
			{
				// Errors from a batch are passed on to the caller, so a failed batch stops
				// the load.
				await connectionVisual.ExecuteAsync(commandtext, objectsToBind);
			}
		}

		/// <summary>
		/// Returns the reference GUID from the first BM_System row, or the app's empty GUID
		/// constant when the Visual file has no such row.
		/// </summary>
		public async Task<string> GetBMGuidAsync()
		{
			BM_System systemInfo = await connectionVisual.Table<BM_System>().FirstOrDefaultAsync();

			if (systemInfo != null)
			{
				return systemInfo.GUIDREF;
			}

			return MyVar.EmptyGuid;
		}

		// This is just GETALLAsync
		public async Task<IEnumerable<CLASSGROUP>> GetClassGroupsAsync()
		{
			return await connectionVisual.Table<CLASSGROUP>().OrderBy(p => p.PLACE).ToListAsync();
		}

		/// <summary>
		/// Compares the two lists position by position. The same names in a different order count
		/// as different, which in GetData starts a new INSERT header.
		/// </summary>
		private bool DifferentListContent(List<string> list1, List<string> list2)
		{
			if (list1.Count != list2.Count)
			{
				return true;
			}

			for (int i = 0; i < list1.Count; i++)
			{
				if (list1[i] != list2[i])
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Replaces list2's contents with list1's without changing list2's identity, so GetData's
		/// CurrentNameList stays the same object.
		/// </summary>
		private void CopyListContent(List<string> list1, List<string> list2)
		{
			list2.Clear();
			for (int i = 0; i < list1.Count; i++)
			{
				list2.Add(list1[i]);
			}
		}

		/// <summary>
		/// Replaces the Visual file's content with the given binary records. Consecutive records
		/// with the same table and column list are merged into one INSERT ... SELECT ... UNION
		/// SELECT statement, which is flushed when the table or the columns change, when the batch
		/// holds 400 or more bound values, or at the end of the input.
		/// </summary>
		public async Task GetData(List<byte[]> DBData, ProgressedHandler progressCallback)
		{
			// These three values feed the error message in the catch block. iRecordCount counts
			// records within the current table and restarts at 1 only when the table name changes.
			string sCurrentTablename = "";
			int iRecordCount = 0;
			int iTotalRecordCount = 0;

			// The lock covers the try block, so the old content is deleted and the new content
			// loaded as one unit with respect to other GetData calls.
			using (await dbLock.LockAsync())
			try
			{
				
				List<string> ValueData = new List<string>();
				List<string> NameList = new List<string>();
				List<string> CurrentNameList = new List<string>();
				List<int> ValuePointer = new List<int>();
				StringBuilder DataType = new StringBuilder();
				StringBuilder Name = new StringBuilder();
				StringBuilder Type = new StringBuilder();

				int i = 6;
				int count = 0;
				string insertQuery = String.Empty;
				List<object> valuesToAdd = new List<object>();

				// Empties every Visual table except DatabaseInfo before loading, so the file's
				// version record survives a reload.
				await DeleteVisualDBContent();

				foreach (byte[] data in DBData)
				{
					Stopwatch sw = new Stopwatch();
					sw.Start();

					// Counts every record across all tables. It is passed to the progress callback
					// and is never reset.
					iTotalRecordCount++;
					FieldValueExtractor oExtractor = new FieldValueExtractor(data, 0, false);

					ValueData.Clear();
					NameList.Clear();
					DataType.Length = 0;

					// The byte at offset 6 is taken as the length of the table name that starts at
					// offset 7. SetValuesForQuery first jumps past that name using this count.
					i = 6;
					count = 0;

					ValuePointer.Clear();

					count = data[i];

					i++;
					// The extractor reads the same table name on its own, from offset 0. The name
					// is upper-cased, so table names that differ only in case are treated as the
					// same table.
					string sTablename = oExtractor.ExtractString(false).ToUpper();
					progressCallback(sTablename, iTotalRecordCount, 0);

					// Fills the column names, the one-character type codes, the data start offsets
					// and the captured string values for this record. The lists were cleared just
					// above, so they describe this record only.
					SetValuesForQuery(sTablename, data, ref i, ref count, ref ValueData, ref DataType, ref ValuePointer, ref NameList);

					// A new INSERT header is needed when the table changes, or when the same table
					// arrives with a different column list. Either way, the pending batch is
					// flushed first.
					if (sTablename != sCurrentTablename || DifferentListContent(CurrentNameList, NameList))
					{
						// wrap up the old one
						CopyListContent(NameList, CurrentNameList);
						// Skipped on the first record, when no statement has been built yet.
						if (!string.IsNullOrWhiteSpace(insertQuery) && valuesToAdd.Any())
						{
							await ExecuteInsertInVisual(insertQuery, valuesToAdd.ToArray());
							valuesToAdd.Clear();
							insertQuery = String.Empty;
						}

						int columnCount = NameList.Count;
						// create the new one
						if (sTablename != sCurrentTablename)
						{
							sCurrentTablename = sTablename;
							iRecordCount = 1;
						}

						// Starts a fresh statement for this table and columns, with this record as
						// its first SELECT row.
						insertQuery = CreateInsertQuery(sTablename, NameList);
						AddValuesToInsert(ValueData, NameList, ValuePointer, DataType, ref i, ref insertQuery, valuesToAdd, data);
					}
					else
					{
						iRecordCount++;
						// same table and columns, so we can just keep adding the values
						if (valuesToAdd.Count < 400)
						{
							// UNION, unlike UNION ALL, drops duplicate rows, so identical records
							// in one batch are inserted only once.
							insertQuery += " UNION";

							AddValuesToInsert(ValueData, NameList, ValuePointer, DataType, ref i, ref insertQuery, valuesToAdd, data);
						}
						else
						{
							await ExecuteInsertInVisual(insertQuery, valuesToAdd.ToArray());
							valuesToAdd.Clear();
							insertQuery = String.Empty;

							insertQuery = CreateInsertQuery(sTablename, NameList);
							AddValuesToInsert(ValueData, NameList, ValuePointer, DataType, ref i, ref insertQuery, valuesToAdd, data);
						}
					}
				}

				// just in case we didn't get anything new to wrap up
				if (valuesToAdd.Any() && !string.IsNullOrWhiteSpace(insertQuery))
				{
					await ExecuteInsertInVisual(insertQuery, valuesToAdd.ToArray());
					valuesToAdd.Clear();
					insertQuery = String.Empty;
				}

			}
			catch (Exception ex)
			{
				// Wraps any failure with the current table and its record number and rethrows, so
				// a bad record stops the whole load. The Visual tables are left with whatever was
				// inserted before the failure.
				string errorMessage;
				if (sCurrentTablename != "")
				{
					errorMessage = "Database error while loading " + sCurrentTablename + " record no: " + iRecordCount.ToString();
				}
				else
				{
					errorMessage = "Database error during initalization";
				}
				throw new Exception(errorMessage, ex);
			}
		}

		/// <summary>
		/// Appends one "SELECT ?,?,..." row with one placeholder per column and adds the matching
		/// values in column order. For example, two columns give " SELECT ?,?".
		/// </summary>
		private static void AddValuesToInsert(List<string> ValueData, List<string> NameList, List<int> ValuePointer, StringBuilder DataType, ref int i, ref string insertQuery, List<object> valuesToAdd, byte[] data)
		{
			insertQuery += " SELECT ";
			foreach (var item in NameList)
			{
				insertQuery += "?,";
			}
			// Removes the trailing comma left by the placeholder loop.
			insertQuery = insertQuery.Remove(insertQuery.Length - 1, 1);

			// Add values
			i = 0;
			while (i < NameList.Count)
			{
				if (DataType[i] == 'I')
				{
					// Reverses the integer's four bytes inside the record buffer itself before
					// BitConverter reads them, so the buffer is changed and the same bytes must
					// not be converted twice.
					Array.Reverse(data, ValuePointer[i], 4);
					valuesToAdd.Add(BitConverter.ToInt32(data, ValuePointer[i]));
				}
				else if (DataType[i] == 'D')
				{
					// Doubles are read directly at their offset, with no byte reversal.
					valuesToAdd.Add(BitConverter.ToDouble(data, ValuePointer[i]));
				}
				else if (ValueData.Any())
				{
					// Any other type takes the next captured string. The strings were stored in
					// column order, so removing from the front keeps each value matched to its
					// column.
					valuesToAdd.Add(ValueData[0]);
					ValueData.RemoveAt(0);
				}
				i++;
			}
		}
		#region IDataService - Get tables
		/// <summary>
		/// A query error returns an empty list instead of throwing.
		/// </summary>
		public async Task<IEnumerable<Equipment>> GetEquipmentAsync()
		{
			try
			{
				return await ConnectionTelroZa.Table<Equipment>().ToListAsync();
			}
			catch (Exception)
			{
				return new List<Equipment>();
			}
		}

		/// <summary>
		/// Unlike GetEquipmentAsync, this read waits for the TelroZa lock, so it cannot overlap a
		/// locked fault write or a received-data replacement.
		/// </summary>
		public async Task<IEnumerable<EquipmentType>> GetEquipmentTypesAsync()
		{
			using (await alockTelroza.LockAsync())
			{
				try
				{
					return await ConnectionTelroZa.Table<EquipmentType>().ToListAsync();
				}
				catch (Exception)
				{
					return new List<EquipmentType>();
				}
			}
		}

		/// <summary>
		/// Returns null, not an empty list, when the query fails.
		/// </summary>
		public async Task<IEnumerable<FAULTS>> GetFaultsAsync()
		{
			try
			{
				return await connectionVisual.Table<FAULTS>().ToListAsync();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Maps a field type to the FaultType of the first FieldTypes row whose FaultsID matches.
		/// When there is no such row, the input comes back unchanged.
		/// </summary>
		public async Task<int> GetFieldTypeAsync(int fieldType)
		{
			List<FieldTypes> items = await connectionVisual.Table<FieldTypes>().Where(ft => ft.FaultsID == fieldType).ToListAsync();

			if (items != null && items.Any())
			{
				return items.FirstOrDefault().FaultType;
			}

			return fieldType;
		}

		public async Task<IEnumerable<FieldTypeItems>> GetFieldTypeItemsAsync(int fieldType)
		{
			return await connectionVisual.Table<FieldTypeItems>().Where(i => i.EXISTSINGROUP == fieldType).OrderBy(i => i.PLACE).ToListAsync();
		}

		public async Task<IEnumerable<FieldTypeItems>> GetFieldTypeItemsAsync(int fieldType, int faultItemId)
		{
			return await connectionVisual.Table<FieldTypeItems>().Where(
				i => i.EXISTSINGROUP == fieldType &&
				i.FAULTITEMID == faultItemId
				).OrderBy(i => i.PLACE).ToListAsync();
		}

		public async Task<IEnumerable<FieldTypeItems>> GetFieldTypeItemsAsync()
		{
			return await connectionVisual.Table<FieldTypeItems>().OrderBy(i => i.PLACE).ToListAsync();
		}

		public async Task<IEnumerable<Gas>> GetGasAsync(string testGUID, int testID)
		{
			return await ConnectionTelroZa.Table<Gas>().Where(x => x.TestGUID == testGUID && x.TESTID == testID).ToListAsync();
		}

		public async Task<IEnumerable<Gas>> GetGasAsync()
		{
			return await ConnectionTelroZa.Table<Gas>().ToListAsync();
		}

		/// <summary>
		/// Only a well-formed GUID other than the empty GUID is queried. Anything else returns null
		/// instead of an empty list.
		/// </summary>
		public async Task<IEnumerable<LightRecord>> GetHeadlightsAsync(string testGUID)
		{
			if (testGUID.IsGuid() && testGUID != MyVar.EmptyGuid)
			{
				return await ConnectionTelroZa.Table<LightRecord>().Where(n => n.TestGUID == testGUID).ToListAsync();
			}

			return null;
		}

		public async Task<IEnumerable<LocationItem>> GetLocationItemsAsync()
		{
			try
			{
				return await connectionVisual.Table<LocationItem>().ToListAsync();
			}
			catch (Exception)
			{
				return null;
			}
		}

		public async Task<IEnumerable<Location>> GetLocationsAsync()
		{
			try
			{
				return await connectionVisual.Table<Location>().ToListAsync();
			}
			catch (Exception)
			{
				return null;
			}
		}

		public async Task<IEnumerable<Location>> GetLocationsWhereTextAsync(List<int> IDList)
		{
			using (await alockVisual.LockAsync())
			{
				// includes  a foreign key  in other languages
				return await connectionVisual.Table<Location>().Where(x => IDList.Contains(x.UNIQUEID) && x.SKABELONITEMS == null).ToListAsync();
			}

		}

		public async Task<IEnumerable<Noise>> GetNoiseAsync(string testGUID)
		{
			return await ConnectionTelroZa.Table<Noise>().Where(n => n.TestGUID == testGUID).ToListAsync();
		}

		public async Task<IEnumerable<Noise>> GetNoiseAsync()
		{
			return await ConnectionTelroZa.Table<Noise>().ToListAsync();
		}

		public async Task<IEnumerable<PredefinedCustomerFields>> GetPredefinedCustomerFieldsAsync()
		{
			using (await alockVisual.LockAsync())
			{
				return await connectionVisual.Table<PredefinedCustomerFields>().ToListAsync();
			}
		}
		public async Task<IEnumerable<PredefinedTestFields>> GetPredefinedTestFieldsAsync()
		{
			using (await alockVisual.LockAsync())
			{
				return await connectionVisual.Table<PredefinedTestFields>().ToListAsync();
			}
		}

		public async Task<IEnumerable<PredefinedVehicleFields>> GetPredefinedVehicleFieldsAsync()
		{
			using (await alockVisual.LockAsync())
			{
				return await connectionVisual.Table<PredefinedVehicleFields>().ToListAsync();
			}
		}

		/// <summary>
		/// A 38-character value matches a braced GUID. In that case only products whose AllSTATIONS
		/// text contains the station GUID are returned. Any other length returns every product.
		/// </summary>
		public async Task<IEnumerable<ProductsDef>> GetProductListAsync(string GuidLocalStation)
		{
			using (await alockVisual.LockAsync())
			{
				if (GuidLocalStation.Length == 38)
				{
					return await connectionVisual.Table<ProductsDef>().Where(pd => pd.AllSTATIONS.Contains(GuidLocalStation)).ToListAsync();
				}
				return await connectionVisual.Table<ProductsDef>().ToListAsync();
			}
		}

		public async Task<IEnumerable<REASON>> GetReasonsAsync()
		{
			try
			{
				return await connectionVisual.Table<REASON>().ToListAsync();
			}
			catch (Exception)
			{
				return null;
			}
		}
		/// <summary>
		/// Generic Visual read under the Visual lock. Without a predicate it returns the whole
		/// table.
		/// </summary>
		public async Task<IEnumerable<T>> GetVisualDBListAsync<T>(Expression<Func<T, bool>> predicate = null) where T: new()
		{
			using (await alockVisual.LockAsync())
			{
				var query = connectionVisual.Table<T>();
				if (predicate != null)
				{
					return await query.Where(predicate).ToListAsync();
				}
				return await query.ToListAsync();
			}
		}


		public async Task<IEnumerable<SmokeItem>> GetSmokeAsync(string testGuid)
		{
			var smokeItems = ConnectionTelroZa.Table<SmokeItem>()?.Where(n => n.TestGUID == testGuid);
			return await smokeItems.ToListAsync();
		}

		/// <summary>
		/// Returns null if the query throws. An empty result comes back as an empty list.
		/// </summary>
		public async Task<IEnumerable<VisualInspectionFault>> GetTempFaultsAsync(string templateguid, string testguid)
		{
			using (await alockTelroza.LockAsync())
			{
				try
				{
					var query = ConnectionTelroZa.Table<VisualInspectionFault>().Where(x => x.TestGuid == testguid && x.TemplateGuid == templateguid);

					int count = await query.CountAsync();

					return await query.ToListAsync();
				}
				catch (Exception)
				{

				}

				return null;
			}
		}

		public async Task<IEnumerable<VisualInspectionFault>> GetTempFaultsAsync(string testguid)
		{
			using (await alockTelroza.LockAsync())
			{
				try
				{
					var query = ConnectionTelroZa.Table<VisualInspectionFault>().Where(x => x.TestGuid == testguid);

					int count = await query.CountAsync();

					return await query.ToListAsync();
				}
				catch (Exception)
				{

				}

				return null;
			}
		}


        /// <summary>
        /// Returns the first fault matching both GUIDs, or null when there is none or the query
        /// fails.
        /// </summary>
        public async Task<VisualInspectionFault> GetTempFaultAsync(string testGuid, string faultGuid)
        {
            try
            {
                return await ConnectionTelroZa.Table<VisualInspectionFault>().Where(x => x.TestGuid == testGuid && x.FaultGuid == faultGuid).FirstOrDefaultAsync();
            }
            
            catch (Exception)
            {

            }

            return null;
        }





        public async Task<IEnumerable<VisualInspectionField>> GetTempFieldsAsync(int testitemid, string templateguid, string testguid)
		{
			return await ConnectionTelroZa.Table<VisualInspectionField>().Where(x => x.TemplateGuid == templateguid && x.TestGuid == testguid && x.TestItemId == testitemid).ToListAsync();
		}

		public async Task<IEnumerable<VisualInspectionField>> GetTempFieldsAsync(string testGuid)
		{
			return await ConnectionTelroZa.Table<VisualInspectionField>().Where(x => x.TestGuid == testGuid).ToListAsync();
		}

		public async Task<IEnumerable<VisualInspectionField>> GetTempFieldsAsync(string templateguid, string testGuid)
		{
			return await ConnectionTelroZa.Table<VisualInspectionField>().Where(x => x.TemplateGuid == templateguid && x.TestGuid == testGuid).ToListAsync();
		}

		/// <summary>
		/// The rows are sorted in memory by their position in IDList, so the result follows the
		/// caller's ID order instead of an SQL ORDER BY.
		/// </summary>
		public async Task<IEnumerable<TESTGROUP>> GetTestGroupsAsync(List<int> IDList)
		{
			// LANGUAGE - orderby forfeits the inclusion of celltext.
			var grouplists = await connectionVisual.Table<TESTGROUP>().Where(x => IDList.Contains(x.GROUPID)).ToListAsync();
			return grouplists.OrderBy(a => a, new TemplateComparer(IDList));

		}

		// used in customer/vehicle/test
		public async Task<IEnumerable<TESTITEM>> GetTestItemsAsync(List<int> IDList)
		{
			// LANGUAGE - orderby forfeits the inclusion of celltext.
			var grouplists = await connectionVisual.Table<TESTITEM>().Where(x => IDList.Contains(x.ITEMID)).ToListAsync();
			// Same in-memory ordering by IDList position as GetTestGroupsAsync.
			return grouplists.OrderBy(a => a, new TemplateComparer(IDList));


		}

		public async Task<IEnumerable<TESTITEM>> GetTestItemsAsync(int itemType, int predefinedFieldId)
		{
			return await connectionVisual.Table<TESTITEM>().Where(x => x.ITEMTYPE == itemType && x.PREDEFINEDFIELDID == predefinedFieldId).OrderBy(g => g.PLACE).ToListAsync();
		}

		public async Task<IEnumerable<TESTITEM>> GetTestItemsAsync()
		{
			return await connectionVisual.Table<TESTITEM>().OrderBy(p => p.PLACE).ToListAsync();
		}

		public async Task<TestMeasurement> GetTestMeasurementAsync(int id)
		{
			return await connectionVisual.Table<TestMeasurement>().Where(tm => tm.ID == id).FirstOrDefaultAsync();
		}

		public async Task<IEnumerable<TestTemplate>> GetTestTemplatesAsync()
		{
			try
			{
				return await connectionVisual.Table<TestTemplate>().OrderBy(p => p.PLACE).ToListAsync();
			}
			catch (Exception)
			{
				return null;
			}
		}

		public async Task<IEnumerable<TestTemplate>> GetTestTemplatesAsync(List<string> TESTSKABELONIDs)
		{
			return await connectionVisual.Table<TestTemplate>().Where(x => TESTSKABELONIDs.Contains(x.TESTSKABELONID)).OrderBy(p => p.PLACE).ToListAsync();
		}

		/// <summary>
		/// For one customer setting, users are sorted by their numeric user number. Otherwise they
		/// come back in table order.
		/// </summary>
		public async Task<IEnumerable<Operator>> GetUserListAsync()
		{
            if (CoreControl.appControl.Settings != null && CoreControl.appControl.Settings.CustomerIs(Customers.DubaiInspectionZENNOZA))
            {
                return (await GetTelroZaListAsync<Operator>()).OrderBy(o => o.UserNoAsInt);
            }
			return await GetTelroZaListAsync<Operator>();
		}

		public async Task<IEnumerable<Lane>> GetLaneListAsync()
		{
			// Lanes are sorted by display order first. Lanes with the same display order are then
			// sorted by code.
			return (await GetTelroZaListAsync<Lane>()).OrderBy(lane => lane.displayOrder).ThenBy(lane => lane.Code);
		}

		public async Task<IEnumerable<VehicleClass>> GetVehicleClassListAsync()
		{
			return await GetTelroZaListAsync<VehicleClass>();
		}

		/// <summary>
		/// Writes each element with its own insert-or-replace call, with no lock and no enclosing
		/// transaction.
		/// </summary>
		public async Task TelroZaInsertOrReplaceAsync<T>(IEnumerable<T> elements)
		{
			foreach (var element in elements)
			{
				await ConnectionTelroZa.InsertOrReplaceAsync(element);
			}
		}

		public async Task TelroZaInsertOrReplaceAsync<T>(T element)
		{
			await ConnectionTelroZa.InsertOrReplaceAsync(element);
		}
		/// <summary>
		/// Only one option path is used. When orderbydecending is set, predicate is ignored. When
		/// only predicate is set, takeCount is ignored. takeCount applies only when it is greater
		/// than zero.
		/// </summary>
		public async Task<IEnumerable<T>> GetTelroZaListAsync<T>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, int>> orderbydecending = null, int takeCount = 0) where T : new()
		{
			var query = ConnectionTelroZa.Table<T>();

			if (orderbydecending != null)
			{
				if (takeCount > 0)
				{
					return await query.OrderByDescending(orderbydecending).Take(takeCount).ToListAsync();
				}

				return await query.OrderByDescending(orderbydecending).ToListAsync();
			}

			if (predicate != null)
			{
				return await query.Where(predicate).ToListAsync();
			}

			if (takeCount > 0)
			{
				return await query.Take(takeCount).ToListAsync();
			}

			return await query.ToListAsync();
		}
		#endregion

		/// <summary>
		/// Returns true when no BM_System row carries the given change GUID, that is, when the
		/// stored value differs from the caller's.
		/// </summary>
		public async Task<bool> GUIDChanged(string GUIDChange)
		{
			var query = await connectionVisual.Table<BM_System>().Where(x => x.GUIDCHANGE == GUIDChange).CountAsync();
			return query == 0;
		}

		/// <summary>
		/// Starts the deletions and returns at once without waiting for them. The demo files and
		/// the OBD file are not touched.
		/// </summary>
		public void DeleteDatabaseAll()
		{
			Task.Factory.StartNew(async () =>
			{
				await DeleteDatabase(TelroZaDBName);
				await DeleteDatabase(VisualDBName);
				await DeleteDatabase(LogDBName);
			});
		}
		/// <summary>
		/// Replaces the file with a fresh one through the storage service, then opens and closes a
		/// SQLite connection on the path. Any error is swallowed.
		/// </summary>
		private async Task DeleteDatabase(string filename)
		{
			try
			{
				string fullFilename = await storageService.GetPathForFileAsync(filename);
				var connectionSync = new SQLiteConnection(fullFilename);
				connectionSync.Close();

				await storageService.CreateOrReplaceFileAsync(filename);

				connectionSync = new SQLiteConnection(fullFilename);
				connectionSync.Close();
			}
			catch { }
		}

		/// <summary>
		/// The four files are opened in parallel. The connections are assigned only after all four
		/// succeed, so one failure leaves every connection field unassigned.
		/// </summary>
		public async Task Initialize()
		{
			// OBD
			var dbTelroZaTask = InitializeDatabase(TelroZaDBName, FlexDataVersion, CreateTablesTelroZa);
			var dbVisualTask = InitializeDatabase(VisualDBName, VisualDataVersion, CreateTablesVisual);
			var dbLogTask = InitializeDatabase(LogDBName, LogDataVersion, CreateTablesLog);
			var dbObd = InitializeDatabase(OBDDBName, OBDDataVersion, CreateTablesOBD);

			try
			{
				await Task.WhenAll(dbTelroZaTask, dbVisualTask, dbLogTask, dbObd);

				// Going through the property keeps ConnectionTelroZa and the later live copy
				// pointing at the same object.
				ConnectionTelroZa = dbTelroZaTask.Result;
				connectionVisual = dbVisualTask.Result;
				connectionLog = dbLogTask.Result;

				// OBD
				connectionObd = dbObd.Result;

				// Captures the start-up connections as the live set, which SwitchDatabase(false)
				// restores.
				connectionTelroZaLive = ConnectionTelroZa;
				connectionVisualLive = connectionVisual;
				connectionLogLive = connectionLog;

				// Must run after ConnectionTelroZa is set, because the generator row is read from
				// the TelroZa file.
				idGenerator = await InitialiseGenerator();
			}
			catch (Exception)
			{
			}
		}

		private async void GetDatabaseInfo()
		{
			var info = await connectionLog.ExecuteScalarAsync<int>("select count(*) from DATABASEINFO");
			var tableinfo = await connectionLog.ExecuteScalarAsync<int>("select count(*) from DATABASEINFO");

			var testSQL = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'";

			sqlite3 out_Handle;

			SQLite3.Open("DATABASEINFO", out out_Handle);
			var nTables = SQLite3.Prepare2(out_Handle, testSQL);
			var isTable = SQLite3.Step(nTables);
			var infoTable = SQLite3.ColumnText(nTables, 1);

			var connectionSync = new SQLiteConnection(await storageService.GetPathForFileAsync(TelroZaDBName));
			var test = "SELECT * FROM DATABASEINFO";
			connectionSync.CreateCommand(test);

			var col = connectionSync.GetTableInfo("DatabaseInfo");
		}

		/// <summary>
		/// Uses the first IDGenerator row. If the table is empty, a new row is inserted, so there
		/// is always one persisted counter row.
		/// </summary>
		private async Task<IDGenerator> InitialiseGenerator()
		{
			IDGenerator idGen = await ConnectionTelroZa.Table<IDGenerator>().FirstOrDefaultAsync();
			if (idGen == null)
			{
				idGen = new IDGenerator();
				await ConnectionTelroZa.InsertAsync(idGen);
			}
			return idGen;
		}

		/// <summary>
		/// Increments the in-memory counter and writes it back under its own lock. Concurrent
		/// callers get distinct values, and the counter continues from the stored value after a
		/// restart.
		/// </summary>
		public async Task<int> GetNewID()
		{
			using (await alockRowID.LockAsync())
			{
				int id = idGenerator.Inc();

				await ConnectionTelroZa.UpdateAsync(idGenerator);

				return id;
			}
		}

		/// <summary>
		/// Trims command log entries older than seven days, measured from the current time, then
		/// records an App Startup entry.
		/// </summary>
		public async Task InitializeBraketestCommandLog()
		{
			string commandText = "DELETE FROM COMMANDLOG WHERE TIME < ?";

			await ConnectionTelroZa.ExecuteAsync(commandText, DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0)));

			CommandLog _CommandLog = new CommandLog();
			_CommandLog.REQNO = "App Startup";
			_CommandLog.TIME = DateTime.Now;
			_CommandLog.USER = "";

			await InsertCommandLog(_CommandLog);
		}

		public async Task InsertCommandLog(CommandLog commandLog)
		{
			try
			{
				await ConnectionTelroZa.InsertAsync(commandLog);
			}
			catch
			{
				/* ignore */
			}
		}

		/// <summary>
		/// Deletes communication log entries from before midnight three days ago. Using
		/// DateTime.Today makes the cut-off fall on a day boundary, not the current time.
		/// </summary>
		public async Task InitializeCommunicationLog()
		{
			await DeleteCommunicationLog(DateTime.Today.Subtract(new TimeSpan(3, 0, 0, 0)));
		}

		/// <summary>
		/// A failing delete is ignored, so start-up continues when the table is missing.
		/// </summary>
		public async Task DeleteCommunicationLog(DateTime date)
		{
			try
			{
				string commandText = "DELETE FROM COMMUNICATIONLOG WHERE LogTime < ?";

				await ConnectionTelroZa.ExecuteAsync(commandText, date);
			}
			catch (Exception)
			{
				// ignore errors, because table command log is not existing
			}
		}

		#region Photo
		public async Task AddPhotoAsync(Photo photo)
		{
			await ConnectionTelroZa.InsertAsync(photo);
		}

		public async Task DeletePhotoAsync(Photo photo)
		{
			await ConnectionTelroZa.DeleteAsync(photo);
		}

		public async Task<IEnumerable<Photo>> GetFaultPhotosAsync()
		{
			try
			{
				return await ConnectionTelroZa.Table<Photo>().ToListAsync();
			}
			catch
			{
				return new List<Photo>();
			}
		}
		#endregion

		#region CommLogEntry
		/// <summary>
		/// Insert failures are swallowed, so logging never throws to the caller.
		/// </summary>
		public async Task AddCommLogEntry(CommLogEntry logentry)
		{
			try
			{
				await ConnectionTelroZa.InsertAsync(logentry);

			}
			catch { /* ignore */  }
		}
		#endregion

		#region Receive data

		/// <summary>
		/// Skips the first four bytes of the payload. The type to load is chosen by the generic
		/// argument, and the old table content is replaced.
		/// </summary>
		public async Task ReceiveEquipment(byte[] data)
		{
			await ReceiveDataInTelroZa<Equipment>(new FieldValueExtractor(data, 4, false));
		}

		public async Task ReceiveEquipmentTypes(byte[] data)
		{
			await ReceiveDataInTelroZa<EquipmentType>(new FieldValueExtractor(data, 4, false));
		}

		/// <summary>
		/// The vehicleGUID argument is not used. This goes through ReceiveData2, which takes no
		/// lock, and the fault extractor makes ReceiveDataIntoDB delete by template GUID instead of
		/// clearing the whole table.
		/// </summary>
		public async Task ReceiveFaultsForVechicle(string vehicleGUID, byte[] data)
		{
			FaultFieldValueExtractor oExtractor = new FaultFieldValueExtractor(data, 4);
			await ReceiveData2<VisualInspectionFault>(oExtractor);
		}

		private string Translate(string sentence)
		{
			return LanguageManager.Translate(sentence);
		}

		/// <summary>
		/// Reads a warning from a byte payload at fixed offsets. A two-byte big-endian length
		/// starts at offset 4, the allow-finalize flag sits at offset 6, and the text follows one
		/// byte per character.
		/// </summary>
		public void ReceiveInspectionWarning(byte[] data, uint FCVersion, out string warningText, out string resultText, out int severity, out bool allowFinalize)
		{
			allowFinalize = false;

			int index = 4;

			string sText = string.Empty;
			warningText = string.Empty;
			if (index >= 0 && index < data.Length)
			{
				// Text length
				int count = (data[index] << 8) + data[index + 1];
				// The length includes the flag byte, so one is subtracted to get the number of
				// text bytes.
				count--;
				index += 2;

				// AllowFinalize
				allowFinalize = data[index] > 0;

				// Warning text
				while (count > 0)
				{
					// Index is advanced before each read, so the text starts right after the flag
					// byte. For example, length 0x0004 with bytes 1,'A','B','C' gives
					// allowFinalize true and text "ABC", and index ends on 'C'.
					++index;
					sText = sText + ((char)data[index]).ToString();
					count--;
				}
			}

			warningText = sText;

			// Compares against a packed version number. Only payloads from that version upward
			// carry a severity code.
			if (FCVersion >= 0x03000300 )
			{
				resultText = Translate("_Result").ToUpper();
				// In those payloads the last counted byte is the severity code, not a character,
				// so it is cut from the warning text and read on its own.
				warningText = sText.Substring(0, sText.Length - 1);
				severity = data[index];
				// Codes 2 to 6 pick the result wording. Any other code leaves the translated
				// "RESULT" heading on its own.
				switch (data[index])
				{
					case 2:
						resultText = resultText + " " + Translate("_Pass").ToUpper(); break;
					case 3:
						resultText = "CONDITIONAL PASS"; break;
					case 4:
						resultText = resultText + " " + Translate("_Fail").ToUpper(); break;
					case 5:
						resultText = resultText + " " + "Dangerous".ToUpper(); break;
					case 6:
						resultText = "REFUSAL"; break;
				}
			}
			else
			{
				resultText = "";
				severity = 0;
			}



		}

		public async Task ReceiveLanes(byte[] data)
		{
			await ReceiveDataInTelroZa<Lane>(new FieldValueExtractor(data, 4, false));
		}

		public async Task ReceiveTargetSpeed(byte[] data)
		{
			await ReceiveDataInTelroZa<Target>(new FieldValueExtractor(data, 4, false));
		}

		public async Task ReceiveHeadlightData(byte[] data)
		{
			await ReceiveDataInTelroZa<LightRecord>(new FieldValueExtractor(data, 4, true));
		}

		public async Task ReceiveZones(byte[] data)
		{
			await ReceiveDataInTelroZa<Zone>(new FieldValueExtractor(data, 4, false));
		}

		/// <summary>
		/// Clears both caller lists, then fills them from the Visual rows with either of the two
		/// predefined field IDs. TableList gets one entry per row, so the same ID can appear more
		/// than once.
		/// </summary>
		public async Task SetPredefinedListsAsync(List<PredefinedVehicleFields> PredefinedVehicle6569, List<int> TableList)
		{
			// save lists from 6569 as vehicle list and attach to reading...
			PredefinedVehicle6569.Clear();
			TableList.Clear();
			List<PredefinedVehicleFields> listFT = await connectionVisual.Table<PredefinedVehicleFields>().Where(pd => pd.PREDEFINEDFIELDID == 69 || pd.PREDEFINEDFIELDID == 65).ToListAsync();
			foreach (var field in listFT)
			{
				// copy field to this list
				PredefinedVehicle6569.Add(field);
				// create a list of TABLEIDs
				TableList.Add(field.PREDEFINEDFIELDID);
			}
		}

		// if demomode is true, make force connectionTelroza to new database. otherwise switch it back to the original.
		public async Task SwitchDatabase(bool demoMode)
		{
			if (demoMode)
			{
				if (connectionTelroZaDemo == null)
				{
					// The demo TelroZa database is copied from the live file on first use only.
					// Later switches reuse the existing demo file and its contents.
					bool hasdb = await storageService.FileExists(TelroZaDBNameDemo);
					if (!hasdb)
					{
						await storageService.CopyLiveDatabase(TelroZaDBName, TelroZaDBNameDemo);
					}
					var dbPath = await storageService.GetPathForFileAsync(TelroZaDBNameDemo);
					connectionTelroZaDemo = new BMSQLiteAsyncConnection(dbPath);
				}
				// From here on every TelroZa query uses the demo file until demo mode is turned
				// off.
				ConnectionTelroZa = connectionTelroZaDemo;

				// The Visual demo connection opens the demo path directly, with no copy from the
				// live Visual file.
				if (connectionVisualDemo == null)
				{
					var dbPath = await storageService.GetPathForFileAsync(VisualDBNameDemo);
					connectionVisualDemo = new BMSQLiteAsyncConnection(dbPath);

				}
				// connectionLog is left unchanged in demo mode, so demo packets still go to the
				// current Log connection.
				connectionVisual = connectionVisualDemo;

			}
			else
			{
				// Restores all three start-up connections. The demo connections stay open for the
				// next switch.
				ConnectionTelroZa = connectionTelroZaLive;
				connectionVisual = connectionVisualLive;
				connectionLog = connectionLogLive;
			}
		}

		public async Task UpdateClasses(byte[] data)
		{
			// Vehicle class payloads are read from offset 1, unlike most payloads, which start at
			// offset 4.
			await ReceiveDataInTelroZa<VehicleClass>(new FieldValueExtractor(data, 1, false));
		}

		public async Task UpdateUsers(byte[] data)
		{
			// User payloads are read from offset 2.
			await ReceiveDataInTelroZa<Operator>(new FieldValueExtractor(data, 2, false));
		}

		public async Task UpdateUsers(IEnumerable<Operator> list)
		{
			await this.TelroZaInsertOrReplaceAsync<Operator>(list);
		}


		#endregion

		#region Private methods

		/// <summary>
		/// Widens each byte to one char with code 0 to 255. No text encoding is applied.
		/// </summary>
		protected string ByteArrayToString(byte[] data, int index, int count)
		{
			StringBuilder builder = new StringBuilder(count);
			for (int i = index; i < index + count; i++)
			{
				builder.Append((char)data[i]);
			}

			return builder.ToString();
		}

		private static void CreateTablesLog(SQLiteConnection connectionSync)
		{
			CreateTablesFromList(connectionSync, GetLogTypes());
		}
		private static void CreateTablesTelroZa(SQLiteConnection connectionSync)
		{
			CreateTablesFromList(connectionSync, GetTelroZaTypes());
		}

		/// <summary>
		/// Calls sqlite-net CreateTable for each type. It creates missing tables and adds missing
		/// columns, so it can run again on an existing file.
		/// </summary>
		private static void CreateTablesFromList(SQLiteConnection connectionSync, List<Type> tableTypes)
		{
			foreach (Type tableType in tableTypes)
			{
				connectionSync.CreateTable(tableType);
			}
		}

		private static void CreateTablesVisual(SQLiteConnection connectionSync)
		{
			CreateTablesFromList(connectionSync, GetVisualTypes());
		}

		// OBD
		private static void CreateTablesOBD(SQLiteConnection connectionSync)
		{
			CreateTablesFromList(connectionSync, GetOBDTypes());
		}

		/// <summary>
		/// Defines the TelroZa schema. A type added here gets its table on the next
		/// version-triggered rebuild or when a new file is created.
		/// </summary>
		private static List<Type> GetTelroZaTypes()
		{
			return new List<Type> 
			{ 
				typeof(Equipment), 
				typeof(EquipmentType), 
				typeof(Gas),
				typeof(Lane), 
				typeof(LightRecord), 
				typeof(Noise), 
				typeof(Operator), 
				typeof(Queue), 
				typeof(SmokeItem), 
				typeof(Target), 
				typeof(VehicleClass), 
				typeof(VisualInspectionFault), 
				typeof(VisualInspectionField), 
				typeof(Zone),
				typeof(DatabaseInfo),
				typeof(CommandLog),
				typeof(CommLogEntry),
				typeof(IDGenerator),
				typeof(Photo),
				typeof(RecordSession),
				typeof(RecordedData),
				typeof(UserDefinedPrintReportField)
			};
		}

		private static List<Type> GetLogTypes()
		{
			return new List<Type> 
			{ 
				  typeof(DatabaseInfo), 
				  typeof(ApplicationLog),
				  typeof(DemoCommPacket)
			};
		}

		/// <summary>
		/// DeleteVisualDBContent starts from this list and removes DatabaseInfo. Every other Visual
		/// table added here is therefore emptied by GetData too.
		/// </summary>
		private static List<Type> GetVisualTypes()
		{
			return new List<Type> 
			{
				typeof(BM_System), 
				typeof(ChoiceGroup), 
				typeof(ChoiceItem), 
				typeof(CLASSGROUP), 
				typeof(DataRef), 
				typeof(FaultItems), 
				typeof(FAULTS), 
				typeof(FieldTypes), 
				typeof(FieldTypeItems), 
				typeof(Location), 
				typeof(LocationItem), 
				typeof(PredefinedVehicleFields), 
				typeof(PredefinedCustomerFields), 
				typeof(PredefinedTestFields), 
				typeof(ProductsDef), 
				typeof(REASON), 
				typeof(SubProductsDef), 
				typeof(TESTGROUP), 
				typeof(TESTITEM), 
				typeof(TestMeasurement), 
				typeof(TestTemplate),
                typeof(DatabaseInfo)
				
			};
		}

		// OBD
		private static List<Type> GetOBDTypes()
		{
			return new List<Type>
			{
				typeof(DatabaseInfo),
				typeof(DTCModel)
			};
		}

		/// <summary>
		/// Insert-or-replace keyed by DatabaseInfo's primary key.
		/// </summary>
		private async Task AddDataBaseInfoAsync(DatabaseInfo item, SQLiteAsyncConnection connection)
		{
			await connection.InsertOrReplaceAsync(item);
		}

		/// <summary>
		/// Creates an INSERT INTO {TableName} headerstring
		/// </summary>
		private string CreateInsertQuery(string tablename, List<string> NameList)
		{
			// Builds the column header for GetData's batches. For example, table FAULTS with
			// columns A and B gives INSERT INTO "FAULTS"("A","B").
			StringBuilder dataQuery = new StringBuilder();

			// Create query
			dataQuery.Length = 0;
			dataQuery.Append("INSERT INTO ".ToString() + QuoteIdentifier(tablename) + "(");
			foreach (string item in NameList)
			{
				dataQuery.Append(QuoteIdentifier(item.ToString()) + ",");
			}
			// Removes the trailing comma after the last column before the closing parenthesis.
			dataQuery = dataQuery.Remove(dataQuery.Length - 1, 1);
			dataQuery.Append(")");

			return dataQuery.ToString();
		}

		/// <summary>
		/// Wraps a name in double quotes and doubles any quote inside it, so my"col becomes
		/// "my""col". A null name becomes "".
		/// </summary>
		private static string QuoteIdentifier(string identifier)
		{
			return "\"" + (identifier ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Uses reflection because the table types are only known at run time. GetDeclaredMethod
		/// finds DeleteAllAsync only when it is declared directly on BMSQLiteAsyncConnection.
		/// </summary>
		private async Task DeleteVisualDBContent()
		{
			TypeInfo type = typeof(BMSQLiteAsyncConnection).GetTypeInfo();
			var mtdInfo = type.GetDeclaredMethod("DeleteAllAsync");
			List<Type> types = GetVisualTypes();
			types.Remove(typeof(DatabaseInfo));
			var param = new object[] { };
			foreach (Type t in types)
			{
				// Empties each table one after another on the current Visual connection, which is
				// the demo file when demo mode is active.
				await (Task)mtdInfo.MakeGenericMethod(t).Invoke(connectionVisual, param);
			}
		}

		// One of two methods for retrieving info from the Database_Info table
		private DatabaseInfo GetDataBaseInfoAsync(SQLiteConnection connection)
		{
			// Returns null when the table is empty or the query throws, which InitializeDatabase
			// treats like an outdated version.
			DatabaseInfo dataBaseInfo = null;

			try
			{
				if (connection.Table<DatabaseInfo>().Any())
				{
					dataBaseInfo = connection.Table<DatabaseInfo>().ElementAt(0);
				}
			}
			catch (Exception) { }

			return dataBaseInfo;
		}

		// The other one For retrieving info from the Database_Info table
		private async Task<DatabaseInfo> GetDataBaseInfoAsync(SQLiteAsyncConnection connection)
		{
			// Async counterpart to the synchronous read above. It returns null when the table is
			// empty.
			return await connection.Table<DatabaseInfo>().FirstOrDefaultAsync();
		}

		/// <summary>
		/// Opens a file and makes sure its schema matches the given version. A new file gets its
		/// tables and a version record. An existing file with a missing or different version gets
		/// its tables created again, and for files other than Visual its demo file is handled too.
		/// </summary>
		private async Task<BMSQLiteAsyncConnection> InitializeDatabase(string filename, string version, CreateTables createTables)
		{
			BMSQLiteAsyncConnection connection = null;
			string fullFilename = "";

			// A new file is created, given its tables on a short-lived synchronous connection, and
			// then opened async for the version insert. An error here is swallowed and the method
			// returns null.
			if (!await storageService.FileExists(filename))
			{
				try
				{
					fullFilename = await storageService.CreateOrReplaceFileAsync(filename);
					var connectionSync = new SQLiteConnection(fullFilename);
					createTables(connectionSync);
					connectionSync.Close();

					connection = new BMSQLiteAsyncConnection(fullFilename);

					DatabaseInfo dbInsert = new DatabaseInfo { Version = version };

					await this.AddDataBaseInfoAsync(dbInsert, connection);
				}
				catch (Exception)
				{
				}
			}
			else
			{
				// The async connection is opened first and is the one returned. The synchronous
				// connection only reads the version.
				fullFilename = await storageService.GetPathForFileAsync(filename);
				connection = new BMSQLiteAsyncConnection(fullFilename);

				DatabaseInfo databaseInfo = null;

				SQLiteConnection connectionSync = null;
				try
				{
					connectionSync = new SQLiteConnection(fullFilename);
					databaseInfo = this.GetDataBaseInfoAsync(connectionSync);
				}
				catch (Exception)
				{
					databaseInfo = null;
				}

				// A missing version record counts the same as a mismatch, so a file without
				// DatabaseInfo is rebuilt.
				if (databaseInfo == null ||
					 databaseInfo.Version != version)
				{
					// Goes through each DatabaseMode value. The Visual file stops at Demo, so only
					// its live file is rebuilt here.
					foreach (DatabaseMode mode in Enum.GetValues(typeof(DatabaseMode)))
					{
						if (mode == DatabaseMode.Demo && filename == VisualDBName)
							break;

						var newfilename = (mode == DatabaseMode.Live ? filename : StringLib.AppendToFilename(filename, "Demo"));

						var fileFullname = (mode == DatabaseMode.Live ? fullFilename : StringLib.AppendToFilename(fullFilename, "Demo"));

						// Closes the version-reading connection before the file is reopened for
						// table creation.
						connectionSync?.Close();
						var connectionSync2 = new SQLiteConnection(fileFullname);
						try
						{
							// If creating tables on the existing file fails, the file is replaced
							// by an empty one and the tables are created from scratch, which loses
							// its data.
							createTables(connectionSync2);
						}
						catch
						{
							connectionSync2.Close();
							await storageService.CreateOrReplaceFileAsync(newfilename);
							connectionSync2 = new SQLiteConnection(fileFullname);
							createTables(connectionSync2);
						}

						connectionSync2.Close();

						DatabaseInfo dbInsert = new DatabaseInfo { Version = version };

						// The new version record is written through the returned connection on
						// each pass of the loop.
						await this.AddDataBaseInfoAsync(dbInsert, connection);
					}
				}
			}
			return connection;
		}

		/// <summary>
		/// Same as ReceiveDataInTelroZa but without taking the TelroZa lock.
		/// </summary>
		private async Task ReceiveData2<T>(FieldValueExtractor oExtractor) where T : ITransferable, new()
		{
			await this.ReceiveDataIntoDB<T>(ConnectionTelroZa, oExtractor);
		}

		/// <summary>
		/// Holding the TelroZa lock keeps a table replacement from overlapping fault writes that
		/// take the same lock.
		/// </summary>
		private async Task ReceiveDataInTelroZa<T>(FieldValueExtractor oExtractor) where T : ITransferable, new()
		{
			using (await alockTelroza.LockAsync())
			{
				await this.ReceiveDataIntoDB<T>(ConnectionTelroZa, oExtractor);
			}
		}


		/// <summary>
		/// Removes the old rows, then loads every record from the extractor into new T objects and
		/// inserts them. Fault data removes only the rows of its template, while every other type
		/// replaces its whole table.
		/// </summary>
		private async Task ReceiveDataIntoDB<T>(BMSQLiteAsyncConnection db, FieldValueExtractor oExtractor) where T : ITransferable, new()
		{
			// The fault extractor carries a template GUID, and faults stored under that template
			// are deleted row by row.
			if (oExtractor is FaultFieldValueExtractor)
			{
				string templateguid = (oExtractor as FaultFieldValueExtractor).GetGlobalValue(FaultFieldValueExtractor.TEMPLATEGUID_PROPERTY).ToString();
				var allfaults = await ConnectionTelroZa.Table<VisualInspectionFault>().Where(x => x.TemplateGuid.Equals(templateguid)).ToListAsync();
				foreach (var faultitem in allfaults)
				{
					await db.DeleteAsync(faultitem);
				}

				string commandText = string.Format("DELETE FROM TEMPFAULT WHERE GUID = ?", (oExtractor as FaultFieldValueExtractor).GetGlobalValue(FaultFieldValueExtractor.TEMPLATEGUID_PROPERTY));
				await ConnectionTelroZa.ExecuteAsync(commandText, new object[] { });
			}
			else
			{

				// Clears the whole table, so the received payload becomes its complete content.
				await db.DeleteAllAsync<T>();
			}

			List<T> objectsToInsert = new List<T>();
			// All records are decoded before any insert, so a decoding error stops the method
			// after the old rows were deleted but before anything new is written.
			while (oExtractor.NewRecord())
			{
				T oObject = new T();
				oObject.Load(oExtractor);
				objectsToInsert.Add(oObject);
			}

			int cnt = 0;
			try
			{
				// Inserts everything in one transaction. If that fails, the transaction is rolled
				// back and the fallback below inserts the rows one at a time.
				cnt = await db.InsertAllAsync(objectsToInsert, true);
			}
			catch (Exception)
			{
				// Each row is tried on its own, and rows that fail are skipped, so one bad record
				// does not block the rest.
				for (int i = 0; i < objectsToInsert.Count; i++)
				{
					try
					{
						await db.InsertAsync(objectsToInsert[i]);
						cnt++;
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Visual counterpart of ReceiveDataInTelroZa, under the Visual lock.
		/// </summary>
		private async Task ReceiveDataInVisual<T>(FieldValueExtractor oExtractor) where T : ITransferable, new()
		{
			using (await alockVisual.LockAsync())
			{
				await this.ReceiveDataIntoDB<T>(connectionVisual, oExtractor);
			}
		}

		/// <summary>
		/// Sets the values for the query and puts the values into a byte-array
		/// Returns the Datatype (A,M,I,V)
		/// </summary>
		private void SetValuesForQuery(string tablename, byte[] data, ref int i, ref int count, ref List<string> valueData, ref StringBuilder dataType, ref List<int> valuePointer,ref List<string>nameList)
		{
			// The parser alternates between reading a column name and reading that column's value.
			// It starts by reading a name.
			bool name = false;

			StringBuilder stringBuilder = new StringBuilder();

			// Skips the table name, whose length the caller stored in count.
			i = i + count;

			while (i < data.Length)
			{
				if (name == true)
				{
					// Package-Indicator or Columnname PI = 0 | CL = other length

					count = (data[i] << 8) + data[i + 1];

					// In the value state, a two-byte big-endian length and a one-byte type code
					// come before the data. For example, 0x00 0x03 'V' x y z gives count 3 and
					// type V, with the data starting at x.
					i += 2;
					// datatype of column
					dataType.Append((char)data[i]);
					i++;
					name = false;

					// save the pointer for datastart
					valuePointer.Add(i);

					// Column is a value
					if (data[i - 1] == (byte)'V')
					{
						// Only V columns are copied out as strings here. The other types are read
						// later from the buffer at the saved offset.
						valueData.Add(ByteArrayToString(data, i, count));
					}

					// Moves past the value data to the next name.
					i = i + count;
				}
				else
				{
					name = true;

					// In the name state, the first byte is the name length and the name text
					// follows it.
					count = data[i];
					i++;
					// Looks at the two bytes right after the name. When both are zero, the entry
					// is skipped and no column is recorded.
					if (((data[i + count]) << 8) + (data[i + count + 1]) != 0)
					{
						// When the byte after the name is either of these two marker values, the
						// name is not recorded. The parser stays in the name state and moves one
						// byte further than the name.
						if (data[i + count] == 0x42 || data[i + count] == 0x20)
						{
							//CHAR_VALUE - last layout value
							name = false;

							i++;

						}
						else
						{
							stringBuilder.Length = 0;

							stringBuilder.Append(ByteArrayToString(data, i, count));

							// A recorded name becomes a column of the INSERT, and the following
							// value state supplies its type and data.
							nameList.Add(stringBuilder.ToString());
						}
						i = i + count;
					}
					else
					{
						// Skips the name, the two zero bytes and one further byte, then reads
						// another name.
						i = i + count + 3;
						name = false;
					}
				}
			}
		}


		// OBD
		public async Task<Target> GetTargetSpeedAsync(int testno)
		{
			// Returns the target whose No matches, or null when there is none.
			return await ConnectionTelroZa.Table<Target>().Where(x => x.No == testno).FirstOrDefaultAsync();
		}

		// OBD
		public async Task<IEnumerable<Target>> GetTargetsSpeedsAsync()
		{
			try
			{
				return await ConnectionTelroZa.Table<Target>().OrderBy(t => t.No).ToListAsync();
			}
			catch
			{
				return null;
			}
		}

		public async Task<IEnumerable<FieldTypeItems>> GetFieldtypeItems()
		{
			try
			{
				return await connectionVisual.Table<FieldTypeItems>().OrderBy(t => t.DESCRIPTION).ToListAsync();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Counts the tables in the live TelroZa file through sqlite_master.
		/// </summary>
		public async Task<int> TableCount()
		{
			int tablecount = -1;
			try
			{
				// This always counts tables in the live TelroZa file, even in demo mode. It
				// returns -1 on a SQLite error.
				tablecount = await this.connectionTelroZaLive.ExecuteScalarAsync<int>("select count(*) from sqlite_master where type='table'");
			}
			catch (SQLiteException) { }
			return tablecount;
		}

		/// <summary>
		/// The recursive flag makes sqlite-net extensions also insert the related child objects.
		/// </summary>
		public async Task InsertAllAsync<T>(IEnumerable<T> elements)
		{
			await ConnectionTelroZa.InsertAllWithChildrenAsync(elements, true);
		}

		public async Task InsertAsync<T>(T element)
		{
			await ConnectionTelroZa.InsertWithChildrenAsync(element, true);
		}

		/// <summary>
		/// Loads the session and, recursively, its related child records. A missing Id is reported
		/// by the extension library, not turned into null here.
		/// </summary>
		public async Task<RecordSession> GetRecordSession(int Id)
		{
			return await ConnectionTelroZa.GetWithChildrenAsync<RecordSession>(Id, true);
		}

		public async Task GetRecordSessionChildren(RecordSession session)
		{
			await ConnectionTelroZa.GetChildrenAsync(session, true);
		}

		public async Task<IEnumerable<RecordSession>> GetAllRecordSessions()
		{
			return await ConnectionTelroZa.Table<RecordSession>().OrderBy(i => i.StartTime).ToListAsync();
		}

		/// <summary>
		/// The recursive flag makes the delete cascade to related children as configured in the
		/// model.
		/// </summary>
		public async Task DeleteAsync<T>(T obj)
		{
			await ConnectionTelroZa.DeleteAsync(obj, true);
		}

		public async Task UpdateAsync<T>(T obj)
		{
			await ConnectionTelroZa.UpdateAsync(obj);
		}

		public async Task<string> GetSubProductName(string guid)
		{
			return (await connectionVisual.Table<SubProductsDef>().Where(x => x.GUIDSUBPRODUCT == guid).FirstOrDefaultAsync())?.NAME;
		}

		/// <summary>
		/// Any connection type other than TelroZa returns a query on the current Visual connection.
		/// </summary>
		public AsyncTableQuery<T> Table<T>(BMConnectionTypes connectionType = BMConnectionTypes.TelroZa) where T : new()
		{
			if (connectionType == BMConnectionTypes.TelroZa)
			{
				return ConnectionTelroZa.Table<T>();
			}
			return connectionVisual.Table<T>();
		}

		// OBD
		public async Task<DTCModel> GetDTCModelAsync(string dtcCode)
		{
			await connectionObd.Table<DTCModel>().ToListAsync();

			return await connectionObd.Table<DTCModel>().Where(dtc => dtc.Code == dtcCode).FirstOrDefaultAsync();
		}

		#endregion

		/// <summary>
		/// Sorts records by the position of their ID in a given list. For example, with template
		/// [7, 3, 9], records with IDs 3, 9 and 7 sort as 7, 3, 9. IDs that are not in the list get
		/// index -1 and sort first.
		/// </summary>
		public class TemplateComparer : IComparer<IIDTable>
		{
			private List<int> template;

			public TemplateComparer(List<int> template)
			{
				this.template = template;
			}

			public int Compare(IIDTable id1, IIDTable id2)
			{
				// IndexOf is called for each comparison, so sorting n records scans the template
				// list on every compare.
				if (template.IndexOf(id1.ID) > template.IndexOf(id2.ID))
				{
					return 1;
				}
				if (template.IndexOf(id1.ID) < template.IndexOf(id2.ID))
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}


	}
}
