// Stand-in for the application server of the desktop product, which is not rebuilt here. It
// serves the contract ServiceReference.IKNmSydazoWCF over net.tcp under Mono, keeps its state in
// memory and answers from what it is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmSydazoBD.ServiceReference;

namespace KNmSydazoWCF
{
    /// <summary>
    /// Serializer behavior that adds object[] to the known types of each operation.
    /// </summary>
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Mono sends the fault of a failed call without RelatesTo, so the client cannot match it to
    /// its request and waits until its timeout. This builds the fault with it, and with the
    /// exception's message as its reason.
    /// </summary>
    class FallaConRespuesta : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServidorKNmSydazo : IKNmSydazoWCF
    {
        readonly Dictionary<string, object> datos = new Dictionary<string, object>();
        readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
        bool conectado;
        object empresa;

        static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + args[0] + "/IKNmSydazoWCF";
            var host = new ServiceHost(typeof(ServidorKNmSydazo));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmSydazoWCF), new NetTcpBinding(SecurityMode.None), direccion);
            // Mono's WCF ignores the contract's [ServiceKnownType(typeof(object[]))], so without
            // this an object parameter holding an array cannot be read.
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
            {
                despachador.ErrorHandlers.Add(new FallaConRespuesta());
            }
            Console.WriteLine("KNmSydazoWCF escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Texto(object valor)
        {
            if (valor is object[] arreglo)
            {
                return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            }
            return valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// Prints the call, then refuses it with a fault when the session has not logged in.
        /// </summary>
        void Registrar(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + " " + string.Join(", ", valores.Select(Texto)));
            if (!conectado)
            {
                throw new FaultException("Debe iniciar sesión antes de llamar " + operacion);
            }
        }

        #region IKNmSydazoWCF Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object dato;
            if (!datos.TryGetValue(ProviderName, out dato))
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            parametros[ProviderName] = Params;
            RecsOut = dato is object[] arreglo ? arreglo.Length : 1;
            return dato;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            // The contract names no known type for this operation, so an array could not reach
            // the client: the names go back in one text, separated by commas.
            return string.Join(",", datos.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            object parametro;
            parametros.TryGetValue(ProviderName, out parametro);
            return parametro;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            parametros[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Texto(pDataIN));
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no indicado";
                return 1;
            }
            conectado = true;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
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
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", (object)pDataIN);
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        #endregion
    }
}
