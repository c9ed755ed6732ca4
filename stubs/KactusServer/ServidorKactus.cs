// Stand-in for the Kactus application server (the WCF service IKNmTraruWCF), which can't be had here.
// It answers each call from the call's own input and prints a line for each one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmTraruBD.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKactusService
    {
        public static readonly List<string> Llamadas = new List<string>();
        private static readonly Dictionary<string, object> Paquetes = new Dictionary<string, object>();
        // How long each call takes after it is done; a test sets it to make a call outlast the client's timeout.
        public static TimeSpan Demora = TimeSpan.Zero;

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKactusService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor Kactus escuchando en net.tcp://localhost:" + args[0] + "/");
            Console.ReadLine();
            host.Close();
        }

        private static void Registrar(string operacion, params object[] argumentos)
        {
            string linea = operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")";
            lock (Llamadas)
            {
                Llamadas.Add(linea);
            }
            Console.WriteLine(linea);
            System.Threading.Thread.Sleep(Demora);
        }

        private static string Texto(object valor)
        {
            if (valor is object[])
            {
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            }
            if (valor is byte[])
            {
                return "bytes:" + BitConverter.ToString((byte[])valor);
            }
            return valor == null ? "null" : valor.ToString();
        }

        private static int Responder(object[] pDataIN, string error, out object[] pDataOUT, out string pStError)
        {
            bool vacio = pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0]));
            pDataOUT = vacio ? new object[0] : pDataIN;
            pStError = vacio ? error : "";
            return vacio ? 1 : 0;
        }

        private static void Guardar(string ProviderName, object paquete)
        {
            lock (Paquetes)
            {
                Paquetes[ProviderName] = paquete;
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Guardar(ProviderName, Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (Paquetes)
            {
                if (!Paquetes.ContainsKey(ProviderName))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                RecsOut = 1;
                return Paquetes[ProviderName];
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return Data[0];
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (Paquetes)
            {
                return string.Join(",", Paquetes.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Guardar(ProviderName, Encoding.UTF8.GetBytes(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", (object)pDataIN);
            return Responder(pDataIN, "Usuario requerido", out pDataOUT, out pStError);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", (object)pDataIN);
            return Responder(pDataIN, "Sentencia vacía", out pDataOUT, out pStError);
        }
    }
}
