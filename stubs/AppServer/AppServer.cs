// Stand-in for the application server behind ServiceReference.IKNmMauseWCF, a database server that
// cannot be had here. It answers each call from the call's own input, keeps provider records in
// memory, and writes one console line per call. Usage: AppServer <port>; it runs until Enter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KNmMauseBD.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own text only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmMauseWCF
    {
        private static readonly Dictionary<string, List<object>> records = new Dictionary<string, List<object>>();
        private string user;

        private void Call(string operation, params object[] args)
        {
            Console.WriteLine("{0}({1})", operation, string.Join(", ", args.Select(Show)));
            if (user == null)
                throw new FaultException("A login is needed before " + operation);
        }

        private static string Show(object value)
        {
            object[] items = value as object[];
            if (items != null)
                return "[" + string.Join(", ", items.Select(Show)) + "]";
            return value is string ? "\"" + value + "\"" : Convert.ToString(value);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin({0})", Show(pDataIN));
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (name == "")
            {
                pDataOUT = new object[0];
                pStError = "Login refused: no user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (records)
            {
                if (!records.ContainsKey(ProviderName))
                    records[ProviderName] = new List<object>();
                records[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] found;
            lock (records)
            {
                List<object> list;
                found = records.TryGetValue(ProviderName, out list) ? list.Take(Count == -1 ? list.Count : Count).ToArray() : new object[0];
            }
            RecsOut = found.Length;
            return found;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            // One comma-separated string: the contract declares no known type for this operation.
            lock (records)
                return string.Join(",", records.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(pStParams + "/" + program)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Sum(item => Convert.ToString(item).Length);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    /// <summary>Hosts the stand-in at net.tcp://localhost:{port}/KNmMauseWCF; Close drops every session.</summary>
    public class AppServerHost : IDisposable
    {
        private readonly int port;
        private ServiceHost host;

        public AppServerHost(int port)
        {
            this.port = port;
            Open();
        }

        public void Open()
        {
            host = new ServiceHost(typeof(AppServer));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmMauseWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmMauseWCF"));
            host.Open();
        }

        public void Close()
        {
            host.Abort();
        }

        public void Dispose()
        {
            Close();
        }

        public static void Main(string[] args)
        {
            using (new AppServerHost(int.Parse(args[0])))
            {
                Console.WriteLine("Listening on net.tcp://localhost:{0}/KNmMauseWCF; Enter stops.", args[0]);
                Console.ReadLine();
            }
        }
    }
}
