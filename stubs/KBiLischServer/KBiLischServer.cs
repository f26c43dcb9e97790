// Stand-in for the back end's WCF service, which can't be had here: a plain server that works out
// each answer from the call's input and the session's state. It runs no SQL and has no database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiLischBD.ServiceReference;

namespace KBiLischServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBiLischService : IKBiLischWCF
    {
        /// <summary>Provider name to its last data packet, and to its last command, for the whole server.</summary>
        static readonly Dictionary<string, byte[]> packets = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, string> commands = new Dictionary<string, string>();
        static int sessions;
        static readonly string programs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Programas");

        string user;
        object company;
        readonly List<string> exits = new List<string>();

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KBiLischService));
            host.AddServiceEndpoint(typeof(IKBiLischWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KBiLischWCF");
            host.Open();
            return host;
        }

        static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            using (var stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                var host = Open(port);
                Console.WriteLine("KBiLischServer (stand-in) at net.tcp://localhost:" + port + "/KBiLischWCF");
                stop.WaitOne();
                host.Abort();
            }
            return 0;
        }

        static string Join(IEnumerable<object> items)
        {
            return items == null ? "" : string.Join(",", items.Select(item => item ?? "null"));
        }

        static string Text(object[] items, int index)
        {
            return items != null && items.Length > index ? items[index] as string : null;
        }

        /// <summary>Writes the call's line and faults when there is no session yet.</summary>
        void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + " [" + user + "] " + string.Join(" ", args.Select(a => a is object[] ? "{" + Join((object[])a) + "}" : a)));
            if (user == null)
            {
                throw new FaultException("No hay sesión: ingrese primero");
            }
        }

        static byte[] Provider(string name)
        {
            lock (packets)
            {
                byte[] value;
                if (!packets.TryGetValue(name ?? "", out value))
                {
                    throw new FaultException("Proveedor desconocido: " + name);
                }
                return value;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Text(pDataIN, 0);
            string password = Text(pDataIN, 1);
            Console.WriteLine("ProgramLogin [" + user + "] " + name);
            pDataOUT = null;
            pStError = string.IsNullOrEmpty(name) ? "Falta el usuario" : string.IsNullOrEmpty(password) ? "Falta la clave" : "";
            if (pStError != "")
            {
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, Interlocked.Increment(ref sessions) };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg, exits.Concat(new[] { pStCodProg }).ToArray<object>());
            exits.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            if (pArrPrograma == null || pArrPrograma.Length == 0)
            {
                throw new FaultException("No hay programas");
            }
            pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(programs, p + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            if (pDataIN == null || pDataIN.Length == 0)
            {
                throw new FaultException("No hay datos para el RMT");
            }
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            string sql = Text(pDataIN, 0);
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "Falta la sentencia SQL";
                return 1;
            }
            pDataOUT = new object[] { sql, user, company };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            var packet = Delta as byte[];
            if (packet == null)
            {
                throw new FaultException("El paquete no es un arreglo de bytes");
            }
            lock (packets)
            {
                packets[ProviderName ?? ""] = packet;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            var packet = Provider(ProviderName);
            RecsOut = 1;
            OwnerData = Join(new object[] { CommandText }.Concat(Params ?? new object[0]));
            return packet;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            return Provider(ProviderName);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            Provider(ProviderName);
            return Join(Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
            Provider(ProviderName);
            lock (packets)
            {
                commands[ProviderName] = CommandText;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            Provider(ProviderName);
            lock (packets)
            {
                string command;
                commands.TryGetValue(ProviderName, out command);
                return command;
            }
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (packets)
            {
                return Join(packets.Keys);
            }
        }
    }
}
