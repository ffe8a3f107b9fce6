// Stand-in for the application server, a host program that can't be had here. It serves the WCF
// contract of src/ServiceReference on net.tcp://127.0.0.1:PORT/ and computes every answer from the
// call's input or from what an earlier call stored.
// Start: mono AppServerStandIn.exe PORT USER=PASSWORD [USER=PASSWORD ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppServerClient.ServiceReference;

namespace AppServerStandIn
{
    // Mono's service side sends a FaultException's own text only with exception details on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class StandInService : IAppServerService
    {
        class Provider
        {
            public object Packet, Params;
            public string CommandText;
        }

        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        static readonly Dictionary<string, Provider> Providers = new Dictionary<string, Provider>();
        static readonly List<string> Exits = new List<string>();

        string user;
        object[] company;

        static void Main(string[] args)
        {
            foreach (string pair in args.Skip(1))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                Users[parts[0]] = parts[1];
            }
            Listen(int.Parse(args[0]));
            Console.WriteLine("Listening on net.tcp://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Listen(int port)
        {
            ServiceHost host = new ServiceHost(typeof(StandInService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/");
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            if (value is byte[])
                return BitConverter.ToString((byte[])value);
            if (value is object[])
                return "{" + string.Join(", ", ((object[])value).Select(Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        /// <summary>
        /// Prints the call with the session's user and company; every call but the login needs a
        /// logged-in session.
        /// </summary>
        void Received(string operation, params object[] args)
        {
            Console.WriteLine("[" + user + " " + Show(company) + "] " + operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null && operation != "ProgramLogin")
                throw new FaultException("The session has not logged in");
        }

        static Provider Find(string name)
        {
            lock (Providers)
            {
                Provider provider;
                if (!Providers.TryGetValue(name, out provider))
                    throw new FaultException("Unknown provider: " + name);
                return provider;
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new Provider();
                Providers[ProviderName].Packet = Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            RecsOut = Count;
            return Find(ProviderName).Packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, Data);
            Find(ProviderName);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames");
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName);
            return Find(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, Row, RequestType);
            Find(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, CommandText, Params);
            Provider provider = Find(ProviderName);
            provider.CommandText = CommandText;
            provider.Params = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("ProgramLogin", (object)pDataIN);
            string name = (string)pDataIN[0], password;
            if (Users.TryGetValue(name, out password) && password == (string)pDataIN[1])
            {
                user = name;
                pDataOUT = new object[] { name };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Wrong user or password: " + name;
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
            lock (Exits)
            {
                Exits.Add(pStCodProg);
                Console.WriteLine("Program exits: " + string.Join(", ", Exits));
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", (object)pDataIN);
            company = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", (object)pDataIN);
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "No SQL statement";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
