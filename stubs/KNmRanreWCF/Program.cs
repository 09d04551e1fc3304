// STAND-IN for the application server, which is a host program outside this project and can't be
// had here. It hosts the contract IKNmRanreWCF at net.tcp://localhost:{port}/KNmRanreWCF, one
// service instance per session, prints a line for each call it receives and computes every reply
// from the request. It does no real work of the application server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRanreBD.ServiceReference;

namespace KNmRanreWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = Hospedar(int.Parse(args[0]));
            Console.WriteLine("KNmRanreWCF (stand-in) escuchando en " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the stand-in on the given port of this machine.</summary>
        public static ServiceHost Hospedar(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmRanreWCF), new Uri("net.tcp://localhost:" + port + "/KNmRanreWCF"));
            host.AddServiceEndpoint(typeof(IKNmRanreWCF), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            return host;
        }
    }

    // Mono hands a FaultException's message to the client only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRanreWCF : IKNmRanreWCF
    {
        private string usuario;
        private string empresa;
        private string programa;
        private readonly List<string> proveedores = new List<string>();

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (valor == null)
                return "null";
            return arreglo == null ? Convert.ToString(valor) : "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
        }

        /// <summary>Prints the call with the values that reached it.</summary>
        private static void Imprime(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", valores.Select(Texto)) + ")");
        }

        /// <summary>Prints the call and refuses a session that has not logged in.</summary>
        private void Recibe(string operacion, params object[] valores)
        {
            Imprime(operacion, valores);
            if (usuario == null)
                throw new FaultException(operacion + ": la sesion no ha iniciado (ProgramLogin)");
        }

        private void Proveedor(string nombre)
        {
            if (!proveedores.Contains(nombre))
                proveedores.Add(nombre);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Imprime("ProgramLogin", (object)pDataIN);
            string nombre = pDataIN == null || pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(nombre))
            {
                pDataOUT = null;
                pStError = "Usuario vacio: no se puede iniciar la sesion";
                return 1;
            }
            usuario = nombre;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Imprime("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibe("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibe("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibe("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibe("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibe("AsignaEmpresa", pDataIN);
            empresa = Texto(pDataIN);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibe("ActualizarSalidas", pStCodProg);
            programa = pStCodProg;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibe("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            Proveedor(ProviderName);
            RecsOut = Count;
            return ProviderName + "|" + Texto(CommandText) + "|" + Texto(Params);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibe("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Proveedor(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibe("AS_DataRequest", ProviderName, Data);
            Proveedor(ProviderName);
            return string.Join(",", Data.Select(Texto));
        }

        public object AS_GetProviderNames()
        {
            Recibe("AS_GetProviderNames");
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibe("AS_GetParams", ProviderName, OwnerData);
            Proveedor(ProviderName);
            return ProviderName + "|" + Texto(OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibe("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            Proveedor(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibe("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Proveedor(ProviderName);
            Params = CommandText;
        }
    }
}
