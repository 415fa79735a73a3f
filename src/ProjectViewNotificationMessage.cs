using System;
using ILVSLib;
using ILVSLib.Notifications;

namespace valleNia
{
    /// <summary>
    /// A message of the project views; the id is the project's group (Guid.Empty reaches every client).
    /// </summary>
    public class ProjectViewNotificationMessage : NotificationMessage
    {
        public ProjectViewNotificationMessage(ProjectViewNotificationCode code, Guid id, object data) : base(id, data)
        {
            Code = code;
        }

        public ProjectViewNotificationCode Code { get; private set; }
    }

    public static class Notify
    {
        /// <summary>
        /// Tells the open panels of the project (every project for Guid.Empty) to reset their buttons.
        /// </summary>
        public static void SetButtons(Guid projGID)
        {
            NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.ProjectLevelEnter, projGID, null));
        }
    }
}
