using System;

namespace RAMServices.Definitions
{
    public class IRAMServicesFactory : MarshalByRefObject
    {
        private string _host;
        private int _port;

        public IRAMServicesFactory()
        {
        }

        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        public IUserService MakeUserManager()
        {
            // Loads the named assembly and runs the type's public parameterless constructor; a
            // missing assembly or type throws, and the cast throws InvalidCastException if the
            // type lacks the interface.
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices", "RAMServices.users");
            return (IUserService)Nat.Unwrap();
        }

        public IStorageService MakeStorageManager()
        {
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices", "RAMServices.storage");
            return (IStorageService)Nat.Unwrap();
        }

        public IReportsService MakeReportsManager()
        {
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices", "RAMServices.reports");
            return (IReportsService)Nat.Unwrap();
        }

        public IFileRepositoryService MakeFileRepositoryManager()
        {
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices", "RAMServices.FileRepository");
            return (IFileRepositoryService)Nat.Unwrap();
        }

        public IConfigurationService MakeConfigurationManager()
        {
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices", "RAMServices.RAMConfiguration");
            return (IConfigurationService)Nat.Unwrap();
        }

        public IRAMServicesInvitation MakeInvitationManager()
        {
            // The invitation and schedule managers come from the RAMServices.Schedule assembly
            // rather than RAMServices.
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices.Schedule", "RAMServices.Schedule.Invitation");
            return (IRAMServicesInvitation)Nat.Unwrap();
        }

        public IRAMServicesSchedule MakeScheduleManager()
        {
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices.Schedule", "RAMServices.Schedule.Schedule");
            return (IRAMServicesSchedule)Nat.Unwrap();
        }

        public IPurgeDataService MakePurgeManager()
        {
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAMServices", "RAMServices.PurgeDataService");
            return (IPurgeDataService)Nat.Unwrap();
        }

        public string GetRPCPath(string uri)
        {
            return string.Format("rpc://{0}:{1}/{2}", Host, Port, uri);
        }

        public IMultimediaFileManager MakeMultimediaFileManager()
        {
            // Comes from the RAM.BusinessLogic assembly, unlike the other managers.
            System.Runtime.Remoting.ObjectHandle Nat = Activator.CreateInstance("RAM.BusinessLogic", "RAM.BusinessLogic.FileUpload.MultimediaFileManager");
            return (IMultimediaFileManager)Nat.Unwrap();
        }
    }
}
