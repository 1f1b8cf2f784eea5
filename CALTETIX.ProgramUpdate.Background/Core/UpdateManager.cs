/*
 * Connects the background process to its IPC clients. Initialize subscribes to updater-change
 * events and registers request handlers: they return updater info, save agree-policy and notify
 * times, run or interrupt an update lookup, and report whether setup has finished.
 * CheckLastUpdateUpdaterTime compares the days since the last update with configured intervals,
 * then either starts the update notification module or starts a lookup without waiting for it.
 * Release removes the event subscription, but only after Initialize has run. Data lives in shared
 * singletons such as UpdaterInfoManager, SystemDataManager and CoreConfig, not in this class.
 */
using System;
using CALTETIX.IPC.Pipe;
using CALTETIX.IPC.Pipe.Modules.ApplicationLayer;
using CALTETIX.ProgramUpdate.Common.Helpers;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Models.CustomEventArgs;
using CALTETIX.ProgramUpdate.Common.Models.IPC;
using CALTETIX.ProgramUpdate.Lib;
using CALTETIX.ProgramUpdate.Lib.Services;

namespace CALTETIX.ProgramUpdate.Background.Core
{
    /// <summary>
    /// 更新器业务管理类
    /// </summary>
    public class UpdateManager
    {
        private static UpdateManager instance = null;
        private static readonly object instanceLock = new object();
        public static UpdateManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        // The second null check inside the lock keeps threads that raced past the
                        // outer check from creating a second instance.
                        instance = instance ?? new UpdateManager();
                    }
                }

                return instance;
            }
        }

        private bool _initialize = false;
        public void Initialize()
        {
            //注册监测更新器更新事件
            UpdaterInfoManager.Instance.OnUpdaterUpdated += OnUpdaterUpdated;
            //获取检测更新器信息
            Subject.RegistReply<EmptyRequest, UpdaterInfosResponse>(IPCTopic.GetUpdaterInfos, OnGetUpdaterInfos);
            //获取更新器历史检测信息
            Subject.RegistReply<EmptyRequest, UpdaterInfosResponse>(IPCTopic.GetHistoryUpdaterInfos, OnGetHistoryUpdaterInfos);
            //同步检测更新器
            Subject.RegistReply<EmptyRequest, UpdaterInfosResponse>(IPCTopic.UpdateUpdaters, OnUpdateUpdaters);
            //同步更新准备时间
            Subject.RegistReply<UpdateAgreePolicyTimeRequest, EmptyResponse>(IPCTopic.UpdateAgreePolicyTime, OnUpdateAgreePolicyTime);
            //同步上次提示时间
            Subject.RegistReply<UpdateLastNotifyTimeRequest, EmptyResponse>(IPCTopic.UpdateLastNotifyTime, OnUpdateLastNotifyTime);
            //初始化状态
            Subject.RegistReply<EmptyRequest, BackgroundInitializeStateResponse>(IPCTopic.BackgroundInitializeState, OnBackgroundInitializeState);
            //中断查找更新
            Subject.RegistReply<EmptyRequest, EmptyResponse>(IPCTopic.InterruptUpdateUpdaters, OnInterruptLookupUpdaters);
            // This is set only after every handler is registered. A BackgroundInitializeState
            // request answered during setup therefore reports false, and Release can tell whether
            // the event was subscribed.
            _initialize = true;
        }
        private BackgroundInitializeStateResponse OnBackgroundInitializeState(IPCRequest<EmptyRequest> arg)
        {
            return new BackgroundInitializeStateResponse(_initialize);
        }

        public void CheckLastUpdateUpdaterTime()
        {
            Logger.Log(LogLevel.DEBUG, "enter function CheckLastUpdateUpdaterTime");
            if (null != SystemDataManager.Instance)
            {
                // Reloads the stored data before its times are read below.
                SystemDataManager.Read();
            }
            var updateTimeNow = DateTime.Now;
            // Falls back to the agree-policy time when no update time is stored. If both are null,
            // the method does nothing.
            var lastTime = SystemDataManager.Instance.UpdateDateTime ?? SystemDataManager.Instance.AgreePolicyTime;
            var lastNotifyTime = SystemDataManager.Instance.LastNotifyTime ?? SystemDataManager.Instance.AgreePolicyTime;

            if (lastTime != null)//默认情况下，UpdateDateTime为空
            {
                // Days counts whole days only, so 6 days and 23 hours gives 6.
                var lastInterval = (updateTimeNow - lastTime.Value).Days;

                //下面就是判断Idle天数满足更新条件的话，那么弹Toast通知
                //且启用了定期弹框提醒功能
                if (CoreConfig.Instance.EnableNotify && (lastInterval >= CoreConfig.Instance.UpdateCheckNotifyDayInterval)
                    && CoreConfig.Instance.UpdateCheckNotifyDayInterval > 0)
                {
                    // Even when the update is overdue, a notification is shown only if at least
                    // the notify interval has passed since the last one. With an interval of 7, a
                    // notification 3 days ago skips this branch. The branch is also skipped if
                    // both the notify time and the agree-policy time are null.
                    if (lastNotifyTime != null && !((updateTimeNow - lastNotifyTime.Value).Days < CoreConfig.Instance.UpdateCheckNotifyDayInterval))
                    {
                        // The notify time is saved before the module starts, so the next check
                        // measures from this notification.
                        SystemDataManager.Instance.SetAndSaveLastNotifyTime(updateTimeNow);
                        AppModuleManager.Instance.GetModule(ModuleType.UpdaterUpdate).Startup("/UPDATENOTIFY", true);
                    }
                }
                else if ((lastInterval >= CoreConfig.Instance.UpdateCheckAtWakeupDayInterval)
                    && (lastInterval < CoreConfig.Instance.UpdateCheckNotifyDayInterval)
                    && CoreConfig.Instance.UpdateCheckAtWakeupDayInterval > 0)
                {
                    // Runs when the idle days fall between the two intervals. With a wakeup
                    // interval of 3 and a notify interval of 7, a value of 5 gets here; a value of
                    // 1 gets nothing. With notifications disabled, a value of 8 also gets nothing.
                    // The task is not awaited, so the check returns at once.
                    LookupUpdateTimerService.Instance?.RunWaitResultAsync(60000);
                }
            }
        }

        /// <summary>
        /// 更新触发回调(用来通知前台有更新器信息更新)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUpdaterUpdated(object sender, UpdaterUpdatedEventArgs e)
        {
            // Pushes the event's data to subscribers so they receive changes without polling.
            Subject.Publish<UpdateUpdaterInfosResponse>(IPCTopic.UpdateUpdaterInfos,
                new UpdateUpdaterInfosResponse(e.Result, e.UpdateTime, e.UpdaterInfos, e.HistoryUpdaterInfos));
        }

        /// <summary>
        /// 请求获取更新器信息
        /// </summary>
        /// <param name="request"></param>
        private UpdaterInfosResponse OnGetUpdaterInfos(IPCRequest<EmptyRequest> request)
        {
            return new UpdaterInfosResponse(UpdaterInfoManager.Instance.GetUpdaterInfos(), UpdaterInfoManager.Instance.UpdateTime);
        }

        /// <summary>
        /// 请求获取历史更新器信息
        /// </summary>
        /// <param name="request"></param>
        private UpdaterInfosResponse OnGetHistoryUpdaterInfos(IPCRequest<EmptyRequest> request)
        {
            // History replies carry a null update time.
            return new UpdaterInfosResponse(UpdaterInfoManager.Instance.GetHistoryUpdaterInfos(), null);
        }

        /// <summary>
        /// 请求更新检测更新器
        /// </summary>
        /// <param name="request"></param>
        private UpdaterInfosResponse OnUpdateUpdaters(IPCRequest<EmptyRequest> request)
        {
            // Blocks the reply until the lookup task finishes, so the returned info reflects that
            // lookup. If the service instance is null, the current info is returned with no
            // lookup.
            LookupUpdateTimerService.Instance?.RunWaitResultAsync(60000).Wait();
            return new UpdaterInfosResponse(UpdaterInfoManager.Instance.GetUpdaterInfos(), UpdaterInfoManager.Instance.UpdateTime);
        }

        /// <summary>
        /// 请求更新更新准备时间
        /// </summary>
        /// <param name="request"></param>
        private EmptyResponse OnUpdateAgreePolicyTime(IPCRequest<UpdateAgreePolicyTimeRequest> request)
        {
            // Saves the time sent by the client through the property name as it stands.
            SystemDataManager.Instance.SetAndSaveAgreePolicyTime(request.Content.AgressPolicyTime);
            return new EmptyResponse();
        }

        /// <summary>
        /// 请求更新上次提示时间
        /// </summary>
        /// <param name="request"></param>
        private EmptyResponse OnUpdateLastNotifyTime(IPCRequest<UpdateLastNotifyTimeRequest> request)
        {
            SystemDataManager.Instance.SetAndSaveLastNotifyTime(request.Content.LastNotifyTime);
            return new EmptyResponse();
        }

        /// <summary>
        /// 请求中断查找更新
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private EmptyResponse OnInterruptLookupUpdaters(IPCRequest<EmptyRequest> request)
        {
            // Asks the lookup service to interrupt once. The reply does not wait for the lookup to
            // actually stop.
            LookupUpdateTimerService.Instance?.InterruptOnce();
            return new EmptyResponse();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Release()
        {
            // Skipped when Initialize never ran, because the handler was never attached.
            if (_initialize)
            {
                UpdaterInfoManager.Instance.OnUpdaterUpdated -= OnUpdaterUpdated;
            }
        }
    }
}
