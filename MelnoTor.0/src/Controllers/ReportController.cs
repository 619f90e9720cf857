using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using MelnoTor._0.Auth;
using MelnoTor._0.Models;

namespace MelnoTor._0.Controllers
{
	public partial class ReportController : BaseController
	{
		private string GetDynamicReportFromSP(string Code, string p1, string p2, string p3)
		{
			string sql = string.Empty;
			if (Code == "RPTST_001")
			{
				if (p1 == "0")
				{
					sql = "SELECT     DocumentName, DocAbbr, DocPrefix, MIN(StartNo) AS StartNo, MAX(EndNo) AS EndNo, COUNT(VoucherNo) AS TotalCount,sum(LinesCount) LinesCount, Location\r\nFROM         (SELECT     DT.DocumentName, D.DocPrefix, MIN(CONVERT(INT, D.DocNumber)) AS StartNo, MAX(CONVERT(INT, D.DocNumber)) AS EndNo, D.DocAbbr,\r\n                                          D.VoucherNo, l.Name as Location,sum(1) LinesCount\r\n                   FROM          INV_DocDetails AS D WITH(NOLOCK) INNER JOIN\r\n                                          ADM_DocumentTypes AS DT WITH(NOLOCK) ON D.CostCenterID = DT.CostCenterID INNER JOIN\r\n                                               COM_DocCCData AS def WITH(NOLOCK) ON D.InvDocDetailsID = def.InvDocDetailsID INNER JOIN\r\n                                          COM_Location AS l WITH(NOLOCK) ON def.dcCCNID2 = l.NodeID\r\n                WHERE " + p2 + "\r\n                GROUP BY D.DocPrefix, D.DocAbbr, DT.DocumentName, D.VoucherNo, l.Name) AS T1\r\nGROUP BY DocumentName, DocPrefix, DocAbbr, Location\r\nUNION\r\nSELECT     DocumentName, DocAbbr, DocPrefix, MIN(StartNo) AS StartNo, MAX(EndNo) AS EndNo, COUNT(VoucherNo) AS TotalCount,sum(LinesCount) LinesCount, Location\r\nFROM         (SELECT     DT.DocumentName, D.DocPrefix, MIN(CONVERT(INT, D.DocNumber)) AS StartNo, MAX(CONVERT(INT, D.DocNumber)) AS EndNo, D.DocAbbr,\r\n                                          D.VoucherNo, l.Name as Location,sum(1) LinesCount\r\n                   FROM          ACC_DocDetails AS D WITH(NOLOCK) INNER JOIN\r\n                                          ADM_DocumentTypes AS DT WITH(NOLOCK) ON D.CostCenterID = DT.CostCenterID INNER JOIN\r\n                                              COM_DocCCData AS def WITH(NOLOCK) ON D.AccDocDetailsID = def.AccDocDetailsID INNER JOIN\r\n                                          COM_Location AS l WITH(NOLOCK) ON def.dcCCNID2 = l.NodeID\r\n                   WHERE  " + p2 + " AND (D.DocID > 0)\r\n                   GROUP BY D.DocPrefix, D.DocAbbr, DT.DocumentName, D.VoucherNo, l.Name) AS T2\r\nGROUP BY DocumentName, DocPrefix, DocAbbr, Location";
				}
				else
				{
					sql = "SELECT     DocumentName, DocAbbr, DocPrefix, MIN(StartNo) AS StartNo, MAX(EndNo) AS EndNo, COUNT(VoucherNo) AS TotalCount,sum(LinesCount) LinesCount, Location ,\r\ndbo.fnGetMissingDocuments(CostCenterID,IsInv,DocPrefix,MIN(StartNo),MAX(EndNo)) as  MissingDocuments\r\nFROM (SELECT     DT.DocumentName, D.DocPrefix, MIN(CONVERT(INT, D.DocNumber)) AS StartNo, MAX(CONVERT(INT, D.DocNumber)) AS EndNo, D.DocAbbr,\r\n D.VoucherNo, l.Name as Location,D.CostCenterID,1 IsInv,sum(1) LinesCount\r\n FROM INV_DocDetails AS D WITH(NOLOCK) INNER JOIN\r\n ADM_DocumentTypes AS DT WITH(NOLOCK) ON D.CostCenterID = DT.CostCenterID INNER JOIN\r\n COM_DocCCData AS def WITH(NOLOCK) ON D.InvDocDetailsID = def.InvDocDetailsID INNER JOIN\r\n COM_Location AS l WITH(NOLOCK) ON def.dcCCNID2 = l.NodeID\r\n WHERE " + p2 + "\r\n GROUP BY D.DocPrefix, D.DocAbbr, DT.DocumentName, D.VoucherNo, l.Name,D.CostCenterID) AS T1\r\nGROUP BY DocumentName,CostCenterID, DocPrefix, DocAbbr, Location,IsInv\r\nUNION\r\nSELECT     DocumentName, DocAbbr, DocPrefix, MIN(StartNo) AS StartNo, MAX(EndNo) AS EndNo, COUNT(VoucherNo) AS TotalCount,sum(LinesCount) LinesCount, Location ,\r\ndbo.fnGetMissingDocuments(CostCenterID,IsInv,DocPrefix,MIN(StartNo),MAX(EndNo)) as  MissingDocuments\r\nFROM (SELECT     DT.DocumentName, D.DocPrefix, MIN(CONVERT(INT, D.DocNumber)) AS StartNo, MAX(CONVERT(INT, D.DocNumber)) AS EndNo, D.DocAbbr,\r\nD.VoucherNo, l.Name as Location,D.CostCenterID,0 IsInv,sum(1) LinesCount\r\nFROM ACC_DocDetails AS D WITH(NOLOCK) INNER JOIN\r\nADM_DocumentTypes AS DT WITH(NOLOCK) ON D.CostCenterID = DT.CostCenterID INNER JOIN\r\nCOM_DocCCData AS def WITH(NOLOCK) ON D.AccDocDetailsID = def.AccDocDetailsID INNER JOIN\r\nCOM_Location AS l WITH(NOLOCK) ON def.dcCCNID2 = l.NodeID\r\nWHERE " + p2 + " AND (D.DocID > 0)\r\nGROUP BY D.DocPrefix, D.DocAbbr, DT.DocumentName, D.VoucherNo, l.Name,D.CostCenterID) AS T2\r\nGROUP BY DocumentName,CostCenterID, DocPrefix, DocAbbr, Location,IsInv";
				}
			}
			else if (Code == "RPTST_65")
			{
				sql = "SELECT     Name, Sales, Taxes, Sales + Taxes AS Total, ReturnSales, ReturnTaxes, ReturnSales + ReturnTaxes AS ReturnTotal,Sales + Taxes-(ReturnSales + ReturnTaxes) NetSales,NULL\r\nFROM         (SELECT     L.Name, \r\nSUM(CASE WHEN INV.CostCenterID = 40011 THEN INV.Gross + ISNULL(N .dcCalcNum2, 0)+ ISNULL(N .dcCalcNum5, 0) - ISNULL(N .dcCalcNum1, 0) \r\nWHEN INV.CostCenterID = 40035 THEN INV.Gross\r\nELSE 0 END) AS Sales,\r\nSUM(CASE WHEN INV.CostCenterID = 40011 THEN ISNULL(N.dcCalcNum3,0) + ISNULL(N .dcCalcNum4, 0) + ISNULL(N .dcCalcNum6, 0) + ISNULL(N .dcCalcNum7, 0) + ISNULL(N .dcCalcNum8, 0)\r\nWHEN INV.CostCenterID = 40035 THEN ISNULL(N.dcCalcNum1,0) + ISNULL(N .dcCalcNum2,0) + ISNULL(N .dcCalcNum3,0)\r\nELSE 0 END) AS Taxes, \r\nSUM(CASE WHEN INV.CostCenterID = 40006 THEN INV.Gross + ISNULL(N .dcCalcNum2, 0) + ISNULL(N .dcCalcNum5, 0) - ISNULL(N .dcCalcNum1, 0) ELSE 0 END) AS ReturnSales, \r\nSUM(CASE WHEN INV.CostCenterID = 40006 THEN ISNULL(N .dcCalcNum3, 0) + ISNULL(N .dcCalcNum4, 0) + ISNULL(N .dcCalcNum6, 0) + ISNULL(N .dcCalcNum7, 0) + ISNULL(N .dcCalcNum8, 0) ELSE 0 END) AS ReturnTaxes\r\n\r\nFROM INV_DocDetails AS INV WITH(NOLOCK) INNER JOIN\r\n COM_DocNumData AS N WITH(NOLOCK) ON INV.InvDocDetailsID = N.InvDocDetailsID INNER JOIN\r\n COM_DocCCData AS C WITH(NOLOCK) ON INV.InvDocDetailsID = C.InvDocDetailsID INNER JOIN\r\n COM_Location AS L WITH(NOLOCK) ON C.dcCCNID2 = L.NodeID\r\nWHERE (INV.CostCenterID = 40011 OR INV.CostCenterID = 40035 OR INV.CostCenterID = 40006) " + p1;
			}
			else if (Code == "RPTST_71")
			{
				sql = "SELECT AccountName,AccountCode,SUM(DebitAmount) DebitAmount,SUM(CreditAmount) CreditAmount\r\nFROM\r\n(SELECT A.AccountName,A.AccountCode,ACC.Amount DebitAmount,0 CreditAmount\r\nFROM ACC_DocDetails ACC WITH(NOLOCK) INNER JOIN ACC_Accounts A WITH(NOLOCK) ON A.AccountID=ACC.DebitAccount" + p1;
				sql = sql + " WHERE (ACC.DocumentType = 16) AND ACC.DebitAccount>0 AND CONVERT(DATETIME, ACC.DocDate)<='" + p3 + "'";
				sql += p2;
				sql = sql + " UNION ALL\r\nSELECT A.AccountName,A.AccountCode,0 DebitAmount,ACC.Amount CreditAmount\r\nFROM ACC_DocDetails ACC WITH(NOLOCK) INNER JOIN ACC_Accounts A WITH(NOLOCK) ON A.AccountID=ACC.CreditAccount" + p1;
				sql = sql + " WHERE  (ACC.DocumentType = 16) AND ACC.CreditAccount>0 AND CONVERT(DATETIME, ACC.DocDate)<='" + p3 + "'";
				sql += p2;
				sql += ") AS T GROUP BY AccountName,AccountCode";
			}
			else if (Code == "RPTST_89")
			{
				sql = "DECLARE @From FLOAT,@To FLOAT\r\nSET @From=CONVERT(FLOAT,CONVERT(DATETIME,'" + p1.Split('~')[0] + "')) SET @To=CONVERT(FLOAT,CONVERT(DATETIME,'" + p1.Split('~')[1];
				sql = sql + "'))\r\nSELECT CONVERT(NVARCHAR,Hr)+'-'+CONVERT(NVARCHAR,Hr+1) Hrs,COUNT(DocID) InvoiceCount,SUM(Gross) Value,SUM(SaleQty) SaleQty,SUM(ReturnQty) ReturnQty FROM\r\n(\r\nSELECT MAX(datepart(hh,CONVERT(DATETIME,CreatedDate))) Hr,DocID,SUM(Gross) Gross,SUM(Quantity) SaleQty,0 ReturnQty FROM INV_DocDetails D WITH(NOLOCK)" + p2.Split('~')[2] + "\r\nWHERE DocDate>=@From AND DocDate<=@To AND CostCenterID IN (" + p2.Split('~')[0] + ")" + p3 + "\r\nGROUP BY DocID\r\n\r\nUNION ALL\r\nSELECT MAX(datepart(hh,CONVERT(DATETIME,CreatedDate))) Hr,DocID,-SUM(Gross) Gross,0 SaleQty,SUM(Quantity) ReturnQty FROM INV_DocDetails D WITH(NOLOCK)" + p2.Split('~')[2] + "\r\nWHERE DocDate>=@From AND DocDate<=@To AND CostCenterID IN (" + p2.Split('~')[1] + ")" + p3 + "\r\nGROUP BY DocID\r\n) AS T GROUP BY Hr ORDER BY Hr\r\n";
			}
			else if (Code == "RPTST_90")
			{
				sql = "DECLARE @From FLOAT,@To FLOAT\r\nSET @From=CONVERT(FLOAT,CONVERT(DATETIME,'" + p1.Split('~')[0] + "')) SET @To=CONVERT(FLOAT,CONVERT(DATETIME,'" + p1.Split('~')[1];
				sql = sql + "'))\r\nSELECT D.DocID,D.VoucherNo,CONVERT(DATETIME,MAX(D.DocDate)) DocDate,MAX(D.ModifiedBy) ModifiedBy,CONVERT(DATETIME,D.ModifiedDate) ModifiedDate,MAX(D.SysInfo) SysInfo,HistoryStatus\r\nFROM INV_DocDetails_History D WITH(NOLOCK)" + p2 + "\r\nWHERE D.ModifiedDate>=@From AND D.ModifiedDate<@To" + p1.Split('~')[2] + p3 + "\r\nGROUP BY D.DocID,D.VoucherNo,D.ModifiedDate,D.HistoryStatus\r\nUNION ALL\r\nSELECT D.DocID,D.VoucherNo,CONVERT(DATETIME,MAX(D.DocDate)) DocDate,MAX(D.ModifiedBy) ModifiedBy,CONVERT(DATETIME,D.ModifiedDate) ModifiedDate,MAX(D.SysInfo) SysInfo,HistoryStatus\r\nFROM ACC_DocDetails_History D WITH(NOLOCK)" + p2.Replace(".InvDocDetailsID", ".AccDocDetailsID") + "\r\nWHERE D.ModifiedDate>=@From AND D.ModifiedDate<@To" + p1.Split('~')[2] + p3 + "\r\nGROUP BY D.DocID,D.VoucherNo,D.ModifiedDate,D.HistoryStatus\r\nORDER BY DocID,VoucherNo,ModifiedDate";
			}
			else if (Code == "RPTST_91")
			{
				sql = "DECLARE @To FLOAT\r\nSET @To=CONVERT(FLOAT,CONVERT(DATETIME,'" + p1 + "'))\r\n\r\nSELECT * FROM (\tSELECT A.AccountID,B.DocSeqNo,A.AccountName AS AccountName,A.AccountID AS AccountName_ID,\r\nCONVERT(DATETIME, B.DocDate) DocDate, B.DocNo,CONVERT(DATETIME, B.DocDueDate) DueDate,@To-B.DocDueDate OverDue,\r\nAdjAmount Amount, \r\nAdjAmount BillAmount, \r\n(SELECT TOP 1 BillNo FROM INV_DocDetails WITH(NOLOCK) WHERE B.DocNo=VoucherNo) BillNo,\r\n(SELECT TOP 1 CONVERT(DATETIME, BillDate) FROM INV_DocDetails WITH(NOLOCK) WHERE B.DocNo=VoucherNo) BillDate,\r\nC50002.Name AS Location,    \r\n(SELECT SUM(AdjAmount) Adjusted FROM COM_Billwise CB WITH(NOLOCK) WHERE IsNewReference=0 AND CB.DocDate<=@To AND CB.RefDocNo=B.DocNo\r\n--AND ((SELECT TOP 1 ACC.StatusID FROM ACC_DocDetails ACC WITH(NOLOCK) WHERE ACC.VoucherNo=CB.DocNo)=370 OR (DocType<>14 AND DocType<>19)) \r\nAND CB.RefDocSeqNo=B.DocSeqNo) Adjusted\r\n,A.CreditDays\r\n,DocType,(SELECT TOP 1 ACC.StatusID FROM ACC_DocDetails ACC WITH(NOLOCK) WHERE ACC.VoucherNo=B.DocNo) StatusID\r\nFROM COM_Billwise B WITH(NOLOCK) INNER JOIN ACC_Accounts A WITH(NOLOCK) ON B.AccountID=A.AccountID     \r\nINNER JOIN COM_Location AS C50002 WITH(NOLOCK) ON B.dcCCNID2 = C50002.NodeID" + p2;
				sql += p3;
			}
			else if (Code == "RPTST_92")
			{
				sql = "DECLARE @From FLOAT,@To FLOAT\r\nSET @From=CONVERT(FLOAT,CONVERT(DATETIME,'" + p1 + "'))\r\nSET @To=CONVERT(FLOAT,CONVERT(DATETIME,'" + p3 + "'))\r\n\r\nSELECT DocDate,voucherno,DrAccount,CrAccount,SUM(CashIn) CashIn,SUM(CashOut) CashOut\r\nFROM (\r\nselect D.voucherno,CONVERT(DATETIME,D.ChequeMaturityDate) DocDate,A1.AccountName DrAccount,A2.AccountName CrAccount,D.amount CashIn, NULL CashOut\r\nfrom acc_docdetails  D WITH(NOLOCK)\r\nleft join ACC_Accounts A1 WITH(NOLOCK) on A1.AccountID=D.debitaccount\r\nleft join ACC_Accounts A2 WITH(NOLOCK) on A2.AccountID=D.creditaccount\r\nINNER JOIN COM_DocCCData DCC WITH(NOLOCK) ON DCC.AccDocDetailsID=D.AccDocDetailsID ";
				sql = sql + p2 + " where documenttypeid=19\r\nUNION ALL\r\nselect D.voucherno,CONVERT(DATETIME,D.ChequeMaturityDate) DocDate,A1.AccountName DrAccount,A2.AccountName CrAccount,NULL CashIn, D.amount CashOut\r\nfrom acc_docdetails  D WITH(NOLOCK)\r\nleft join ACC_Accounts A1 WITH(NOLOCK) on A1.AccountID=D.debitaccount\r\nleft join ACC_Accounts A2 WITH(NOLOCK) on A2.AccountID=D.creditaccount\r\nINNER JOIN COM_DocCCData DCC WITH(NOLOCK) ON DCC.AccDocDetailsID=D.AccDocDetailsID ";
				sql = sql + p2 + " where documenttypeid=14\r\nUNION ALL\r\nselect D.voucherno,CASE WHEN EXISTS (select * from COM_DocPayTerms WITH(NOLOCK) where VoucherNo=D.VoucherNo)\r\nTHEN (select CONVERT(DATETIME,max(DueDate)) from COM_DocPayTerms with(nolock) where VoucherNo=D.VoucherNo and DueDate<=@To)\r\nELSE CONVERT(DATETIME,D.DocDate) END DocDate,\r\n(SELECT TOP 1 AccountName FROM ACC_Accounts WITH(NOLOCK) WHERE AccountID IN (SELECT TOP 1 I.DebitAccount FROM INV_DocDetails I WITH(NOLOCK) WHERE I.InvDocDetailsID= DCC.InvDocDetailsID)) DrAccount,\r\n(SELECT TOP 1 AccountName FROM ACC_Accounts WITH(NOLOCK) WHERE AccountID IN (SELECT TOP 1 I.CreditAccount FROM INV_DocDetails I WITH(NOLOCK) WHERE I.InvDocDetailsID= DCC.InvDocDetailsID)) CrAccount,\r\nNULL CashIn\r\n,CASE WHEN EXISTS (select * from COM_DocPayTerms WITH(NOLOCK) where VoucherNo=D.VoucherNo)\r\nTHEN (select sum(amount) from COM_DocPayTerms WITH(NOLOCK) where VoucherNo=D.VoucherNo and DueDate<=@To)\r\nELSE SUM(AD.amount) END CashOut\r\nfrom ACC_DocDetails AD WITH(NOLOCK)\r\nINNER JOIN INV_DocDetails D WITH(NOLOCK) ON D.InvDocDetailsID=AD.InvDocDetailsID\r\nINNER JOIN COM_DocCCData DCC WITH(NOLOCK) ON DCC.InvDocDetailsID=D.InvDocDetailsID " + p2 + " where AD.documenttypeid=1\r\ngroup by D.DocDate,D.voucherno,DCC.InvDocDetailsID\r\n) AS T\r\n\r\nwhere DocDate>=@From and DocDate<=@To\r\ngroup by DocDate,voucherno,DrAccount,CrAccount\r\n";
			}
			else if (Code == "RPTST_94")
			{
				sql = "DECLARE @From DATETIME,@To DATETIME\r\nSET @From=CONVERT(DATETIME,'" + p1.Split('~')[0] + "')\r\nSET @To=CONVERT(DATETIME,'" + p1.Split('~')[1] + "') ";
				sql += " select D.VoucherNo DocNo,convert(datetime,D.DocDate) DocDate,\r\nCASE WHEN DType.DocumentType=17 THEN D.Amount/2 ELSE D.Amount END Amount,CA.AccountName CreditAccount,DA.AccountName DebitAccount,\r\n                               convert(datetime,S.StartDate) StartDate,convert(datetime,S.EndDate) EndDate,isnull(S.Occurrence,0) NoofOccurrence,\r\n                               case when FreqType=1 then 'Once'  \r\n                               when FreqType=4 then 'Daily'  \r\n                               when FreqType=8 then 'Weekly'  \r\n                               when FreqType=16 or FreqType=32 then 'Monthly' \r\n                               else 'Yearly' end as RecurringType \r\n,(select count(*) from COM_SchEvents with(nolock) where ScheduleID=S.ScheduleID and StatusID=2) CompletedOccurrences\r\n" + p2;
				sql += " from COM_CCSchedules CC with(nolock)\r\n                               inner join COM_Schedules S with(nolock) on CC.ScheduleID=S.ScheduleID\r\n                               inner join ACC_DocDetails D with(nolock) on CC.NodeID=D.DocID \r\n                               inner join ADM_DocumentTypes DType with(nolock) ON DType.CostCenterID=D.CostCenterID\r\n                               left join ACC_Accounts CA with(nolock) on D.CreditAccount=CA.AccountID AND D.CreditAccount>0\r\n                               left join ACC_Accounts DA with(nolock) on D.DebitAccount=DA.AccountID AND D.DebitAccount>0";
				if (!string.IsNullOrWhiteSpace(p3))
				{
					sql += " LEFT JOIN COM_DocCCData AS DCC with(nolock) ON DCC.AccDocDetailsID=D.AccDocDetailsID" + p3;
				}
				sql += " where (CC.CostCenterID between 40000 and 50000)\r\nand (convert(datetime,S.StartDate) BETWEEN @From AND @To\r\nOR convert(datetime,S.EndDate) BETWEEN @From AND @To\r\nOR @From BETWEEN convert(datetime,S.StartDate) AND convert(datetime,S.EndDate))";
				DataSet inventoryScheduleCount = ReportLayout.ReportDataSet("select count(*) CNT from COM_CCSchedules CC with(nolock) inner join ADM_DocumentTypes DType with(nolock) ON DType.CostCenterID=CC.CostCenterID where DType.IsInventory=1", p1.Split('~')[2] == "1");
				if (inventoryScheduleCount.Tables[0].Rows.Count > 0 && Convert.ToInt32(inventoryScheduleCount.Tables[0].Rows[0]["CNT"]) > 0)
				{
					sql += "\r\nUNION ALL\r\nselect D.VoucherNo DocNo,convert(datetime,D.DocDate) DocDate,\r\nD.Gross Amount,CA.AccountName CreditAccount,DA.AccountName DebitAccount,\r\n                               convert(datetime,S.StartDate) StartDate,convert(datetime,S.EndDate) EndDate,isnull(S.Occurrence,0) NoofOccurrence,\r\n                               case when FreqType=1 then 'Once'  \r\n                               when FreqType=4 then 'Daily'  \r\n                               when FreqType=8 then 'Weekly'  \r\n                               when FreqType=16 or FreqType=32 then 'Monthly' \r\n                               else 'Yearly' end as RecurringType \r\n,(select count(*) from COM_SchEvents with(nolock) where ScheduleID=S.ScheduleID and StatusID=2) CompletedOccurrences\r\n" + p2;
					sql += " from COM_CCSchedules CC with(nolock)\r\n                               inner join COM_Schedules S with(nolock) on CC.ScheduleID=S.ScheduleID\r\n                               inner join INV_DocDetails D with(nolock) on CC.NodeID=D.DocID \r\n                               left join ACC_Accounts CA with(nolock) on D.CreditAccount=CA.AccountID\r\n                               left join ACC_Accounts DA with(nolock) on D.DebitAccount=DA.AccountID";
					if (!string.IsNullOrWhiteSpace(p3))
					{
						sql += " LEFT JOIN COM_DocCCData AS DCC with(nolock) ON DCC.InvDocDetailsID=D.InvDocDetailsID" + p3;
					}
					sql += " where (CC.CostCenterID between 40000 and 50000)\r\nand (convert(datetime,S.StartDate) BETWEEN @From AND @To\r\nOR convert(datetime,S.EndDate) BETWEEN @From AND @To\r\nOR @From BETWEEN convert(datetime,S.StartDate) AND convert(datetime,S.EndDate))";
				}
				sql += "\r\nORDER BY StartDate";
			}
			else if (Code == "RPTST_95")
			{
				StringBuilder query = new StringBuilder();
				query.Append(" select S.SchEventID,D.VoucherNo DocNo,convert(datetime,D.DocDate) DocDate,\r\nCASE WHEN DType.DocumentType=17 THEN D.Amount/2 ELSE D.Amount END Amount,CA.AccountName CreditAccount,DA.AccountName DebitAccount,Convert(datetime,S.EventTime) EventTime,\r\n            case when S.StatusID=1 then 'Pending' else 'Completed' end as Status,isnull(S.PostedVoucherNo,'-') PostedDocument,convert(datetime,SCH.StartDate) StartDate,convert(datetime,SCH.EndDate) EndDate" + p3);
				query.Append(" from COM_CCSchedules CC with(nolock)\r\ninner join COM_SCHEVENTS S with(nolock) on CC.ScheduleID=S.ScheduleID\r\ninner join COM_Schedules SCH with(nolock) on CC.ScheduleID=SCH.ScheduleID\r\ninner join ACC_DocDetails D with(nolock) on CC.NodeID=D.DocID \r\ninner join ADM_DocumentTypes DType with(nolock) ON DType.CostCenterID=D.CostCenterID\r\nleft join ACC_Accounts CA with(nolock) on D.CreditAccount=CA.AccountID AND D.CreditAccount>0 \r\nleft join ACC_Accounts DA with(nolock) on D.DebitAccount=DA.AccountID AND D.DebitAccount>0");
				if (!string.IsNullOrWhiteSpace(p1))
				{
					query.Append(" LEFT JOIN COM_DocCCData AS DCC with(nolock) ON DCC.AccDocDetailsID=D.AccDocDetailsID").Append(p1);
				}
				query.Append(" where CC.CostCenterID between 40000 and 50000 and (Convert(datetime,S.EventTime) >='" + p2.Split('~')[2] + "' and Convert(datetime,S.EventTime) <'" + p2.Split('~')[3] + "')");
				if (p2.Split('~')[0] == "1" || p2.Split('~')[0] == "2")
				{
					query.Append(" and S.StatusID=" + p2.Split('~')[0]);
				}
				query.Append("\r\nUNION ALL\r\nselect S.SchEventID,D.VoucherNo DocNo,convert(datetime,D.DocDate) DocDate,\r\nD.StockValue Amount,CA.AccountName CreditAccount,DA.AccountName DebitAccount,Convert(datetime,S.EventTime) EventTime,\r\n                case when S.StatusID=1 then 'Pending' else 'Completed' end as Status,isnull(S.PostedVoucherNo,'-') PostedDocument,convert(datetime,SCH.StartDate) StartDate,convert(datetime,SCH.EndDate) EndDate" + p3);
				query.Append(" from COM_CCSchedules CC with(nolock)\r\ninner join COM_SCHEVENTS S with(nolock) on CC.ScheduleID=S.ScheduleID\r\ninner join COM_Schedules SCH with(nolock) on CC.ScheduleID=SCH.ScheduleID\r\ninner join INV_DocDetails D with(nolock) on CC.NodeID=D.DocID \r\nleft join ACC_Accounts CA with(nolock) on D.CreditAccount=CA.AccountID AND D.CreditAccount>0 \r\nleft join ACC_Accounts DA with(nolock) on D.DebitAccount=DA.AccountID AND D.DebitAccount>0");
				if (!string.IsNullOrWhiteSpace(p1))
				{
					query.Append(" LEFT JOIN COM_DocCCData AS DCC with(nolock) ON DCC.InvDocDetailsID=D.InvDocDetailsID").Append(p1);
				}
				query.Append(" where CC.CostCenterID between 40000 and 50000 and (Convert(datetime,S.EventTime) >='" + p2.Split('~')[2] + "' and Convert(datetime,S.EventTime) <'" + p2.Split('~')[3] + "')");
				if (p2.Split('~')[0] == "1" || p2.Split('~')[0] == "2")
				{
					query.Append(" and S.StatusID=" + p2.Split('~')[0]);
				}
				query.Append(" ORDER BY EventTime");
				DataSet scheduleData = ReportLayout.ReportDataSet(query.ToString(), p2.Split('~')[1] == "1");
				DataView scheduleView = scheduleData.Tables[0].AsDataView();
				string account;
				List<string> debitAccounts = new List<string>();
				List<string> creditAccounts = new List<string>();
				scheduleView.Sort = "SchEventID,DocNo";
				string lastDocNo = null;
				string lastSchEventId = null;
				int i = 0;
				while (i < scheduleView.Count)
				{
					if (lastDocNo == scheduleView[i]["DocNo"].ToString() && lastSchEventId == scheduleView[i]["SchEventID"].ToString())
					{
						scheduleView[i - 1]["Amount"] = Convert.ToDouble(scheduleView[i - 1]["Amount"]) + Convert.ToDouble(scheduleView[i]["Amount"]);
						account = scheduleView[i]["DebitAccount"].ToString();
						if (account.Length > 0 && !debitAccounts.Contains(account))
						{
							if (debitAccounts.Count == 0)
							{
								scheduleView[i - 1]["DebitAccount"] = scheduleView[i]["DebitAccount"].ToString();
							}
							else
							{
								scheduleView[i - 1]["DebitAccount"] = scheduleView[i - 1]["DebitAccount"].ToString() + "," + scheduleView[i]["DebitAccount"].ToString();
							}
							debitAccounts.Add(account);
						}
						account = scheduleView[i]["CreditAccount"].ToString();
						if (account.Length > 0 && !creditAccounts.Contains(account))
						{
							if (creditAccounts.Count == 0)
							{
								scheduleView[i - 1]["CreditAccount"] = scheduleView[i]["CreditAccount"].ToString();
							}
							else
							{
								scheduleView[i - 1]["CreditAccount"] = scheduleView[i - 1]["CreditAccount"].ToString() + "," + scheduleView[i]["CreditAccount"].ToString();
							}
							creditAccounts.Add(account);
						}
						scheduleData.Tables[0].Rows.Remove(scheduleView[i].Row);
					}
					else
					{
						debitAccounts.Clear();
						creditAccounts.Clear();
						lastDocNo = scheduleView[i]["DocNo"].ToString();
						lastSchEventId = scheduleView[i]["SchEventID"].ToString();
						account = scheduleView[i]["DebitAccount"].ToString();
						if (account.Length > 0)
						{
							debitAccounts.Add(account);
						}
						account = scheduleView[i]["CreditAccount"].ToString();
						if (account.Length > 0)
						{
							creditAccounts.Add(account);
						}
						i++;
					}
				}
			}
			else
			{
				if (Code == "RPTST_81")
				{
					return p1;
				}
				if (Code == "RPTST_154")
				{
					StringBuilder notificationQuery = new StringBuilder();
					if (p2 == "1")
					{
						notificationQuery.Append("DECLARE @From FLOAT,@To FLOAT\r\nSET @From=convert(float,convert(datetime,'" + p1.Split('~')[0] + "'))\r\nSET @To=convert(float,convert(datetime,'" + p1.Split('~')[1] + "'))\r\n\r\nselect F.Name Dimension,T.TemplateName,CASE WHEN H.TemplateType=1 THEN 'Email' ELSE 'SMS' END EventType,E.CreatedBy\r\n,CONVERT(DATETIME,H.CreatedDate) EventTime,H.ErrorMessage Message\r\n,CASE WHEN H.StatusID=2 THEN 'Completed' WHEN H.StatusID=3 THEN 'Rejected' ELSE 'Send Error' END SendStatus\r\n,H.[To],H.CC,H.BCC\r\n,case when H.CostCenterID>40000 and H.CostCenterID<50000 then (select DocNo from COM_DOCID with(nolock) WHERE ID=H.NodeID) else null END VoucherNo\r\n,case when H.CostCenterID>40000 and H.CostCenterID<50000 then isnull((select top 1 convert(datetime,DocDate) from INV_DocDetails with(nolock) WHERE CostCenterID=H.CostCenterID and DocID=H.NodeID),(select top 1 convert(datetime,DocDate) from ACC_DocDetails with(nolock) WHERE CostCenterID=H.CostCenterID and DocID=H.NodeID)) else null END DocDate\r\n,case when H.CostCenterID>40000 and H.CostCenterID<50000 then isnull((select top 1 A.AccountName from INV_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.DebitAccount WHERE CostCenterID=H.CostCenterID and DocID=H.NodeID and DocSeqNo=1),(select top 1 A.AccountName from ACC_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.DebitAccount WHERE CostCenterID=H.CostCenterID and DocID=H.NodeID and DocSeqNo=1)) else null END DebitAccount\r\n,case when H.CostCenterID>40000 and H.CostCenterID<50000 then isnull((select top 1 A.AccountName from INV_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.CreditAccount WHERE CostCenterID=H.CostCenterID and DocID=H.NodeID and DocSeqNo=1),(select top 1 A.AccountName from ACC_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.CreditAccount WHERE CostCenterID=H.CostCenterID and DocID=H.NodeID and DocSeqNo=1)) else null END CreditAccount\r\n,TL.Name TemplateLocation\r\nfrom COM_Notif_History H with(nolock)\r\nleft join COM_SchEvents E with(nolock) on E.SchEventID=H.SchEventID\r\nleft join COM_NotifTemplate T with(nolock) ON T.TemplateID=H.TemplateID\r\nleft join ADM_Features F ON F.FeatureID=H.CostCenterID\r\nleft join COM_Location TL with(nolock) ON TL.NodeID=E.LocationID--LOC_ASSG\r\nwhere H.CreatedDate>=@From and H.CreatedDate<(@To+1) " + p3 + "\r\n\r\nUNION ALL--Reports Scheduled\r\nselect 'Reports(Schedule)' Dimension, T.TemplateName,CASE WHEN H.TemplateType=1 THEN 'Email' ELSE 'SMS' END EventType,E.CreatedBy\r\n,CONVERT(DATETIME,H.CreatedDate) EventTime,H.ErrorMessage Message\r\n,CASE WHEN H.StatusID=2 THEN 'Completed' WHEN H.StatusID=3 THEN 'Rejected' ELSE 'Send Error' END SendStatus\r\n,H.[To],H.CC,H.BCC\r\n,null VoucherNo,null DocDate,null DebitAccount,null CreditAccount\r\n,TL.Name TemplateLocation\r\nfrom COM_Notif_History H with(nolock)\r\nleft join COM_SchEvents E with(nolock) on E.SchEventID=H.SchEventID\r\njoin COM_CCSchedules SC ON SC.ScheduleID=E.ScheduleID\r\njoin COM_NotifTemplate T with(nolock) ON SC.NodeID=T.TemplateID\r\njoin ADM_Features F ON F.FeatureID=T.CostCenterID\r\nleft join COM_Location TL with(nolock) ON TL.NodeID=E.LocationID--LOC_ASSG\r\nwhere (E.ScheduleID>0 AND (SC.CostCenterID=47 or SC.CostCenterID=48)) AND T.CostCenterID=50 AND T.StatusID!=384 and H.CreatedDate>=@From and H.CreatedDate<(@To+1)" + p3 + "\r\n\r\nORDER BY EventTime DESC\r\n");
					}
					else
					{
						notificationQuery.Append("DECLARE @From FLOAT,@To FLOAT\r\nSET @From=convert(float,convert(datetime,'" + p1.Split('~')[0] + "'))\r\nSET @To=convert(float,convert(datetime,'" + p1.Split('~')[1] + "'))\r\n\r\nselect E.SchEventID,CONVERT(DATETIME,E.EventTime) EventTime\r\n,F.Name Dimension, T.TemplateName\r\n,CASE WHEN T.TemplateType=1 THEN 'Email' ELSE 'SMS' END EventType\r\n,E.CreatedBy\r\n,CASE WHEN E.StatusID=2 THEN 'Completed' WHEN E.StatusID=3 THEN 'Rejected' WHEN E.StatusID=1 and E.FailureCount>=5 THEN 'Rejected' ELSE 'Pending' END SendStatus\r\n,E.Message,T.[To],T.CC,T.BCC\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then (select DocNo from COM_DOCID with(nolock) WHERE ID=E.NodeID) else null END VoucherNo\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then isnull((select top 1 convert(datetime,DocDate) from INV_DocDetails with(nolock) WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID),(select top 1 convert(datetime,DocDate) from ACC_DocDetails with(nolock) WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID)) else null END DocDate\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then isnull((select top 1 A.AccountName from INV_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.DebitAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1),(select top 1 A.AccountName from ACC_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.DebitAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1)) else null END DebitAccount\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then isnull((select top 1 A.AccountName from INV_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.CreditAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1),(select top 1 A.AccountName from ACC_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.CreditAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1)) else null END CreditAccount\r\n,TL.Name TemplateLocation\r\nfrom COM_SchEvents E with(nolock)\r\nleft join COM_NotifTemplate T with(nolock) ON T.TemplateID=E.TemplateID\r\nleft join ADM_Features F ON F.FeatureID=E.CostCenterID\r\nleft join COM_Location TL with(nolock) ON TL.NodeID=E.LocationID--LOC_ASSG\r\nwhere E.ScheduleID=0 AND E.TemplateID>0 and E.EventTime>=@From and E.EventTime<=@To" + p3 + "\r\nUNION ALL\r\nselect E.SchEventID,CONVERT(DATETIME,E.EventTime) EventTime\r\n,F.Name Dimension, NULL TemplateName\r\n,CASE WHEN E.TemplateType=1 THEN 'Email' ELSE 'SMS' END EventType\r\n,E.CreatedBy\r\n,CASE WHEN E.StatusID=2 THEN 'Completed' WHEN E.StatusID=3 THEN 'Rejected' WHEN E.StatusID=1 and E.FailureCount>=5 THEN 'Rejected' ELSE 'Pending' END SendStatus\r\n,E.Message,E.[To],E.CC,E.BCC\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then (select DocNo from COM_DOCID with(nolock) WHERE ID=E.NodeID) else null END VoucherNo\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then isnull((select top 1 convert(datetime,DocDate) from INV_DocDetails with(nolock) WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID),(select top 1 convert(datetime,DocDate) from ACC_DocDetails with(nolock) WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID)) else null END DocDate\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then isnull((select top 1 A.AccountName from INV_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.DebitAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1),(select top 1 A.AccountName from ACC_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.DebitAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1)) else null END DebitAccount\r\n,case when E.CostCenterID>40000 and E.CostCenterID<50000 then isnull((select top 1 A.AccountName from INV_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.CreditAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1),(select top 1 A.AccountName from ACC_DocDetails D with(nolock) INNER JOIN ACC_Accounts A with(nolock) ON A.AccountID=D.CreditAccount WHERE CostCenterID=E.CostCenterID and DocID=E.NodeID and DocSeqNo=1)) else null END CreditAccount\r\n,TL.Name TemplateLocation\r\nfrom COM_SchEvents E with(nolock)\r\nleft join ADM_Features F ON F.FeatureID=E.CostCenterID\r\nleft join COM_Location TL with(nolock) ON TL.NodeID=E.LocationID\r\nwhere ScheduleID=0 AND E.TemplateID=0 and E.EventTime>=@From and E.EventTime<@To" + p3.Replace("T.TemplateType", "E.TemplateType") + "\r\n\r\nUNION ALL--Reports Scheduled\r\nselect E.SchEventID,CONVERT(DATETIME,E.EventTime) EventTime\r\n,'Reports(Schedule)' Dimension, T.TemplateName\r\n,CASE WHEN T.TemplateType=1 THEN 'Email' ELSE 'SMS' END EventType\r\n,E.CreatedBy\r\n,CASE WHEN E.StatusID=2 THEN 'Completed' WHEN E.StatusID=3 THEN 'Rejected' WHEN E.StatusID=1 and E.FailureCount>=5 THEN 'Rejected' ELSE 'Pending' END SendStatus\r\n,E.Message,T.[To],T.CC,T.BCC\r\n,null VoucherNo\r\n,null DocDate\r\n,null DebitAccount\r\n,null CreditAccount\r\n,TL.Name TemplateLocation\r\nfrom COM_SchEvents E with(nolock)\r\njoin COM_CCSchedules SC ON SC.ScheduleID=E.ScheduleID\r\njoin COM_NotifTemplate T with(nolock) ON SC.NodeID=T.TemplateID\r\njoin ADM_Features F ON F.FeatureID=T.CostCenterID\r\nleft join COM_Location TL with(nolock) ON TL.NodeID=E.LocationID--LOC_ASSG\r\nwhere (E.ScheduleID>0 AND (SC.CostCenterID=47 or SC.CostCenterID=48)) AND T.CostCenterID=50 AND T.StatusID!=384 and E.EventTime>=@From and E.EventTime<=@To" + p3 + "\r\n\r\nORDER BY EventTime DESC\r\n");
					}
					sql = notificationQuery.ToString();
				}
				else
				{
					if (Code == "RPTST_171" || Code == "RPTST_198")
					{
						return p1;
					}
					if (Code == "RPTST_202")
					{
						sql = "SELECT * FROM (\r\nSELECT CASE WHEN RV.FeatureID BETWEEN 40001 AND 49999 THEN 'Document' ELSE 'Report' END FeatureType\r\n,RV.ScreenName,LR.ResourceData\r\n,CASE WHEN RV.FeatureID=498 THEN RV.FeatureActionID WHEN RV.FeatureID=50 THEN FA.FeatureActionTypeID ELSE RV.FeatureID END  FeatureID\r\n,RV.ShowInWeb\r\n,RV.ShowInMobile\r\nFROM ADM_RibbonView RV WITH(NOLOCK) \r\nLEFT JOIN ADM_FeatureAction FA WITH(NOLOCK) ON FA.FeatureActionID=RV.FeatureActionID AND FA.FeatureID=50\r\nLEFT JOIN COM_LanguageResources LR WITH(NOLOCK) ON LR.ResourceID=RV.ScreenResourceID AND LR.LanguageID=1\r\nWHERE (RV.FeatureID BETWEEN 40001 AND 49999 OR RV.FeatureID = 50 OR RV.FeatureID = 498) AND RibbonViewID<>198) AS T";
						if (p1 == "Web")
						{
							sql += " WHERE ShowInWeb=1";
						}
						else if (p1 == "Mobile")
						{
							sql += " WHERE ShowInMobile=1";
						}
						sql += " ORDER BY FeatureID";
					}
					else if (Code == "RPTST_296")
					{
						sql = "DECLARE @sEmpSeqNos NVARCHAR(MAX),@SQL NVARCHAR(MAX)\r\nDECLARE @AsOnDate DATETIME\r\n\r\nSET @sEmpSeqNos='" + p1 + "'\r\nSET @AsOnDate='" + p3 + "'\r\n\r\nDECLARE @EmpGr TABLE(EmpSeqNo BIGINT,GradeID BIGINT)\r\n\r\n--0 GETTING EMPLOYEE MASTERS DATA\r\nSET @SQL='\r\nSELECT NodeID,Code,Name,CONVERT(DATETIME,DOJ) as DOJ,CONVERT(DATETIME,DOB) as DOB,WeeklyOff1,WeeklyOff2,\r\nCONVERT(DATETIME,DORelieve) as DORelieve,CONVERT(DATETIME,OpLeavesAsOn) as OpLeavesAsOn,OpVacationDays,VacDaysPerMonth,VacDaysPeriod\r\nFROM COM_CC50051 WITH(NOLOCK)\r\nWHERE NodeID IN('+@sEmpSeqNos+')\r\nAND StatusID=250 AND IsGroup=0\r\n'\r\nEXEC(@SQL)\r\n\r\n--1 GETTING EMPLOYEE GRADES\r\nIF((SELECT COUNT(*) FROM ADM_CostCenterDef WITH(NOLOCK) WHERE CostCenterID=50051 and SysColumnName ='CCNID53' and IsColumnInUse=1 and UserProbableValues='H')>0)\r\n\tSET @SQL='\tSELECT NodeID as EmpSeqNo,ISNULL(HistoryNodeID,1) as GradeID FROM COM_HistoryDetails WITH(NOLOCK) WHERE NodeID IN('+@sEmpSeqNos+') AND CostCenterID=50051 AND HistoryCCID=50053 \r\n\t\t\t\tAND (CONVERT(DATETIME,FromDate)<=CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@AsOnDate)+''')) AND (CONVERT(DATETIME,ToDate)>=CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@AsOnDate)+''') OR ToDate IS NULL) '\r\nELSE\r\n\tSET @SQL=' SELECT NodeID as EmpSeqNo,ISNULL(CCNID53,1) as GradeID FROM COM_CCCCDATA WITH(NOLOCK) WHERE COSTCENTERID=50051 AND NODEID IN('+@sEmpSeqNos+') '\r\n\r\nINSERT INTO @EmpGr\r\nEXEC(@SQL)\r\nSELECT * FROM @EmpGr\r\n\r\n--2 GETTING VACATION MANAGEMENT DATA BASED ON EMPLOYEE GRADES\r\nSELECT c.dcCCNID53 as GradeID,*\r\nFROM INV_DocDetails a WITH(NOLOCK)\r\nJOIN COM_DOCTextData b WITH(NOLOCK) on a.INVDocDetailsID=b.INVDocDetailsID\r\nJOIN COM_DOCCCData c WITH(NOLOCK) on a.INVDocDetailsID=c.INVDocDetailsID\r\nWHERE a.CostCenterID=40061 AND a.StatusID=369 \r\nAND c.dcCCNID53 IN(1,(Select DISTINCT GradeID FROM @EmpGr))\r\n\r\n--3 GETTING EMPLOYEE VACATIONS DATA\r\nSET @SQL='\r\nSELECT a.VoucherNo,MAX(d.dcAlpha2) as FromDate,MAX(d.dcAlpha3) as ToDate,MAX(d.dcAlpha1) as RejoiningDate,\r\nMAX(CONVERT(FLOAT,ISNULL(d.dcAlpha4,0))) as VacDays,MAX(CONVERT(FLOAT,ISNULL(d.dcAlpha14,0))) as EncashDays,MAX(d.dcAlpha16) as IsEncash\r\nFROM INV_DocDetails a WITH(NOLOCK) \r\nJOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID\r\nJOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID\r\nWHERE a.CostCenterID=40072 and a.StatusID=369\r\nAND ISNUMERIC(ISNULL(dcAlpha4,0))=1 AND ISNUMERIC(ISNULL(dcAlpha14,0))=1\r\nAND b.dcCCNID51 IN('+@sEmpSeqNos+')\r\nGROUP BY a.VoucherNo\r\n'\r\nEXEC(@SQL)";
					}
				}
			}
			return sql;
		}
	}
}
