// A plain stand-in for the application server behind IDataService, not that server. It answers
// each call from what the call sends, keeps the providers' data in memory, and runs no SQL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPcoasBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class DataService : IDataService
    {
        /// <summary>One line for each call that any session made, as printed.</summary>
        public static readonly List<string> Calls = new List<string>();
        static readonly Dictionary<string, object> Providers = new Dictionary<string, object>();
        static string StartFolder;
        string user;

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port)
        {
            StartFolder = Directory.GetCurrentDirectory();
            ServiceHost host = new ServiceHost(typeof(DataService));
            host.AddServiceEndpoint(typeof(IDataService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            object[] items = value as object[];
            if (items != null) return "{" + string.Join(",", items.Select(Show)) + "}";
            return value == null ? "null" : value is byte[] ? "byte[" + ((byte[])value).Length + "]" : value.ToString();
        }

        static void Log(string operation, params object[] values)
        {
            string line = (operation + " " + string.Join(" ", values.Select(Show))).TrimEnd();
            Console.WriteLine(line);
            lock (Calls) Calls.Add(line);
        }

        /// <summary>Logs the call of an operation that needs a logged-in session.</summary>
        void Record(string operation, params object[] values)
        {
            Log(operation, values);
            if (user == null)
                throw new FaultException("The session has not logged in: call ProgramLogin first");
        }

        static string FirstItem(object[] items)
        {
            return items != null && items.Length > 0 ? items[0] as string : null;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", (object)pDataIN);
            string name = FirstItem(pDataIN);
            if (string.IsNullOrEmpty(name))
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

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Record("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Record("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Record("ActualizarSalidas", pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Record("AsignaEmpresa", pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Record("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Record("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)Path.Combine(StartFolder, program + ".exe")).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Record("EjecutarSQL", (object)pDataIN);
            if (string.IsNullOrEmpty(FirstItem(pDataIN)))
            {
                pDataOUT = new object[0];
                pStError = "No SQL statement given";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Record("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Providers) Providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Record("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params == null ? 0 : Params.Length;
            object data;
            lock (Providers) return Providers.TryGetValue(ProviderName, out data) ? data : null;
        }

        public object AS_GetProviderNames()
        {
            Record("AS_GetProviderNames");
            lock (Providers) return string.Join(",", Providers.Keys);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Record("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Record("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Record("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Record("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }
    }
}
