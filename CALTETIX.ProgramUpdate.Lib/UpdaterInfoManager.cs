/*
 * Turns the updater XML data held by SystemDataManager.Instance into UpdaterInfo objects for
 * callers: the current updaters and the history, each sorted by updater ID. The shared instance
 * subscribes in its constructor to the lookup timer service's completion event. It re-raises that
 * event as OnUpdaterUpdated with both lists rebuilt, so listeners see the data the lookup just
 * refreshed. Conversion and search errors are logged, and the methods return what they have, or
 * null, instead of throwing.
 */
using System;
using System.Collections.Generic;
using CALTETIX.ProgramUpdate.Common;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Lib.Models;
using CALTETIX.ProgramUpdate.Lib.Services;

namespace CALTETIX.ProgramUpdate.Lib
{
    public class UpdaterInfoManager
    {
        public EventHandler<UpdaterUpdatedEventArgs> OnUpdaterUpdated;

        private static UpdaterInfoManager instance = null;
        private static readonly object instanceLock = new object();

        public bool IsLookupUpdater = false;

        public static UpdaterInfoManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            // The constructor is public, so every other instance created also
                            // subscribes to the timer service.
                            instance = new UpdaterInfoManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Time of the last lookup that succeeded or found nothing new, as saved by
        /// SystemManagedData.
        /// </summary>
        public DateTime? UpdateTime => SystemDataManager.Instance.UpdateDateTime;

        public UpdaterInfoManager()
        {
            LookupUpdateTimerService.Instance.OnLookupUpdaterCompleted += OnLookupUpdaterCompleted;
        }

        public IEnumerable<UpdaterInfo> GetUpdaterInfos()
        {
            var updaterInfoList = new List<UpdaterInfo>();

            try
            {
                foreach (var item in SystemDataManager.Instance.XUpdaters)
                {
                    item.DataRoot.Updaters?.ForEach(updater =>
                    {
                        updaterInfoList.Add(UpdaterConvertToUpdaterInfo(updater));
                    });
                }

                // string.CompareTo compares by the current culture; if a conversion above throws,
                // the list is returned as collected so far and unsorted.
                updaterInfoList.Sort((u1, u2) => u1.UpdaterID.CompareTo(u2.UpdaterID));
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }

            return updaterInfoList;
        }

        public IEnumerable<UpdaterInfo> GetHistoryUpdaterInfos()
        {
            var historyList = new List<UpdaterInfo>();

            try
            {
                foreach (var item in SystemDataManager.Instance.XUpdatersHistory)
                {
                    item.DataRoot.Updaters?.ForEach(updater =>
                    {
                        historyList.Add(UpdaterConvertToUpdaterInfo(updater));
                    });
                }

                historyList.Sort((u1, u2) => u1.UpdaterID.CompareTo(u2.UpdaterID));
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }

            return historyList;
        }

        public UpdaterInfo GetUpdaterInfo(string updaterId)
        {
            try
            {
                foreach (var xUpdater in SystemDataManager.Instance.XUpdaters)
                {
                    // Only the first updater in each file is compared, using ordinal,
                    // case-sensitive Equals, and the first matching file wins; an empty updater
                    // list throws here, which is logged and gives null.
                    if (xUpdater.DataRoot.Updaters != null
                        && xUpdater.DataRoot.Updaters[0].UpdaterId.Equals(updaterId))
                    {
                        return UpdaterConvertToUpdaterInfo(xUpdater.DataRoot.Updaters[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }

            return null;
        }

        private void OnLookupUpdaterCompleted(object sender, LookupUpdaterEventArgs e)
        {
            // Both lists are rebuilt from SystemDataManager.Instance at the moment the event is
            // raised.
            OnUpdaterUpdated?.Invoke(this,
                new UpdaterUpdatedEventArgs(e.Result, e.UpdateTime, GetUpdaterInfos(), GetHistoryUpdaterInfos()) { Result = e.Result });
        }

        public Updater GetUpdater(string updaterId)
        {
            try
            {
                foreach (var xUpdater in SystemDataManager.Instance.XUpdaters)
                {
                    if (xUpdater.DataRoot.Updaters != null
                        && xUpdater.DataRoot.Updaters[0].UpdaterId.Equals(updaterId))
                    {
                        // Returns the Updater from the loaded XML data itself instead of an
                        // UpdaterInfo.
                        return xUpdater.DataRoot.Updaters[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.FATAL, $"message: {ex.Message}\nstack trace: {ex.StackTrace}");
            }

            return null;
        }

        private UpdaterInfo UpdaterConvertToUpdaterInfo(Updater updater)
        {
            var updaterInfo = new UpdaterInfo();

            updaterInfo.UpdaterID = updater.UpdaterId;
            updaterInfo.UpdaterModuleID = updater.UpdaterModuleId;
            // DateTime.Parse uses the current culture; a date it cannot parse, an empty Links list
            // or a non-numeric size throws to the caller's catch.
            updaterInfo.Published = DateTime.Parse(updater.Published);
            updaterInfo.Title = updater.Title;
            updaterInfo.TitleLink = updater.Links[0].URL;
            updaterInfo.Description = updater.Description;
            if (updater.UpdateProcedure != null
                && updater.UpdateProcedure.Download != null
                && !string.IsNullOrEmpty(updater.UpdateProcedure.Download.FileSize))
            {
                // For example "2048" gives 2048, while a missing procedure, a missing download or
                // an empty size gives 0.
                updaterInfo.FileSize = long.Parse(updater.UpdateProcedure.Download.FileSize);
            }
            else
            {
                updaterInfo.FileSize = 0;
            }
            updaterInfo.Importance = updater.Importance;
            // Only the exact string "1" gives true; "0", "true" and null all give false.
            updaterInfo.NeedAdminAuth = updater.IsNecessityAdminAuth == "1";
            updaterInfo.NeedReboot = updater.NeedReboot;
            updaterInfo.CanBackgroundExec = updater.CanBackgroundExec;

            return updaterInfo;
        }
    }

}
