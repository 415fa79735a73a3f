// Stand-in for the maker's host modules that exnServices.GetService creates (exnServerHost, exnHost, cxnHost, exnMdbHost, ampHost, aceHost, ampSSHost, ampSASSHost, bzprcHost, prjvHost): each class is a thin subclass of the one working HostServices.Service, written from src/'s callers.
using HostServices;

namespace exnServerHost
{
    public class exnServerProjectsHostServices : Service
    {
        public exnServerProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class exnServerLibHostServices : Service
    {
        public exnServerLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class exnServerApplicationManagementHostServices : Service
    {
        public exnServerApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace exnHost
{
    public class exnProjectsHostServices : Service
    {
        public exnProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class valleNiaHostServices : Service
    {
        public valleNiaHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class exnApplicationManagementHostServices : Service
    {
        public exnApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace cxnHost
{
    public class cxnProjectsHostServices : Service
    {
        public cxnProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class cxnLibHostServices : Service
    {
        public cxnLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class cxnApplicationManagementHostServices : Service
    {
        public cxnApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace exnMdbHost
{
    public class exnMdbProjectsHostServices : Service
    {
        public exnMdbProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class exnMdbLibHostServices : Service
    {
        public exnMdbLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace exnMdbHost.Properties
{
    /// <summary>
    /// The module's settings: src/IMainFrm.cs names the namespace, nothing reads them.
    /// </summary>
    public static class Settings
    {
    }
}

namespace ampHost
{
    public class ampProjectsHostServices : Service
    {
        public ampProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class ampLibHostServices : Service
    {
        public ampLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class ampApplicationManagementHostServices : Service
    {
        public ampApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace aceHost
{
    public class aceProjectsHostServices : Service
    {
        public aceProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class aceLibHostServices : Service
    {
        public aceLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class aceApplicationManagementHostServices : Service
    {
        public aceApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace ampSSHost
{
    public class ampSSProjectsHostServices : Service
    {
        public ampSSProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class ampSSLibHostServices : Service
    {
        public ampSSLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class ampSSApplicationManagementHostServices : Service
    {
        public ampSSApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace ampSASSHost
{
    public class ampSASSProjectsHostServices : Service
    {
        public ampSASSProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class ampSASSLibHostServices : Service
    {
        public ampSASSLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class ampSASSApplicationManagementHostServices : Service
    {
        public ampSASSApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace bzprcHost
{
    public class bzprcProjectsHostServices : Service
    {
        public bzprcProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class bzprcLibHostServices : Service
    {
        public bzprcLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class bzprcApplicationManagementHostServices : Service
    {
        public bzprcApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}

namespace prjvHost
{
    public class prjvProjectsHostServices : Service
    {
        public prjvProjectsHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class prjvLibHostServices : Service
    {
        public prjvLibHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
    public class prjvApplicationManagementHostServices : Service
    {
        public prjvApplicationManagementHostServices(DatastoreSpec ds) : base(ds)
        {
        }
    }
}
