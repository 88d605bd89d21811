/*
 * Declares the WCF service contract that AppServerProxy's channel uses, with one operation for
 * each call the proxy forwards, under the same names and parameter order. SessionMode.Required
 * allows the contract only over a binding with sessions, so each channel carries one session, and
 * InicializaServer logs in again on each new channel. Values the proxy takes from COM as object
 * travel here as object[].
 */
namespace AppServerClient.ServiceReference {
    
    
    /// <summary>
    /// The namespace and ConfigurationName identify the contract in messages and in client
    /// configuration, and must match what the server expects.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmGSRoFWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IAppServerWcf {
        
        /// <summary>
        /// Each Action and ReplyAction is the SOAP action that the server dispatches on and answers
        /// with, so these strings must match the server exactly. ServiceKnownType(object[]) lets
        /// the serializer carry an object[] inside values typed as object, such as Delta, OwnerData
        /// and the result.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmGSRoFWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is a ref object[], so the proxy wraps single values into an array, and the
        /// server's array comes back through it in the reply.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmGSRoFWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is an object[] here, which is why the proxy replaces DBNull with a one-element
        /// array.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmGSRoFWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmGSRoFWCF/AS_GetProviderNamesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AS_GetParams", ReplyAction="http://kactus/IKNmGSRoFWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmGSRoFWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// ref parameters are sent with the request and read back from the reply message.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AS_Execute", ReplyAction="http://kactus/IKNmGSRoFWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// From here on, the operations take and return object[] where the proxy's COM interface
        /// uses object. pStError comes back in the reply along with the result code.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/ProgramLogin", ReplyAction="http://kactus/IKNmGSRoFWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/Generic", ReplyAction="http://kactus/IKNmGSRoFWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// No known-type attribute is needed here or on ActualizarSalidas, because neither
        /// operation has a value typed as object.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmGSRoFWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmGSRoFWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmGSRoFWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/GenerarRMT", ReplyAction="http://kactus/IKNmGSRoFWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmGSRoFWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// pDataOUT and pStError both arrive in the reply together with the integer result, which
        /// the proxy returns to its caller.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmGSRoFWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmGSRoFWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
