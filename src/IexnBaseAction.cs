/*
 * Declares an action with a settable operation Guid, a read-only lock flag and a warning method
 * for data that cannot be edited.
 */
using System;
using HostServices;

namespace valleNia
{
    public interface IexnBaseAction
    {
        Guid OperationId { get; set; }
        bool DataLocked { get; }
        void WarnIfDataNotEditable();
    }
}
