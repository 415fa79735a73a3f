using System;
using System.Collections.Generic;
using ILVSLib;
using ILVSLib.Notifications;

namespace valleNia
{
    /// <summary>
    /// Opens the projects the data passes ask for: ProjectsControlFindProject (data GetProjectInfo)
    /// is answered with the project (IProjectDomainExt) opened on that datastore, the same one while
    /// it stays open; ProjectsControlClose closes every project it opened. The start registers it
    /// with the notifications.
    /// </summary>
    public class ProjectsControl : INotificationClient
    {
        private readonly Guid m_Id = Guid.NewGuid();
        private Dictionary<string, Project> m_Projects = new Dictionary<string, Project>(StringComparer.OrdinalIgnoreCase);

        public Guid NtfctnClientId { get { return m_Id; } }
        public Guid NtfctnGroupId { get { return Guid.Empty; } }
        public NotificationClientClass NtfctnClass { get { return NotificationClientClass.Application; } }

        public bool HandleNotification(INotificationMessage message)
        {
            ApplicationNotificationMessage msg = message as ApplicationNotificationMessage;
            if (msg == null) return false;
            if (msg.Code == ApplicationNotificationCode.ProjectsControlFindProject)
            {
                GetProjectInfo info = msg.Data as GetProjectInfo;
                if (info == null || info.DsSpec == null) return false;
                string key = info.DsSpec.FileName + "|" + info.ProjId.ToString();
                Project proj;
                if (!m_Projects.TryGetValue(key, out proj)) m_Projects[key] = proj = new Project(info.DsSpec, info.ProjId);
                message.Result = proj;
                return true;
            }
            if (msg.Code == ApplicationNotificationCode.ProjectsControlClose)
            {
                foreach (Project proj in m_Projects.Values) proj.Close();
                m_Projects.Clear();
                return true;
            }
            return false;
        }
    }
}
