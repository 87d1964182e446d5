using System;
using System.Runtime.InteropServices;// para el atributo COM
using System.ServiceModel;

namespace KAcOrganBD
{    
	[ComVisible(true)]
	[Guid("D2E4E05B-E3DF-4E33-BD9F-2C56AC0368F6")]
	public interface IKAcOrgan
	{
		void Set_Appserver (string pStHost,string pStPuerto);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

		int Generic( Object pDataIN, out Object pDataOUT );
		
		DateTime BuscarFechaServidor( );
		
		void ActualizarSalidas(string pStCodProg );

		void BuscarPathProgramaArreglo( Object pArrPrograma, string pStParams,string pStTipUsua,string pStCodUsua, out Object pDataOUT );

		int GenerarRMT(object pDataIN );

		void AsignaEmpresa(object pDataIN );

		int EjecutarSQL( Object pDataIN, out Object pDataOUT, out string pStError );



	}

}


namespace KAcOrganBD.ServiceReference
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKAcOrganWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
	public interface IKAcOrganWCF
	{
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcOrganWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKAcOrganWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcOrganWCF/AS_GetRecords", ReplyAction="http://kactus/IKAcOrganWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcOrganWCF/AS_DataRequest", ReplyAction="http://kactus/IKAcOrganWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcOrganWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKAcOrganWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcOrganWCF/AS_GetParams", ReplyAction="http://kactus/IKAcOrganWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcOrganWCF/AS_RowRequest", ReplyAction="http://kactus/IKAcOrganWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
		
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcOrganWCF/AS_Execute", ReplyAction="http://kactus/IKAcOrganWCF/AS_ExecuteResponse")]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
		
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/ProgramLogin", ReplyAction = "http://kactus/IKAcOrganWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/Generic", ReplyAction = "http://kactus/IKAcOrganWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKAcOrganWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKAcOrganWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKAcOrganWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/GenerarRMT", ReplyAction = "http://kactus/IKAcOrganWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKAcOrganWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKAcOrganWCF/EjecutarSQL", ReplyAction = "http://kactus/IKAcOrganWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
