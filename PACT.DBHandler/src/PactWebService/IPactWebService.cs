namespace PACT.DBHandler.PactWebService {
    using System.Data;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PactWebService.IPactWebService")]
    public interface IPactWebService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/Get", ReplyAction="http://tempuri.org/IPactWebService/GetResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Data.DataSet Get(int CompanyIndex, object[] param, string spName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetWithFlag", ReplyAction="http://tempuri.org/IPactWebService/GetWithFlagResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        string GetWithFlag(out string OutputParameterName, int CompanyIndex, object[] param, string spName, int iFlg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetWithReturnValue", ReplyAction="http://tempuri.org/IPactWebService/GetWithReturnValueResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Data.DataSet GetWithReturnValue(out long ReturnValue, int CompanyIndex, object[] param, string spName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/Set", ReplyAction="http://tempuri.org/IPactWebService/SetResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        string Set(out long ReturnValue, int CompanyIndex, object[] param, string spName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/SetWithDataSet", ReplyAction="http://tempuri.org/IPactWebService/SetWithDataSetResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Data.DataSet SetWithDataSet(out long ReturnValue, int CompanyIndex, object[] param, string spName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetByConnectionStr", ReplyAction="http://tempuri.org/IPactWebService/GetByConnectionStrResponse")]
        System.Data.DataSet GetByConnectionStr(string ConnectionString, string Query);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetConnectionString", ReplyAction="http://tempuri.org/IPactWebService/GetConnectionStringResponse")]
        string GetConnectionString(string DbName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetDataSet", ReplyAction="http://tempuri.org/IPactWebService/GetDataSetResponse")]
        System.Data.DataSet GetDataSet(string DbName, string Query);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/ExecuteScript", ReplyAction="http://tempuri.org/IPactWebService/ExecuteScriptResponse")]
        int ExecuteScript(int CompanyIndex, string Query);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/IsDatabaseExists", ReplyAction="http://tempuri.org/IPactWebService/IsDatabaseExistsResponse")]
        bool IsDatabaseExists();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/CreateDatabase", ReplyAction="http://tempuri.org/IPactWebService/CreateDatabaseResponse")]
        bool CreateDatabase(string dbName, string FilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetBudgetUtilized", ReplyAction="http://tempuri.org/IPactWebService/GetBudgetUtilizedResponse")]
        string GetBudgetUtilized(int CompanyIndex, string strXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetDimensionData", ReplyAction="http://tempuri.org/IPactWebService/GetDimensionDataResponse")]
        System.Data.DataTable GetDimensionData(int CompanyIndex, string DimensionName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetQASBABudgetBalance", ReplyAction="http://tempuri.org/IPactWebService/GetQASBABudgetBalanceResponse")]
        string GetQASBABudgetBalance(int CompanyIndex, string Budget, string Account, string Department, string Event, string CostCentre, string LOB);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/GetQASBABudgetBalanceWithoutCostCentre", ReplyAction="http://tempuri.org/IPactWebService/GetQASBABudgetBalanceWithoutCostCentreResponse")]
        string GetQASBABudgetBalanceWithoutCostCentre(int CompanyIndex, string Budget, string Account, string Department, string Event, string LOB);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPactWebService/CheckHeartBeat", ReplyAction="http://tempuri.org/IPactWebService/CheckHeartBeatResponse")]
        string CheckHeartBeat(string Params);
    }
}
