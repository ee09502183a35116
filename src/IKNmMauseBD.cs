using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmMauseBD
{
    [ComVisible(true)]
    [Guid("B390E516-80D2-4EAD-8602-917A32B11FE9")]	
    public interface IKNmMause
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    namespace ServiceReference
    {
        #region IKNmMauseWCF
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        [System.ServiceModel.ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmMauseWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
        public interface IKNmMauseWCF
        {

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmMauseWCF/AS_ApplyUpdatesResponse")]            
            [ServiceKnownType(typeof(System.Object[]))]
            System.Object AS_ApplyUpdates(string ProviderName, System.Object Delta, int MaxErrors, out int ErrorCount, ref System.Object OwnerData);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmMauseWCF/AS_GetRecordsResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            System.Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref System.Object[] Params, ref System.Object OwnerData);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmMauseWCF/AS_DataRequestResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            System.Object AS_DataRequest(string ProviderName, System.Object[] Data);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmMauseWCF/AS_GetProviderNamesResponse")]
            System.Object AS_GetProviderNames();

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmMauseWCF/AS_GetParamsResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            System.Object AS_GetParams(string ProviderName, ref System.Object OwnerData);

            [ServiceKnownType(typeof(System.Object[]))]
            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmMauseWCF/AS_RowRequestResponse")]
            System.Object AS_RowRequest(string ProviderName, System.Object Row, int RequestType, ref System.Object OwnerData);

            [ServiceKnownType(typeof(System.Object[]))]
            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AS_Execute", ReplyAction = "http://kactus/IKNmMauseWCF/AS_ExecuteResponse")]
            void AS_Execute(string ProviderName, string CommandText, ref System.Object Params, ref System.Object OwnerData);

            [ServiceKnownType(typeof(System.Object[]))]
            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmMauseWCF/ProgramLoginResponse")]        
            int ProgramLogin(object[] pDataIN, out object [] pDataOUT, out string pStError);


            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/Generic", ReplyAction = "http://kactus/IKNmMauseWCF/GenericResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            int Generic(object[] pDataIN, out object [] pDataOUT);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmMauseWCF/BuscarFechaServidorResponse")]
            System.DateTime BuscarFechaServidor();

            
            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmMauseWCF/ActualizarSalidasResponse")]
            void ActualizarSalidas(string pStCodProg);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmMauseWCF/BuscarPathProgramaArregloResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmMauseWCF/GenerarRMTResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            int GenerarRMT(object[] pDataIN);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmMauseWCF/AsignaEmpresaResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            void AsignaEmpresa(object[] pDataIN);

            [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmMauseWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmMauseWCF/EjecutarSQLResponse")]
            [ServiceKnownType(typeof(System.Object[]))]
            int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
            
        }        
        #endregion        
    }
}
