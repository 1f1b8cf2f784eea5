/*
 * Keeps one process-wide SystemManagedData object. It holds three timestamps saved to an XML file
 * with XmlSerializer, plus profile, check-list and updater XML data loaded from local files and
 * refreshed through ProgramUpdateAPIClient. SystemDataManager.Instance builds it lazily from that
 * file, or builds a new object if the file is missing or unreadable; in both cases the
 * parameterless constructor runs LoadLocalData. LookupUpdater drives the remote refresh: a profile
 * lookup, then up to three check-list requests, then the updater lookup, under a token source that
 * InterruptLookupUpdatersOnce can cancel. The SetAndSave methods store one timestamp and rewrite
 * the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using CALTETIX.ProgramUpdate.Common;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Lib.Models;
using CALTETIX.ProgramUpdate.Lib.Services;

namespace CALTETIX.ProgramUpdate.Lib
{
    public static class SystemDataManager
    {
        #region Propertie

        public static SystemManagedData Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (instanceLock)
                    {
                        if (_Instance == null)
                        {
                            // Double-checked locking: the outer test skips the lock once the
                            // object exists, and the inner test stops two threads that both saw
                            // null from loading it twice.
                            _Instance = ReadSystemManagedData() ?? new SystemManagedData();
                        }
                    }
                }

                return _Instance;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Copies only the saved timestamps into the existing object and leaves loaded XML data and
        /// lookup results alone; it does nothing before Instance has been read or when the file
        /// yields nothing.
        /// </summary>
        public static void Read()
        {
            var data = ReadSystemManagedData();
            if (data != null && _Instance != null)
            {
                _Instance.UpdateDateTime = data.UpdateDateTime;
                _Instance.AgreePolicyTime = data.AgreePolicyTime;
                _Instance.LastNotifyTime = data.LastNotifyTime;
            }
        }

        public static void Write()
        {
            try
            {
                // Always serializes the shared _Instance, whichever object called Refresh; any
                // exception while writing is logged and swallowed.
                using (var writer = XmlWriter.Create(APISettings.Instance.SystemManagedDataXMLPath))
                {
                    Serializer.Serialize(writer, _Instance);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
        }

        private static SystemManagedData ReadSystemManagedData()
        {
            SystemManagedData data = null;

            var apiSettings = APISettings.Instance;

            // A missing file and a file that fails to deserialize both give null, which Instance
            // replaces with a new object.
            if (File.Exists(apiSettings.SystemManagedDataXMLPath))
            {
                using (var reader = new StreamReader(apiSettings.SystemManagedDataXMLPath, Encoding.UTF8))
                {
                    try
                    {
                        // XmlSerializer creates the object through its parameterless constructor,
                        // so deserializing runs LoadLocalData before the stored timestamps are
                        // filled in.
                        data = (SystemManagedData)Serializer.Deserialize(reader);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
                    }
                }
            }

            return data;
        }

        private static XmlSerializer Serializer = new XmlSerializer(typeof(SystemManagedData));
        private static SystemManagedData _Instance = null;
        private static object instanceLock = new object();

        #endregion
    }

    public class SystemManagedData
    {
        #region Properties

        /// <summary>
        /// These three public fields are the only ones saved to the XML file; all other public
        /// fields are marked XmlIgnore.
        /// </summary>
        public DateTime? UpdateDateTime;

        public DateTime? AgreePolicyTime;

        public DateTime? LastNotifyTime;

        [XmlIgnore]
        public LookupUpdaterResult LookupUpdaterResult;

        [XmlIgnore]
        public bool HasNewUpdater = false;

        [XmlIgnore]
        public XmlLookupProfile XProfile;

        [XmlIgnore]
        public XmlGetProfileState XProfileState;

        [XmlIgnore]
        public XmlGetCheckList XCheckList;

        /// <summary>
        /// Lives for a single LookupUpdater call and is null outside it, so
        /// InterruptLookupUpdatersOnce does nothing between lookups.
        /// </summary>
        private CancellationTokenSource _cancelSources;

        private ProgramUpdateAPIClient _API => ProgramUpdateAPIClient.Instance;

        [XmlIgnore]
        public Profile Profile => XProfile?.DataRoot?.ProfileGroups?.FirstOrDefault()?.Profiles?.FirstOrDefault();

        [XmlIgnore]
        public string ProfileID => Profile?.ProfileId;

        [XmlIgnore]
        public UpdatersChecklist UpdatersCheckList => XCheckList.DataRoot.Updaters;
        public bool HasCheckItem(string upid)
        {
            // False when the check list has no entry for upid or that entry reports no valid check
            // item.
            return UpdatersCheckList?.GetUpdaterCheckList(upid)?.HasValidCheckItem == true;
        }

        [XmlIgnore]
        public List<XmlLookupUpdater> XUpdaters = new List<XmlLookupUpdater>();

        [XmlIgnore]
        public List<XmlLookupUpdater> XUpdatersHistory = new List<XmlLookupUpdater>();

        #endregion

        #region Constructor

        public SystemManagedData()
        {
            LoadLocalData();
        }

        #endregion

        #region Method

        /// <summary>
        /// Set the date time when the client agreed to the policy and save
        /// </summary>
        /// <param name="dateTime"></param>
        public void SetAndSaveAgreePolicyTime(DateTime? dateTime)
        {
            AgreePolicyTime = dateTime;
            Refresh();
        }

        /// <summary>
        /// Set the date time when check list is successfully gotten and save
        /// </summary>
        /// <param name="dateTime"></param>
        public void SetAndSaveUpdateDateTime(DateTime? dateTime)
        {
            UpdateDateTime = dateTime;
            Refresh();
        }

        public void SetAndSaveLastNotifyTime(DateTime? dateTime)
        {
            LastNotifyTime = dateTime;
            Refresh();
        }

        public void LoadLocalData()
        {
            try
            {
                // The profile must be loaded first, because ProfileID goes into the check-list and
                // updater file paths built below.
                XProfile = new XmlLookupProfile();

                XCheckList = new XmlGetCheckList(APISettings.Instance.XmlFilePath("GetCheckList", ProfileID, null));

                if (XCheckList.DataRoot.Updaters != null)
                {
                    foreach (var updaterCheck in XCheckList.DataRoot.Updaters)
                    {
                        // One updater file per check-list entry, keyed by profile and UpdaterId;
                        // entries are appended, so running this again on the same object adds to
                        // the lists.
                        XUpdaters.Add(new XmlLookupUpdater(APISettings.Instance.XmlFilePath("LookupUpdater", ProfileID, updaterCheck.UpdaterId)));
                    }
                }

                foreach (var item in APISettings.Instance.XmlHistoryFilePaths())
                {
                    // History paths whose file does not exist are skipped.
                    if (File.Exists(item))
                    {
                        XUpdatersHistory.Add(new XmlLookupUpdater(item));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part-way keeps whatever was loaded before it.
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// ＡＰＩを実行し、更新プログラムデータを確認する
        /// </summary>
        /// <returns></returns>
        public async Task<LookupUpdaterResult> LookupUpdater(UpdateTarget target = UpdateTarget.All)
        {
            var profileStatusCode = StatusCode.OK;
            try
            {
                _cancelSources = new CancellationTokenSource();

                profileStatusCode = await _API.LookupProfile();

                // Cancellation is checked only after an API call returns; this exit returns
                // OperationCancelled but leaves the stored LookupUpdaterResult as it was.
                if (_cancelSources != null && _cancelSources.Token.IsCancellationRequested)
                {
                    _cancelSources?.Dispose();
                    _cancelSources = null;
                    return LookupUpdaterResult.OperationCancelled;
                }

                // NoContent counts as up to date and, like Success, records the time of the check.
                if (profileStatusCode == StatusCode.NoContent)
                {
                    SetAndSaveUpdateDateTime(DateTime.Now);
                    LookupUpdaterResult = LookupUpdaterResult.AllIsLatest;
                    _cancelSources?.Dispose();
                    _cancelSources = null;
                    return LookupUpdaterResult.AllIsLatest;
                }

                if (profileStatusCode != StatusCode.OK)
                {
                    LookupUpdaterResult = LookupUpdaterResult.ProfileIsUnusable;
                    _cancelSources?.Dispose();
                    _cancelSources = null;
                    return LookupUpdaterResult.ProfileIsUnusable;
                }

                // GetUpdaters either returns a result or stores one in LookupUpdaterResult and
                // throws LookupUpdaterException.
                LookupUpdaterResult = await GetUpdaters(target);
            }
            catch (LookupUpdaterException)
            {
                // GetUpdaters set the result before it threw: keep it.
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"Status code: {profileStatusCode}, message: {ex.Message}\nstack trace: {ex.StackTrace}");

                LookupUpdaterResult = LookupUpdaterResult.UncategorizedFailure;
            }

            // UpdateDateTime is saved only here on Success and earlier on NoContent; failures and
            // cancellations keep the last saved time.
            if (LookupUpdaterResult == LookupUpdaterResult.Success)
            {
                SetAndSaveUpdateDateTime(DateTime.Now);
            }

            _cancelSources?.Dispose();
            _cancelSources = null;

            return LookupUpdaterResult;
        }

        public void InterruptLookupUpdatersOnce()
        {
            _cancelSources?.Cancel();
        }

        private async Task<LookupUpdaterResult> GetUpdaters(UpdateTarget target = UpdateTarget.Updater)
        {
            var retry = 3;
            StatusCode listStatusCode;
            // The post-decrement tests before lowering retry, which gives three attempts 300 ms
            // apart: retry goes 3 to 2, 2 to 1, 1 to 0, and after the third failure retry is 0 and
            // the status is classified.
            while (retry-- > 0 && !_cancelSources.Token.IsCancellationRequested)
            {
                listStatusCode = await _API.GetCheckList(target);

                if (_cancelSources != null && _cancelSources.Token.IsCancellationRequested)
                {
                    _cancelSources?.Dispose();
                    _cancelSources = null;
                    Logger.Log(LogLevel.FATAL, $"Message: task is cancelled, Status code: {listStatusCode}");
                    return LookupUpdaterResult.OperationCancelled;
                }

                if (listStatusCode == StatusCode.OK)
                {
                    break;
                }

                if (retry == 0)
                {
                    // On the last attempt, NoContent or NotModified means nothing new and maps to
                    // AllIsLatest.
                    if (listStatusCode == StatusCode.NoContent || listStatusCode == StatusCode.NotModified)
                    {
                        LookupUpdaterResult = LookupUpdaterResult.AllIsLatest;
                        Logger.Log(LogLevel.FATAL, $"Message: No content or not modified, Status code: {listStatusCode}");
                        throw new LookupUpdaterException();
                    }

                    if (listStatusCode == StatusCode.ServiceUnavailable)
                    {
                        LookupUpdaterResult = LookupUpdaterResult.RemoteServerUnavailable;
                        Logger.Log(LogLevel.FATAL, $"Message: The remote service is unavailable, Status code: {listStatusCode}");
                        throw new LookupUpdaterException();
                    }

                    // Every remaining status lands here, because OK has already left the loop
                    // through break.
                    if (listStatusCode != StatusCode.OK)
                    {
                        LookupUpdaterResult = LookupUpdaterResult.UncategorizedFailure;
                        Logger.Log(LogLevel.FATAL, $"Message: Get the check list failure, Status code: {listStatusCode}");
                        throw new LookupUpdaterException();
                    }
                }

                await Task.Delay(300);
            }

            // The token is handed on to this final call as well.
            LookupUpdaterResult = await _API.LookupUpdater(_cancelSources.Token, target);
            return LookupUpdaterResult;
        }

        /// <summary>
        /// Writes SystemDataManager's shared object, so this object's values are saved only when it
        /// is that object.
        /// </summary>
        public void Refresh()
        {
            SystemDataManager.Write();
        }

        public async Task<StatusCode> UpdateProfile(bool forced = false)
        {
            // With forced false and a cached profile that has at least one group, no request is
            // made and Unnecessary is returned.
            if (forced
                || XProfile == null
                || XProfile.DataRoot.ProfileGroups == null
                || XProfile.DataRoot.ProfileGroups.Count == 0)
            {
                return await _API.LookupProfile();
            }

            return StatusCode.Unnecessary;
        }

        public async Task<StatusCode> GetProfileState()
        {
            return await _API.GetProfileState();
        }

        /// <summary>
        /// Carries no data; it only tells LookupUpdater that the result has already been stored.
        /// </summary>
        private class LookupUpdaterException : Exception
        {
            public LookupUpdaterException() { }
        }

        #endregion
    }
}
