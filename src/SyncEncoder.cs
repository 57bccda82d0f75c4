/*
 * Compares the custom and ELBETO keys recorded in the database with those stored on the SAM of the
 * encoder named by the reader, then applies the differences. Analyze reads both sides and fills
 * the private lists of keys to upload, delete and add. Synchronize works through those lists and
 * raises a progress event per item. The lists are shared state: they stay null until Analyze runs
 * and are rebuilt on each call. Synchronize calls Analyze itself if no successful analysis has
 * happened yet.
 */
using ELBETO.UniversalProgrammer.Base;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using ElbetoGlobal.Smartcard.Reader.Artemis.Applications.DataMapper;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ELBETO.UniversalProgrammer.Core
{
	public class SyncEncoder
	{
		private string _readerName;
		/// <summary>
		/// All custom keys from the database as of the last Analyze, for any engine.
		/// </summary>
		private IList<ICustomKey> _dbCustomKeys;
		/// <summary>
		/// Copies of database custom keys that are absent from the encoder but hold an encrypted
		/// value, bound to this encoder's engine id and marked as loaded.
		/// </summary>
		private IList<ICustomKey> _dbEncryptedKeysToImport;
		/// <summary>
		/// Database custom keys that are absent from the encoder, have no encrypted value and
		/// belong to this encoder's engine id.
		/// </summary>
		private IList<ICustomKey> _dbCustomKeysToDelete;
		private IList<IKnownKey> _dbElbetoKeys;
		private List<IKnownKey> _dbElbetoKeysToDelete;
		private List<ICustomKey> _encoderCustomKeys;
		/// <summary>
		/// Keys found on the encoder with no database record of the same OID and engine id.
		/// </summary>
		private List<ICustomKey> _encoderCustomKeysToAdd;
		private List<string> _encoderElbetoKeyOids;
		/// <summary>
		/// OIDs of seed-derived keys; Synchronize checks this list to choose the last argument of
		/// the upload call.
		/// </summary>
		private IList<string> _dbCustomSeedKeyOids;

		/// <summary>
		/// Raised by Analyze in this order as it progresses.
		/// </summary>
		public enum AnalyzingStage
		{
			ScanDbCustomKeys,
			ScanDbElbetoKeys,
			ReadEncoderCustomKeys,
			ReadEncoderElbetoKeys,
			DiffingCustomKeys,
			DiffingElbetoKeys,
			Complete
		}

		public enum SynchronizingStage
		{
			RemovingCustomKeys,
			ImportingCustomKeysToEncoder,
			AddingCustomKeysToDb,
			RemovingElbetoKeys,
			Complete
		}

		public event EventHandler<AnalyzingStageChangedEventArgs> AnalyzingStageChangedEvent;
		public class AnalyzingStageChangedEventArgs : EventArgs
		{
			public AnalyzingStage Stage { get; set; }
			public AnalyzingStageChangedEventArgs(AnalyzingStage stage)
			{
				this.Stage = stage;
			}
		}

		public event EventHandler<SynchronizingEventArgs> SynchronizingEvent;
		public class SynchronizingEventArgs : EventArgs
		{
			public SynchronizingStage Stage { get; set; }
			public int ItemNumber { get; set; }
			public int TotalItems { get; set; }
			public SynchronizingEventArgs(SynchronizingStage stage, int item, int totalItems)
			{
				Stage = stage;
				ItemNumber = item;
				TotalItems = totalItems;
			}
		}

		/// <summary>
		/// Set only when Analyze reaches its end, and Synchronize relies on it to skip a second
		/// analysis.
		/// </summary>
		public bool Analyzed { get { return _analyzed; } }
		private bool _analyzed = false;

		/// <summary>
		/// These expose the lists built by Analyze and are null before its first call.
		/// </summary>
		public IList<ICustomKey> EncoderCustomToUpload { get { return _dbEncryptedKeysToImport; } }
		public IList<ICustomKey> DatabaseCustomToDelete { get { return _dbCustomKeysToDelete; } }
		public IList<IKnownKey> DatabaseElbetoToDelete { get { return _dbElbetoKeysToDelete; } }
		public List<ICustomKey> EncoderCustomToAddToDb { get { return _encoderCustomKeysToAdd; } }

		public SyncEncoder(string readerName)
		{
			_readerName = readerName;
		}

		public bool Analyze(IKeyManager keyManager)
		{
			try
			{
				OnAnalyzingStageChangedEvent(AnalyzingStage.ScanDbCustomKeys);

				// Every list is recreated here, so repeated calls never mix results from earlier
				// runs.
				_dbCustomKeysToDelete = new List<ICustomKey>();
				_dbEncryptedKeysToImport = new List<ICustomKey>();
				_dbElbetoKeysToDelete = new List<IKnownKey>();
				_encoderCustomKeys = new List<ICustomKey>();
				_encoderCustomKeysToAdd = new List<ICustomKey>();
				_dbCustomSeedKeyOids = new List<string>(); 

				OnAnalyzingStageChangedEvent(AnalyzingStage.ScanDbElbetoKeys);
				// The dispatcher and SAM are disposed when these blocks exit, including on an
				// exception.
				using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(_readerName))
				{
					using (ArtemisSam sam = dispatcher.GetArtemisSam())
					{
						// The engine id is used both to query the database and to match keys. A
						// SAM of another type makes the cast throw, and Analyze then returns
						// false.
						string engineId = ((SamWithSnmpSupport)sam).ChipSpecificEngineId;

						// One counter feeds both loops, so seed labels keep numbering across them,
						// such as SeedToKey_1 then SeedToKey_2.
						var autoDescriptionCount = 1;
						_dbCustomKeys = keyManager.GetCustomKeys();
						_dbElbetoKeys = keyManager.ListAllKnownKeys(engineId);

						ElbetoGlobal.Smartcard.Reader.Artemis.Configuration.ConfigurationManager confMan =
							SamAuthentication.CurrentSam.GetAuthConfigurationManager(sam);

						// Get Custom Keys
						OnAnalyzingStageChangedEvent(AnalyzingStage.ReadEncoderCustomKeys);
						confMan.ConfigurationMode = ConfigurationMode.Unprotected;
						foreach (string oid in confMan.EnumerateOIDs("03010709"))
						{
							// An OID already collected is skipped so each one is taken once.
							bool alreadyGot = false;
							foreach (ICustomKey key in _encoderCustomKeys)
							{
								if (key.OID == oid)
								{
									alreadyGot = true;
									break;
								}
							}

							if (!alreadyGot)
							{
								var encoderCustomKey = keyManager.CreateCustomKey();
								encoderCustomKey.EngineID = engineId;
								encoderCustomKey.OID = oid;

								// OIDs under the seed prefix get a numbered label and are recorded
								// as seed keys. Other OIDs take their description from the
								// configuration manager, or "CustomKey_" plus the OID when that
								// call throws.
								if (oid.StartsWith("2B0601040181E43801010201038522"))
								{
									encoderCustomKey.Label = String.Concat(Properties.Resources.SeedToKey, "_", autoDescriptionCount++);
									_dbCustomSeedKeyOids.Add(encoderCustomKey.OID);
								}
								else
								{
									try { encoderCustomKey.Label = confMan.GetKeyDescription(oid); }
									catch { encoderCustomKey.Label = "CustomKey_" + oid; }
								}

								// The key length is read from the SAM's store entry for the OID.
								encoderCustomKey.KeyLength = (int)sam.GetStoreEntryInfo(oid).LengthOfValue;
								_encoderCustomKeys.Add(encoderCustomKey);
							}
						}

						// don't forget about MGK to Diversifed seed
						foreach (string oid in confMan.EnumerateOIDs("2B0601040181E43801010201038522"))
						{
							var encoderCustomKey = keyManager.CreateCustomKey();
							encoderCustomKey.EngineID = engineId;
							encoderCustomKey.OID = oid;
							encoderCustomKey.Label = String.Concat(Properties.Resources.SeedToKey, "_", autoDescriptionCount++);
							encoderCustomKey.KeyLength = (int)sam.GetStoreEntryInfo(oid).LengthOfValue;
							_encoderCustomKeys.Add(encoderCustomKey);

							_dbCustomSeedKeyOids.Add(encoderCustomKey.OID);
						}
						
						// Get Elbeto Keys
						OnAnalyzingStageChangedEvent(AnalyzingStage.ReadEncoderElbetoKeys);
						// Every OID under this prefix counts as an ELBETO key present on the
						// encoder.
						_encoderElbetoKeyOids = confMan.EnumerateOIDs("2B0601040181E43801010201");

						OnAnalyzingStageChangedEvent(AnalyzingStage.DiffingCustomKeys);

						//Look for what Elbeto has added, or what has already been sent to card. (Encrypted Custom Keys)
						foreach (ICustomKey key in _dbCustomKeys)
						{
							// Here a database key counts as present if any encoder key has its
							// OID, whatever the engine id.
							bool keyAlreadyExists = false;
							foreach (ICustomKey enckey in _encoderCustomKeys)
							{
								if (enckey.OID == key.OID)
								{
									keyAlreadyExists = true;
									break;
								}
							}

							if (!keyAlreadyExists)
							{
								// With an encrypted value, the key is queued for upload as a copy
								// bound to this engine. Without one, it is deleted only when it
								// belongs to this engine, so records of other encoders stay.
								if (!String.IsNullOrEmpty(key.EncryptedKey))
								{
									var newKey = keyManager.CreateCustomKey();
									newKey.OID = key.OID;
									newKey.Label = key.Label;
									newKey.KeyLength = key.KeyLength;
									newKey.EncryptedKey = key.EncryptedKey;
									newKey.EngineID = engineId;
									newKey.KeyLoaded = true;

									_dbEncryptedKeysToImport.Add(newKey);
								}
								else if (key.EngineID == engineId)
								{
									_dbCustomKeysToDelete.Add(key);
								}
							}
						}


						//Look for what has been added to Encoder (Unencrypted Custom Keys (passback provisioning)).
						foreach (ICustomKey key in _encoderCustomKeys)
						{
							bool keyAlreadyExists = false;
							foreach (ICustomKey dbKey in _dbCustomKeys)
							{
								// This match needs both OID and engine id, so a database record
								// for the same OID on another engine does not hide the encoder's
								// key.
								if (key.OID == dbKey.OID && key.EngineID == dbKey.EngineID)
								{
									keyAlreadyExists = true;
									break;
								}
							}

							if (!keyAlreadyExists)
								_encoderCustomKeysToAdd.Add(key);
						}


						OnAnalyzingStageChangedEvent(AnalyzingStage.DiffingElbetoKeys);

						// OIDs used by this engine's key sets for the configuration card
						// identifier.
						List<string> keySetOids = keyManager.FindOidsAcrossAllKeySets(engineId, KeyIdentifier.ConfigCard.ToString());

						//Look for what has been deleted from Encoder
						foreach (IKnownKey dbKey in _dbElbetoKeys)
						{
							// A ELBETO key is removed from the database only if it is missing from
							// both the encoder and the key sets.
							if (!_encoderElbetoKeyOids.Contains(dbKey.OID) && !keySetOids.Contains(dbKey.OID))
								_dbElbetoKeysToDelete.Add(dbKey);
						}
						
						OnAnalyzingStageChangedEvent(AnalyzingStage.Complete);

						_analyzed = true;
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				// On failure the lists may be partly filled and false is returned.
				Logging.Instance.LogEvent(this, TraceEventType.Error, "Error Analyzing the Encoder and Database Keys.");
				Logging.Instance.LogException(this, TraceEventType.Error, ex);
				return false;
			}
		}


		/// <summary>
		/// Runs Analyze first if needed, and returns false when that fails. Steps run in this order:
		/// upload, delete database custom keys, save encoder keys, delete ELBETO keys. The first
		/// exception returns false, and changes already made remain.
		/// </summary>
		public bool Synchronize(Control invokableControl, IDataManager dataManager)
		{
			try
			{
				// A failed analysis stops here with false before anything changes.
				if (!_analyzed && !Analyze(dataManager.KeyManager))
					return false;

				for (var i = 0; i < _dbEncryptedKeysToImport.Count; ++i)
				{
					// The item index is zero-based, so with three keys the events report 0, 1 and
					// 2 of 3.
					OnSynchronizingEvent(SynchronizingStage.ImportingCustomKeysToEncoder, i, _dbEncryptedKeysToImport.Count);
					var key = new Key()
					{
						EngineID = _dbEncryptedKeysToImport[i].EngineID,
						OID = _dbEncryptedKeysToImport[i].OID,
						KeyLabel = _dbEncryptedKeysToImport[i].Label,
						SnmpExportMessage = _dbEncryptedKeysToImport[i].EncryptedKey,
						KeyLength = _dbEncryptedKeysToImport[i].KeyLength
					};

					// The last argument is true for every key except seed-derived OIDs. Save runs
					// only when the upload reports success, and it writes the copy built in
					// Analyze with this engine id and KeyLoaded set.
					if (key.UploadEncryptedKeyToSam(invokableControl, dataManager, new EncoderInfo(_readerName), !_dbCustomSeedKeyOids.Contains(key.OID)))
					{
						// fix the db record to says we uploaded it
						_dbEncryptedKeysToImport[i].Save();
					}
				}

				for (var i = 0; i < _dbCustomKeysToDelete.Count; ++i)
				{
					OnSynchronizingEvent(SynchronizingStage.RemovingCustomKeys, i, _dbCustomKeysToDelete.Count);
					// Removes the database records that Analyze judged stale for this engine.
					_dbCustomKeysToDelete[i].Delete();
				}

				for (var i = 0; i < _encoderCustomKeysToAdd.Count; ++i)
				{
					OnSynchronizingEvent(SynchronizingStage.AddingCustomKeysToDb, i, _encoderCustomKeysToAdd.Count);
					// Stores keys found only on the encoder as new database records.
					_encoderCustomKeysToAdd[i].Save();
				}

				for (var i = 0; i < _dbElbetoKeysToDelete.Count; ++i)
				{
					OnSynchronizingEvent(SynchronizingStage.RemovingElbetoKeys, i, _dbElbetoKeysToDelete.Count);
					// Removes ELBETO keys found neither on the encoder nor in any key set.
					_dbElbetoKeysToDelete[i].DeleteElbetoKeyFromDatabase();
				}

				// Completion is reported as item 1 of 1.
				OnSynchronizingEvent(SynchronizingStage.Complete, 1, 1);
				return true;
			}
			catch (Exception ex)
			{
				Logging.Instance.LogEvent(this, TraceEventType.Error, "Error Synchronizing Databsae with Encoder.");
				Logging.Instance.LogException(this, TraceEventType.Error, ex);
				return false;
			}
		}

		#region EventHandlers
		/// <summary>
		/// Handlers are checked for null and called on the thread running Analyze or Synchronize.
		/// </summary>
		private void OnAnalyzingStageChangedEvent(AnalyzingStage Stage)
		{
			if (this.AnalyzingStageChangedEvent != null)
				this.AnalyzingStageChangedEvent(this, new AnalyzingStageChangedEventArgs(Stage));
		}

		private void OnSynchronizingEvent(SynchronizingStage Stage, int Item, int TotalItems)
		{
			if (this.SynchronizingEvent != null)
				this.SynchronizingEvent(this, new SynchronizingEventArgs(Stage, Item, TotalItems));
		}
		#endregion

	}
}
