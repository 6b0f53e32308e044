/*
 * Declares the WCF service contract used by the COM wrapper's channel, with one request-reply
 * operation per wrapper method. SessionMode.Required ties server state to each channel, so a login
 * made through ProgramLogin lasts only as long as that channel and has to be repeated for every
 * new one. Parameters typed as object or object[] carry loosely typed data, so most operations
 * register object[] as a known type for serialization.
 */
namespace KNmPcoasBD.ServiceReference {
    using System;
    
    
    /// <summary>
    /// ConfigurationName is the contract name that the endpoint configuration has to use. Namespace
    /// and each Action have to match the service side, or calls cannot be dispatched.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPcoasWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IDataService {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets the serializer accept an object[] where a parameter or
        /// return value is declared as object, such as Delta, OwnerData or the result.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPcoasWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is ref object[] here while the COM side uses ref object, which is why the wrapper
        /// builds an array before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPcoasWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is typed object[], so the wrapper turns DBNull into a one-element array before
        /// calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPcoasWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <summary>
        /// This operation has no parameters, but its return value is typed as object and carries
        /// the provider names as an array, so it declares the known type too.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPcoasWCF/AS_GetProviderNamesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        /// <summary>
        /// OwnerData travels both ways by ref, so the service's value returns to the caller.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPcoasWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPcoasWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// Returns void but is not marked one-way, so the client still waits for the reply and
        /// receives service faults.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AS_Execute", ReplyAction="http://kactus/IKNmPcoasWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Returns an integer status together with an output array and error text; the wrapper
        /// treats 1 as a failed login.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPcoasWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/Generic", ReplyAction="http://kactus/IKNmPcoasWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// No known type is declared because DateTime is serialized without one.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPcoasWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        /// <summary>
        /// Takes only a string and returns nothing, so it needs no known type.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPcoasWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// The output array arrives through out; the wrapper hands it to COM as object.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPcoasWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPcoasWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPcoasWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Returns a result code with an output array and error text; the wrapper repeats this call
        /// once after a reconnect.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPcoasWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPcoasWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
