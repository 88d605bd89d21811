// Stand-in for the application server that AppServerProxy talks to. It keeps logins, providers
// and program exits in memory and has no database: EjecutarSQL hands back what it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using AppServerClient.ServiceReference;
using KactusDiscovery;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerWcf
    {
        /// <summary>The "user=password" pairs that ProgramLogin accepts.</summary>
        public static readonly HashSet<string> Logins = new HashSet<string>();

        /// <summary>"user program" for each ActualizarSalidas call.</summary>
        public static readonly List<string> Exits = new List<string>();

        /// <summary>How long AS_ApplyUpdates and EjecutarSQL wait after their work before they answer.</summary>
        public static TimeSpan Delay = TimeSpan.Zero;

        private class Provider
        {
            public readonly List<object> Records = new List<object>();
            public object Params;
        }

        private static readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();

        private string user;
        private string company;

        public static ServiceHost Open(string port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerWcf), ServiceEndpoints.Binding(), ServiceEndpoints.Address("127.0.0.1", port));
            ServiceEndpoints.ApplyKnownTypes(endpoint);
            host.Open();
            return host;
        }

        private void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("No user has logged in on this session");
            }
        }

        private Provider GetProvider(string name)
        {
            CheckLogin();
            Provider provider;
            if (!providers.TryGetValue(name, out provider))
            {
                provider = providers[name] = new Provider();
            }
            return provider;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (providers)
            {
                GetProvider(ProviderName).Records.AddRange((object[])Delta);
            }
            Thread.Sleep(Delay);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (providers)
            {
                Provider provider = GetProvider(ProviderName);
                provider.Params = Params;
                object[] records = provider.Records.Take(Count < 0 ? provider.Records.Count : Count).ToArray();
                RecsOut = records.Length;
                return records;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (providers)
            {
                CheckLogin();
                return providers.Where(p => p.Value.Records.Count > 0).Select(p => (object)p.Key).ToArray();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (providers)
            {
                return GetProvider(ProviderName).Params;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (providers)
            {
                GetProvider(ProviderName).Params = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN.Length != 2 || !Logins.Contains(pDataIN[0] + "=" + pDataIN[1]))
            {
                pStError = "Wrong user or password";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, DateTime.Now.Date };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            lock (Exits)
            {
                Exits.Add(user + " " + pStCodProg);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(program => (object)(company + "/" + program)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Empty SQL statement";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            Thread.Sleep(Delay);
            return 0;
        }
    }
}
