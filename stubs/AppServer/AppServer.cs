// Stand-in for the application server: hosts IAppServerWcf on net.tcp and answers each call from what it receives.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KactusDiscovery;
using KGdPepemBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IAppServerWcf
    {
        static string[] providers = new string[0];
        string user;

        /// <summary>Hosts Service, or a subclass, on net.tcp://localhost:port/ with the given provider names.</summary>
        public static ServiceHost Start(Type service, int port, params string[] providerNames)
        {
            providers = providerNames;
            var host = new ServiceHost(service);
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            KnownTypesBehavior.AddTo(endpoint.Contract);
            host.Description.Behaviors.Add(new LostSession());
            // Mono's default of 10 sessions would hold further clients until an idle session times out.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentInstances = 1000 });
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Start(typeof(Service), int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("AppServer listening on port " + args[0] + " with providers " + Show(providers));
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        static string Show(object value)
        {
            var items = value as object[];
            return items == null ? (value ?? "null").ToString() : "{" + string.Join(", ", items.Select(Show)) + "}";
        }

        /// <summary>Logs the call and refuses it, as a lost session, unless this session has logged in.</summary>
        void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + " " + string.Join(" ", args.Select(Show)));
            if (user == null)
                throw new EndpointNotFoundException("The session has not logged in");
        }

        void Provider(string operation, string providerName, params object[] args)
        {
            Call(operation, new object[] { providerName }.Concat(args).ToArray());
            if (!providers.Contains(providerName))
                throw new InvalidOperationException("Provider " + providerName + " not found");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Show(pDataIN));
            var name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "User is missing";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return providers.Cast<object>().ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return new object[] { CommandText }.Concat(Params).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider("AS_DataRequest", ProviderName, (object)Data);
            return Data;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return 0;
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
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Procesar", pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Progreso", pDataIn, out pDataOut, out pStError);
        }

        int Echo(string operation, object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Call(operation, (object)pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Answers a call refused for want of a login with the addressing fault DestinationUnreachable,
    /// which the client raises as EndpointNotFoundException, as it does for a lost session.
    /// </summary>
    class LostSession : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return error is EndpointNotFoundException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (!(error is EndpointNotFoundException))
                return;
            var code = FaultCode.CreateSenderFaultCode("DestinationUnreachable", "http://www.w3.org/2005/08/addressing");
            fault = Message.CreateMessage(version, MessageFault.CreateFault(code, error.Message), "http://www.w3.org/2005/08/addressing/fault");
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
