// Stands in for the Revit API (RevitAPI.dll): external services and their servers (Autodesk.Revit.DB.ExternalService).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId
    {
        internal ExternalServiceId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }

    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            /// <summary>The service whose servers draw into views (DirectContext3D).</summary>
            public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId(new Guid("42570d04-31df-4c3b-8d48-6330068f8482"));
        }
    }

    public interface IExternalServer
    {
        Guid GetServerId();
        ExternalServiceId GetServiceId();
        string GetName();
        string GetVendorId();
        string GetDescription();
    }

    /// <summary>A service: the servers added to it by id.</summary>
    public class ExternalService
    {
        internal ExternalService(ExternalServiceId serviceId)
        {
            ServiceId = serviceId;
        }

        internal ExternalServiceId ServiceId { get; }
        internal Dictionary<Guid, IExternalServer> Servers { get; } = new();

        public void AddServer(IExternalServer server) => Servers.Add(server.GetServerId(), server);

        public void RemoveServer(Guid serverId) => Servers.Remove(serverId);
    }

    /// <summary>A service that runs several of its servers: the active ones.</summary>
    public class MultiServerService : ExternalService
    {
        private readonly List<Guid> m_activeServerIds = new();

        internal MultiServerService(ExternalServiceId serviceId) : base(serviceId)
        {
        }

        public IList<Guid> GetActiveServerIds() => new List<Guid>(m_activeServerIds);

        public void SetActiveServers(IList<Guid> serverIds)
        {
            m_activeServerIds.Clear();
            m_activeServerIds.AddRange(serverIds);
        }
    }

    public static class ExternalServiceRegistry
    {
        /// <summary>
        /// Only the DirectContext3D service is registered, so GetService gives null for any other
        /// id here, whereas Revit knows all its built-in services.
        /// </summary>
        private static readonly Dictionary<Guid, ExternalService> s_services = new()
        {
            [ExternalServices.BuiltInExternalServices.DirectContext3DService.Guid] =
                new MultiServerService(ExternalServices.BuiltInExternalServices.DirectContext3DService),
        };

        public static ExternalService GetService(ExternalServiceId serviceId) => s_services.GetValueOrDefault(serviceId.Guid);
    }
}
