/*
 * DbClient is a process-wide singleton that keeps one DbEntity in memory (settings, whitelist,
 * history and last on-demand results). It persists that entity as an encrypted JSON file plus a
 * backup copy. A machine-wide named mutex guards file access across processes, while _fileLock
 * serializes in-process access to the in-memory entity. Every mutating method changes the entity
 * under _fileLock and then calls Save. Getters read only the in-memory copy, and Update reloads it
 * from disk.
 */
using ElreRo.Common.CCDB;
using ElreRo.Common.Encryptors;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Common.Helpers;
using ElreRo.Common.SystemInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElreRo.Common.Database
{
    public class DbClient
    {
        /// <summary>
        /// Callback type that SaveSettings invokes after a stored change, subject to the Restart
        /// rule there.
        /// </summary>
        public delegate void SettingsChanged();

        private static DbClient _instance;
        private static readonly object _initLock = new object();

        /// <summary>
        /// Created lazily under _initLock, so the constructor, and with it the first file read,
        /// runs once per process.
        /// </summary>
        public static DbClient Instance
        {
            get
            {
                lock (_initLock)
                {
                    if (_instance == null)
                    {
                        _instance = new DbClient();
                    }

                    return _instance;
                }
            }
        }

        private string _dbFilePath = string.Empty;
        private string _backupFilePath = string.Empty;
        /// <summary>
        /// In-memory copy that all getters read. It is replaced wholesale by each read from disk.
        /// </summary>
        private DbEntity _dbEntity;
        private readonly object _fileLock = new object();

        private readonly object _writeToFileLock = new object();
        /// <summary>
        /// Only one callback is held; SetSettingsChangedAction replaces it rather than adding to
        /// it.
        /// </summary>
        private SettingsChanged SettingsChangedAction;
        /// <summary>
        /// The name is prefixed with "Global\" and built from the hardware id. Every process on the
        /// machine therefore opens the same mutex and takes turns on the files.
        /// </summary>
        private Mutex _mutex;

        private DbClient()
        {
            // Created unowned, so the constructor has to take it explicitly before reading.
            _mutex = new Mutex(false, "Global\\" + SystemData.GetHardwareId());
            try
            {
                _mutex.WaitOne();
                _dbFilePath = Constants.BasePath + "CcDb.db";
                _backupFilePath = Constants.BasePath + "CcDb2.db";
                // Retryer.Retry wraps the read, and its handler only reports the failure.
                Retryer.Retry(() => Read(), (ex) => { AppCenterHelper.TrackError(new ApplicationException("DbClient. Failed to read ")); });
                //cleanup real time paused after restart of service
                _dbEntity.Settings.RealTimePausedTill = null;
            }
            catch (Exception e)
            {
                // Errors are reported and not rethrown, so the singleton is still created.
                AppCenterHelper.TrackError("DbClient. Failed to read(constructor)", e);
            }
            finally
            {
                // Released in finally so that a failed read doesn't leave other processes blocked
                // on the files.
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// retry counts nested attempts. Public callers leave it at 0.
        /// </summary>
        private void Save(int retry = 0)
        {
            WriteToFiles(retry);
        }

        /// <summary>
        /// Encrypts the full entity, proves it decrypts back to a DbEntity, writes the primary
        /// file, reads it back, and only then copies it to the backup file. A failed check is retried
        /// up to three times.
        /// </summary>
        private void WriteToFiles(int retry)
        {
            try
            {
                // Held from encryption through the backup copy, so another process can't read or
                // write either file halfway through.
                _mutex.WaitOne();
                var encr = EncryptorHelper.Encrypt(_dbEntity.JsonSerialize());
                try
                {
                    // The result is discarded; only whether decryption and deserialization throw
                    // matters.
                    EncryptorHelper.Decrypt(encr).JsonDeserialize<DbEntity>();
                }
                catch (Exception e)
                {
                    AppCenterHelper.TrackError("DbClient.Save decrypt failed", e);
                    Task.Delay(100).Wait();
                    // The mutex is acquired again inside, and each nested call releases its own
                    // acquisition in its finally.
                    if (retry < 3) Save(retry + 1);
                    return;
                }

                System.IO.File.WriteAllText(_dbFilePath, encr);
                var readBack = ReadFromFile(_dbFilePath);
                // Ordinal string comparison, so any difference between the written file and the
                // encrypted text triggers a retry.
                if (!readBack.Equals(encr))
                {
                    AppCenterHelper.TrackError($"DbClient.Save {_dbEntity.Settings.AppStatus} saved string is not correct retry", new ApplicationException("dummy"));
                    Task.Delay(100).Wait();
                    // Once retries run out the method just returns, so callers get no signal. The
                    // in-memory entity keeps the change either way.
                    if (retry < 3) Save(retry + 1);
                    return;
                }

                // Copying only after both checks pass means the backup is only ever replaced by a
                // file that decrypted and read back correctly.
                System.IO.File.Copy(_dbFilePath, _backupFilePath, true);
            }
            catch (Exception e)
            {
                AppCenterHelper.TrackError("DbClient.Save can't save", e);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Tries the primary file, then the backup, then starts fresh. For example, with a corrupt
        /// primary and a good backup, the entity comes from the backup, and the primary is not
        /// rewritten until the next Save.
        /// </summary>
        private void Read()
        {
            _dbEntity = null;
            ReadFrom(_dbFilePath);
            if (_dbEntity != null)
            {
                return;
            }

            ReadFrom(_backupFilePath);
            if (_dbEntity != null)
            {
                return;
            }

            // The backup existing but not yielding an entity is reported. Both files are deleted
            // next either way.
            if (System.IO.File.Exists(_backupFilePath))
            {
                AppCenterHelper.TrackError(new ApplicationException("DbClient.Read file exist but can't be readed"));
            }

            // Reached only when both reads returned null. An IOException from ReadEntity
            // propagates out of Read before this point, leaving both files untouched.
            DeleteFileAndInitNewDb();
        }
        /// <summary>
        /// Assigns the result even when it is null, replacing whatever was loaded.
        /// </summary>
        private void ReadFrom(string path)
        {
            _dbEntity = ReadEntity(path);
        }

        /// <summary>
        /// Returns null for a missing, empty, undecryptable or blank-after-decryption file so the
        /// caller can fall back to the next copy. A file that can't be read throws, so it is not
        /// taken for an empty one and deleted.
        /// </summary>
        private DbEntity ReadEntity(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                FileLogger.Log(LogType.Error, $"DbClient.ReadEntity {path}  file not exist");
                return null;
            }

            string data = string.Empty;
            try
            {

                // When retries run out, the handler throws an IOException, which the matching
                // catch below rethrows out of ReadEntity.
                data = Retryer.Retry(() => ReadFromFile(path), ex => throw new System.IO.IOException($"DbClient.ReadEntity {path} can't be read", ex));
                if (string.IsNullOrEmpty(data))
                {
                    AppCenterHelper.TrackError($"DbClient.ReadEntity {path}  file exist but empty", new ApplicationException("dummy"));
                    return null;
                }

                var decryptedData = String.Empty;
                try
                {
                    decryptedData = EncryptorHelper.Decrypt(data);
                    if (string.IsNullOrEmpty(decryptedData))
                    {
                        AppCenterHelper.TrackError($"DbClient.ReadEntity {path}  file exist not empty, but empty after decryption", new ApplicationException("dummy"));
                        return null;
                    }
                }
                catch (Exception e)
                {
                    AppCenterHelper.TrackError($"DbClient.ReadEntity {path}  file exist not empty, but decryption failed", e);
                    return null;
                }

                // A deserialization error falls to the general catch and yields null, which sends
                // Read on to the backup.
                return decryptedData.JsonDeserialize<DbEntity>();
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (Exception e)
            {
                AppCenterHelper.TrackError($"DbClient.ReadEntity {path}  file exist but failed", e);
                return null;
            }
        }
        private string ReadFromFile(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        /// <summary>
        /// Deletes both files and starts an empty entity. The failure handler also creates a new
        /// entity, so _dbEntity is set either way. New files appear only on the next Save.
        /// </summary>
        private void DeleteFileAndInitNewDb()
        {
            Retryer.Retry(() =>
            {
                if (System.IO.File.Exists(_dbFilePath))
                {
                    System.IO.File.Delete(_dbFilePath);
                }

                if (System.IO.File.Exists(_backupFilePath))
                {
                    System.IO.File.Delete(_backupFilePath);
                }
                _dbEntity = new DbEntity();
            }, ex =>
            {
                _dbEntity = new DbEntity();
            });

        }
        /// <summary>
        /// Null or empty LastKeysUpdate, ARW, DCI, SDK and URL are filled from the stored settings,
        /// so callers may omit them. Nothing is saved when the result equals the stored settings,
        /// unless the stored valChanged flag forces a save. The caller's object becomes the stored
        /// settings by reference, and the method returns true only when it was stored.
        /// </summary>
        public bool SaveSettings(SettingsModel settingsData)
        {
            bool changed = false, storedRestart = false;
            lock (_fileLock)
            {
                changed = TryCatch.Exec(() =>
                {
                    settingsData.LastKeysUpdate = settingsData.LastKeysUpdate.HasValue ? settingsData.LastKeysUpdate : _dbEntity.Settings.LastKeysUpdate;
                    settingsData.ARW = string.IsNullOrEmpty(settingsData.ARW) ? _dbEntity.Settings.ARW : settingsData.ARW;
                    settingsData.DCI = string.IsNullOrEmpty(settingsData.DCI) ? _dbEntity.Settings.DCI : settingsData.DCI;
                    settingsData.SDK = string.IsNullOrEmpty(settingsData.SDK) ? _dbEntity.Settings.SDK : settingsData.SDK;
                    settingsData.URL = string.IsNullOrEmpty(settingsData.URL) ? _dbEntity.Settings.URL : settingsData.URL;

                    if (!_dbEntity.Settings.valChanged && _dbEntity.Settings.Equals(settingsData))
                    {
                        return false;
                    }
                    // Captured before replacement, because the callback rule below compares the
                    // old Restart value with the new one.
                    storedRestart = _dbEntity.Settings.Restart;
                    _dbEntity.Settings = settingsData;
                    Save();
                    // Cleared on the newly stored object after saving, so the next call goes back
                    // to the plain equality test.
                    _dbEntity.Settings.valChanged = false;
                    return true;
                },
               ex =>
               {
                   // An aborted thread is only logged to file; other errors are tracked. Both
                   // return false, so the callback is skipped.
                   var t = ex.GetType();
                   if (typeof(ThreadAbortException).IsAssignableFrom(t))
                   {
                       FileLogger.Log(LogType.Error, $"DbClient.SaveSettings aborted");
                       return false;
                   }
                   AppCenterHelper.TrackError("DbClient:SaveSettings Exception", ex);
                   return false;
               });

            }
            if (!changed)
            {
                return changed;
            }

            // Runs outside _fileLock. It is skipped only when the new settings ask for Restart and
            // the stored ones did not. For example, old false and new true skips the callback,
            // while old true and new true invokes it.
            if (!settingsData.Restart || storedRestart)
                SettingsChangedAction?.Invoke();

            return true;
        }

        public SettingsModel GetSettings()
        {
            lock (_fileLock)
            {
                // Returns the stored object itself, not a copy, so edits to it change the
                // in-memory settings without saving them.
                return TryCatch.Exec(() => { return _dbEntity.Settings; }, ex =>
                {
                    FileLogger.Log(LogType.Error, $"DbClient:GetSettings Exception:{ex}");
                    return new SettingsModel();
                });
            }
        }

        /// <summary>
        /// A null or empty set only writes a debug log and saves nothing. Paths are edited in place
        /// on the caller's items. Replace removes every occurrence of the "\\?\" marker, not just a
        /// leading one. Union then merges using WhiteListItem equality.
        /// </summary>
        public void AddToWhiteList(HashSet<WhiteListItem> items)
        {
            lock (_fileLock)
            {
                TryCatch.Exec(() =>
                {
                    if (items == null || !items.Any())
                    {
                        FileLogger.Log(LogType.Debug, "DbClient:AddToWhiteList empty list profided");
                        return;
                    }

                    items.ForEach(p =>
                    {
                        if (p.Path.StartsWith(@"\\?\", StringComparison.InvariantCultureIgnoreCase))
                        {
                            p.Path = p.Path.Replace(@"\\?\", "");
                        }
                    });

                    FileLogger.Log(LogType.Debug, $"DbClient:AddToWhiteList add list of:{items.Count}");
                    _dbEntity.WhiteList = _dbEntity.WhiteList.Union(items).ToHashSet();
                    FileLogger.Log(LogType.Debug, $"DbClient:AddToWhiteList total list of:{_dbEntity.WhiteList.Count}");
                    Save();
                },
                ex =>
                {
                    FileLogger.Log(LogType.Error, $"DbClient:AddToWhiteList Exception:{ex}");
                });
            }
        }

        /// <summary>
        /// Null or empty paths are ignored. The marker is stripped the same way as in the set
        /// overload before the item is added.
        /// </summary>
        public void AddToWhiteList(string path)
        {
            lock (_fileLock)
            {
                TryCatch.Exec(() =>
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }

                    if (path.StartsWith(@"\\?\", StringComparison.InvariantCultureIgnoreCase))
                    {
                        path = path.Replace(@"\\?\", "");
                    }

                    _dbEntity.WhiteList.Add(new WhiteListItem(path));
                    Save();
                },
               ex =>
               {
                   FileLogger.Log(LogType.Error, $"DbClient:AddToWhiteList Exception:{ex}");
               });
            }
        }

        /// <summary>
        /// Entries are matched by Id through a dictionary. Duplicate Ids in removeList make
        /// ToDictionary throw, so the error is logged and nothing is removed or saved.
        /// </summary>
        public void RemoveFromWhiteList(HashSet<WhiteListItem> removeList)
        {
            lock (_fileLock)
            {
                TryCatch.Exec(() =>
                {
                    if (removeList == null || !removeList.Any())
                    {
                        return;
                    }

                    var map = removeList.ToDictionary(k => k.Id, v => 1);
                    _dbEntity.WhiteList.RemoveWhere(w => map.ContainsKey(w.Id));

                    Save();
                },
               ex =>
               {
                   FileLogger.Log(LogType.Error, $"DbClient:RemoveFromWhiteList Exception:{ex}");
               });
            }
        }

        /// <summary>
        /// Saves even when no entry matched the id.
        /// </summary>
        public void RemoveFromWhiteList(Guid id)
        {
            lock (_fileLock)
            {
                TryCatch.Exec(() =>
                {
                    _dbEntity.WhiteList.RemoveWhere(w => w.Id.Equals(id));
                    Save();
                },
               ex =>
               {
                   FileLogger.Log(LogType.Error, $"DbClient:RemoveFromWhiteList Exception:{ex}");
               });
            }
        }

        public HashSet<WhiteListItem> GetWhiteList()
        {
            lock (_fileLock)
            {
                return TryCatch.Exec(() => { return _dbEntity.WhiteList.Clone(); }, ex =>
                {
                    FileLogger.Log(LogType.Error, $"DbClient:GetWhiteList Exception:{ex}");
                    return new HashSet<WhiteListItem>();
                });
            }
        }

        /// <summary>
        /// Locks and delegates. IsWhiteListedNoLock runs the same check without taking _fileLock.
        /// </summary>
        public bool IsWhiteListed(string data, bool remote)
        {
            lock (_fileLock)
            {
                return IsWhiteListedNoLock(data, remote);
            }
        }
        public bool IsWhiteListedNoLock(string data, bool remote)
        {
            return TryCatch.Exec(() =>
            {
                // The remote list is loaded on the first remote check and reused afterwards. Its
                // Contains is an exact string match, while the local check below ignores case.
                if (remote)
                {
                    if (_remoteWhiteList == null)
                    {
                        _remoteWhiteList = new Reader().GetWhiteList();
                    }

                    return _remoteWhiteList?.Contains(data) ?? false;
                }

                // Linear scan by path, ignoring case. A missing entity or whitelist yields false.
                return _dbEntity?.WhiteList?.Any(w => w.Path.Equals(data, StringComparison.InvariantCultureIgnoreCase)) ?? false;
            },
               ex =>
               {
                   // Any error is reported as not whitelisted.
                   FileLogger.Log(LogType.Error, $"DbClient:IsWhiteListed({remote}) Exception:{ex}");
                   return false;
               });
        }

        /// <summary>
        /// Stays null until the first remote check or a renewal.
        /// </summary>
        private ParallelQuery<string> _remoteWhiteList;

        /// <summary>
        /// Replaces the list unconditionally. If Reader throws, the previous list is kept because
        /// the assignment never happens.
        /// </summary>
        public void RenewRemoteWhiteList()
        {
            lock (_fileLock)
            {
                TryCatch.Exec(() =>
                {
                    _remoteWhiteList = new Reader().GetWhiteList();
                },
               ex =>
               {
                   FileLogger.Log(LogType.Error, $"DbClient:RenewRemoteWhiteList Exception:{ex}");
               });
            }
        }

        /// <summary>
        /// Stores a clone as the current History. The list entry with the same ScanDate is updated
        /// in two fields, or a clone is appended. The list is then trimmed from the front to five
        /// entries. For example, five entries plus a new date makes six, so index 0 is dropped.
        /// </summary>
        public void UpdateHistory(HistoryModel history)
        {
            lock (_fileLock)
            {
                TryCatch.Exec(() =>
                {
                    if (history == null)
                    {
                        return;
                    }

                    _dbEntity.History = history.Clone();

                    var existing = _dbEntity.HistoryList.FirstOrDefault(h => h.ScanDate.Equals(history.ScanDate));
                    if (existing == null)
                    {
                        _dbEntity.HistoryList.Add(history.Clone());
                    }
                    else
                    {
                        existing.StartOverLastScan = history.StartOverLastScan;
                        existing.ThreatsOnLastScan = history.ThreatsOnLastScan;
                    }

                    while (_dbEntity.HistoryList.Count > 5)
                    {
                        _dbEntity.HistoryList.RemoveAt(0);
                    }

                    Save();
                },
               ex =>
               {
                   FileLogger.Log(LogType.Error, $"DbClient:UpdateHistory Exception:{ex}");
               });
            }
        }

        public HistoryModel GetHistory()
        {
            lock (_fileLock)
            {
                return TryCatch.Exec(() => { return _dbEntity.History.Clone(); }, ex =>
                {
                    FileLogger.Log(LogType.Error, $"DbClient:GetHistory Exception:{ex}");
                    return new HistoryModel();
                });
            }
        }

        public List<HistoryModel> GetHistoryList()
        {
            lock (_fileLock)
            {
                return TryCatch.Exec(() => { return _dbEntity.HistoryList.Clone(); }, ex =>
                {
                    FileLogger.Log(LogType.Error, $"DbClient:GetHistoryList Exception:{ex}");
                    return new List<HistoryModel>();
                });
            }
        }

        /// <summary>
        /// Null leaves the stored results unchanged and saves nothing. An empty set clears them.
        /// </summary>
        public void UpdateOnDemandResults(HashSet<ScanedItem> onDemandResults)
        {
            lock (_fileLock)
            {
                TryCatch.Exec(() =>
                {
                    if (onDemandResults == null)
                    {
                        return;
                    }

                    _dbEntity.OnDemandResults = new HashSet<ScanedItem>();
                    _dbEntity.OnDemandResults.UnionWith(onDemandResults);

                    Save();
                },
               ex =>
               {
                   FileLogger.Log(LogType.Error, $"DbClient:UpdateOnDemandResults Exception:{ex}");
               });
            }
        }

        /// <summary>
        /// Returns a new set, so callers can't alter the stored one. On error it returns whatever
        /// had been copied so far.
        /// </summary>
        public HashSet<ScanedItem> GetOnDemandResults()
        {
            lock (_fileLock)
            {
                HashSet<ScanedItem> onDemandResults = new HashSet<ScanedItem>();
                return TryCatch.Exec(() =>
                {
                    onDemandResults.UnionWith(_dbEntity.OnDemandResults);
                    return onDemandResults;
                }, ex =>
                {
                    FileLogger.Log(LogType.Error, $"DbClient:GetOnDemandResults Exception:{ex}");
                    return onDemandResults;
                });
            }
        }

        /// <summary>
        /// Takes _fileLock before the mutex, the same order used by mutating methods that reach
        /// Save. It reloads only the primary file, with no backup fallback, and renews the remote
        /// whitelist afterwards outside the lock.
        /// </summary>
        public void Update()
        {
            lock (_fileLock)
            {
                try
                {
                    _mutex.WaitOne();
                    ReadFrom(_dbFilePath);
                }
                catch (Exception e)
                {
                    AppCenterHelper.TrackError("DbClient. Failed to read(Update)", e);
                }
                finally
                {
                    _mutex.ReleaseMutex();
                }
            }
            RenewRemoteWhiteList();
        }
        /// <summary>
        /// Replaces any earlier callback; passing null stops notifications.
        /// </summary>
        public void SetSettingsChangedAction(SettingsChanged action)
        {
            SettingsChangedAction = action;
        }
    }
}
