// Stand-in for the maker's ILVSLib library (notification clients and messages, ILVSLib.Notifications manager): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ILVSLib
{
    public enum NotificationClientClass
    {
        Application,
        Library,
        ProjectUI
    }

    /// <summary>
    /// A message. GroupId Guid.Empty reaches every client, another id only the clients of that
    /// group. A client that answers a data request sets Result.
    /// </summary>
    public interface INotificationMessage
    {
        Guid GroupId { get; }
        object Data { get; }
        object Result { get; set; }
    }

    /// <summary>
    /// A client. HandleNotification returns true when it handled the message; to answer
    /// NotificationsManager.GetData it also sets message.Result.
    /// </summary>
    public interface INotificationClient
    {
        Guid NtfctnClientId { get; }
        Guid NtfctnGroupId { get; }
        NotificationClientClass NtfctnClass { get; }
        bool HandleNotification(INotificationMessage message);
    }

    /// <summary>
    /// Base for messages (the program's own message classes derive from it).
    /// </summary>
    public class NotificationMessage : INotificationMessage
    {
        public NotificationMessage(Guid groupId, object data)
        {
            GroupId = groupId;
            Data = data;
        }
        public Guid GroupId { get; private set; }
        public object Data { get; private set; }
        public object Result { get; set; }
    }
}

namespace ILVSLib.Notifications
{
    public enum ApplicationNotificationCode
    {
        LayoutModified,
        ProjectsControlFindProject,
        ProjectsControlClose
    }

    public class ApplicationNotificationMessage : NotificationMessage
    {
        public ApplicationNotificationMessage(ApplicationNotificationCode code, object data) : base(Guid.Empty, data)
        {
            Code = code;
        }
        public ApplicationNotificationCode Code { get; private set; }
    }

    public enum LibraryNotificationCode
    {
        TypeResourceManager
    }

    public class LibraryNotificationMessage : NotificationMessage
    {
        public LibraryNotificationMessage(LibraryNotificationCode code, object data) : base(Guid.Empty, data)
        {
            Code = code;
        }
        public LibraryNotificationCode Code { get; private set; }
    }

    /// <summary>
    /// Switch for message delivery: while NotificationManagerEnabled is false SendNotification
    /// delivers nothing (GetData still asks the clients).
    /// </summary>
    public static class NotificationManager
    {
        public static bool NotificationManagerEnabled { get; set; } = true;
    }

    /// <summary>
    /// Keeps the clients by their group id (read when the client is added) and delivers messages.
    /// </summary>
    public static class NotificationsManager
    {
        static readonly Dictionary<Guid, List<INotificationClient>> m_Groups = new Dictionary<Guid, List<INotificationClient>>();

        /// <summary>
        /// A null client is ignored and a client is kept once.
        /// </summary>
        public static void AddNotificationClient(INotificationClient client)
        {
            if (client == null) return;
            lock (m_Groups)
            {
                if (m_Groups.Values.Any(l => l.Contains(client))) return;
                List<INotificationClient> lst;
                if (!m_Groups.TryGetValue(client.NtfctnGroupId, out lst)) m_Groups[client.NtfctnGroupId] = lst = new List<INotificationClient>();
                lst.Add(client);
            }
        }

        public static void RemoveNotificationClient(INotificationClient client)
        {
            if (client == null) return;
            lock (m_Groups)
            {
                foreach (List<INotificationClient> lst in m_Groups.Values) lst.Remove(client);
            }
        }

        /// <summary>
        /// The clients a message goes to, in the order they were added.
        /// </summary>
        public static List<INotificationClient> Clients(Guid groupId)
        {
            lock (m_Groups)
            {
                if (groupId == Guid.Empty) return m_Groups.Values.SelectMany(l => l).ToList();
                List<INotificationClient> lst;
                return m_Groups.TryGetValue(groupId, out lst) ? lst.ToList() : new List<INotificationClient>();
            }
        }

        /// <summary>
        /// Delivers the message to every client of its group (all clients for Guid.Empty).
        /// </summary>
        public static void SendNotification(INotificationMessage message)
        {
            if (!NotificationManager.NotificationManagerEnabled || message == null) return;
            foreach (INotificationClient client in Clients(message.GroupId)) client.HandleNotification(message);
        }

        /// <summary>
        /// Asks the clients in turn; returns the Result of the first that handles the message and
        /// sets a Result, or null when none does.
        /// </summary>
        public static object GetData(INotificationMessage message)
        {
            if (message == null) return null;
            foreach (INotificationClient client in Clients(message.GroupId))
            {
                message.Result = null;
                if (client.HandleNotification(message) && message.Result != null) return message.Result;
            }
            return null;
        }
    }
}
