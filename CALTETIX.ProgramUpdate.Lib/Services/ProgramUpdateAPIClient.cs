using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Lib.Models;

namespace CALTETIX.ProgramUpdate.Lib.Services
{
    /// <summary>
    /// Calls the update server over HTTP: GET {ServerAddress}{call}?profileId=..&amp;updaterId=..
    /// Each answer (200) is saved where APISettings.XmlFilePath names it and read back into
    /// SystemDataManager.Instance; other answers leave the saved data as they were.
    /// </summary>
    public class ProgramUpdateAPIClient
    {
        #region Properties

        public static ProgramUpdateAPIClient Instance { get; } = new ProgramUpdateAPIClient();

        private static readonly HttpClient Client = new HttpClient();

        private static APISettings Settings => APISettings.Instance;

        #endregion

        #region Method

        public async Task<StatusCode> LookupProfile()
        {
            var statusCode = await Call("LookupProfile", null, null, null, CancellationToken.None);
            if (statusCode == StatusCode.OK)
            {
                SystemDataManager.Instance.XProfile = new XmlLookupProfile();
            }
            return statusCode;
        }

        public async Task<StatusCode> GetProfileState()
        {
            var profileId = SystemDataManager.Instance.ProfileID;
            var statusCode = await Call("GetProfileState", profileId, null, null, CancellationToken.None);
            if (statusCode == StatusCode.OK)
            {
                SystemDataManager.Instance.XProfileState = new XmlGetProfileState(Settings.XmlFilePath("GetProfileState", profileId, null));
            }
            return statusCode;
        }

        public async Task<StatusCode> GetCheckList(UpdateTarget target)
        {
            var profileId = SystemDataManager.Instance.ProfileID;
            var statusCode = await Call("GetCheckList", profileId, null, target, CancellationToken.None);
            if (statusCode == StatusCode.OK)
            {
                SystemDataManager.Instance.XCheckList = new XmlGetCheckList(Settings.XmlFilePath("GetCheckList", profileId, null));
            }
            return statusCode;
        }

        /// <summary>
        /// Looks up each updater of the check list. The updaters found before that the check list no
        /// longer names become history; one named again leaves the history.
        /// </summary>
        public async Task<LookupUpdaterResult> LookupUpdater(CancellationToken ct, UpdateTarget target)
        {
            var data = SystemDataManager.Instance;
            var profileId = data.ProfileID;
            var paths = new List<string>();
            try
            {
                foreach (var item in data.XCheckList?.DataRoot.Updaters ?? new UpdatersChecklist())
                {
                    var statusCode = await Call("LookupUpdater", profileId, item.UpdaterId, target, ct);
                    if (statusCode != StatusCode.OK)
                    {
                        Logger.Log(LogLevel.FATAL, $"Message: Lookup updater {item.UpdaterId} failure, Status code: {statusCode}");
                        return statusCode == StatusCode.ServiceUnavailable ? LookupUpdaterResult.RemoteServerUnavailable : LookupUpdaterResult.UncategorizedFailure;
                    }
                    paths.Add(Settings.XmlFilePath("LookupUpdater", profileId, item.UpdaterId));
                    File.Delete(Settings.XmlFilePath("LookupUpdaterHistory", profileId, item.UpdaterId));
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return LookupUpdaterResult.OperationCancelled;
            }

            var folder = Path.GetDirectoryName(Settings.SystemManagedDataXMLPath);
            foreach (var path in Directory.GetFiles(folder, "LookupUpdater_*.xml").Except(paths))
            {
                File.Move(path, Path.Combine(folder, "LookupUpdaterHistory_" + Path.GetFileName(path).Substring("LookupUpdater_".Length)), true);
            }

            // A fresh read of the saved data takes the place of the lists in use.
            var fresh = new SystemManagedData();
            data.XProfile = fresh.XProfile;
            data.XCheckList = fresh.XCheckList;
            data.XUpdaters = fresh.XUpdaters;
            data.XUpdatersHistory = fresh.XUpdatersHistory;

            return LookupUpdaterResult.Success;
        }

        private async Task<StatusCode> Call(string name, string profileId, string updaterId, UpdateTarget? target, CancellationToken ct)
        {
            var query = new List<string>();
            if (profileId != null)
            {
                query.Add("profileId=" + Uri.EscapeDataString(profileId));
            }
            if (updaterId != null)
            {
                query.Add("updaterId=" + Uri.EscapeDataString(updaterId));
            }
            if (target != null)
            {
                query.Add("target=" + target);
            }

            var uri = new Uri(new Uri(Settings.ServerAddress), name + (query.Count > 0 ? "?" + string.Join("&", query) : ""));
            using (var response = await Client.GetAsync(uri, ct))
            {
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    File.WriteAllBytes(Settings.XmlFilePath(name, profileId, updaterId), await response.Content.ReadAsByteArrayAsync(ct));
                }
                return (StatusCode)response.StatusCode;
            }
        }

        #endregion
    }
}
