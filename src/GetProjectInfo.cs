/*
 * Payload for the find-project notification: a datastore spec and a project id.
 */
using System;

using HostServices;

namespace valleNia
{
    public class GetProjectInfo
    {

        public DatastoreSpec DsSpec { get; set; }
        public Guid ProjId { get; set; }


    }
}
