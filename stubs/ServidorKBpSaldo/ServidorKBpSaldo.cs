// Stand-in for the WCF application server that KBpSaldo talks to, not the real server: it keeps
// everything in memory, runs no SQL and computes every answer from what it receives.
// Start: ServidorKBpSaldo.exe PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KBpSaldoBD.ServiceReference;

namespace ServidorKBpSaldo
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKBpSaldo : IKBpSaldoWCF
    {
        private static readonly Dictionary<string, List<string>> registros = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, object[]> parametros = new Dictionary<string, object[]>();
        private static string usuario;
        private static string clave;

        private bool sesionIniciada;
        private string salidas;
        private string empresa;

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("ServidorKBpSaldo escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on 127.0.0.1:puerto, at the address and with the binding that ServiceWrapper uses.
        /// </summary>
        public static ServiceHost Abrir(int puerto, string pUsuario, string pClave)
        {
            usuario = pUsuario;
            clave = pClave;

            ServiceHost host = new ServiceHost(typeof(ServidorKBpSaldo));
            host.AddServiceEndpoint(typeof(IKBpSaldoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + puerto + "/" + typeof(IKBpSaldoWCF).Name);
            host.Open();
            return host;
        }

        private void Entrar(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + " " + string.Join(" ", valores));

            if (!sesionIniciada)
                throw new FaultException("Sesión no iniciada");
        }

        private static List<string> Proveedor(string ProviderName)
        {
            List<string> lista;

            if (!registros.TryGetValue(ProviderName, out lista))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return lista;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + pDataIN[0]);

            sesionIniciada = Equals(pDataIN[0], usuario) && Equals(pDataIN[1], clave);
            if (!sesionIniciada)
            {
                pDataOUT = null;
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Entrar("AS_ApplyUpdates", ProviderName);

            string texto = Delta as string ?? Encoding.UTF8.GetString((byte[])Delta);

            lock (registros)
            {
                if (!registros.ContainsKey(ProviderName))
                    registros[ProviderName] = new List<string>();
                registros[ProviderName].AddRange(texto.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Entrar("AS_GetRecords", ProviderName, CommandText);

            lock (registros)
            {
                IEnumerable<string> encontrados = Proveedor(ProviderName).Where(r => r.Contains(CommandText ?? "")).ToList();

                if (Count >= 0)
                    encontrados = encontrados.Take(Count);
                parametros[ProviderName] = Params;
                RecsOut = encontrados.Count();
                return string.Join("\n", encontrados);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Entrar("AS_DataRequest", ProviderName);
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            Entrar("AS_GetProviderNames");

            lock (registros)
                return string.Join("\n", registros.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Entrar("AS_GetParams", ProviderName);

            object[] valores;

            lock (registros)
                parametros.TryGetValue(ProviderName, out valores);
            return string.Join(";", valores ?? new object[0]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Entrar("AS_RowRequest", ProviderName, Row);

            lock (registros)
                return Proveedor(ProviderName).FirstOrDefault(r => r.StartsWith(Convert.ToString(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Entrar("AS_Execute", ProviderName, CommandText);

            lock (registros)
                Proveedor(ProviderName).RemoveAll(r => r.Contains(CommandText ?? ""));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Entrar("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Entrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Entrar("ActualizarSalidas", pStCodProg);
            salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Entrar("BuscarPathProgramaArreglo", pArrPrograma);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Entrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Entrar("AsignaEmpresa", pDataIN);
            empresa = string.Join(";", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Entrar("EjecutarSQL", pDataIN);

            string sentencia = Convert.ToString(pDataIN[0]);

            if (sentencia == "")
            {
                pDataOUT = null;
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { sentencia };
            pStError = "";
            return 0;
        }
    }
}
