/*
 * Serves the HTTP endpoints behind the document and voucher screens. Nearly every action builds a
 * positional ArrayList from query values, from a JSON array string, or from
 * RequestObj.getObjArray, passes it with SessionManager.CompanyIndex to a new DBHandler, and wraps
 * the returned DataSet or message/id pair with the base controller's GetDataSetResponse or
 * GetResponse. The position of each list element is the contract with the handler, so reordering
 * values still compiles but changes what the database receives. A few actions build T-SQL text in
 * C# and run it through DBHandler.GetDataSet or ExecuteQuery, and the static GetinvDetails returns
 * a stock-availability query without running it. Most actions turn exceptions into HTTP 200 bodies
 * that start with "ErrorMessage:", so clients must inspect the body.
 */
using System;
using System.Web.Http;
using System.Net.Http;
using System.Data;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PACT.COMMON;
using PACT.DBHandler;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using MelnoTor._0.Auth;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// JwtAuthentication is applied at class level, so every action below runs behind that filter.
    /// The actions shown take the company from SessionManager.CompanyIndex and never from the
    /// request.
    /// </summary>
    [JwtAuthentication]
    public class DocumentController : BaseController
    {
        /// <summary>
        /// Loads the screen definition for a feature through DBHandler.GetDocumentDef. The handler
        /// reads the list by position as FeatureID, UserID, RoleID, LanguageID, which is not the
        /// order of the action's parameters. Any exception becomes a 200 response whose body is
        /// "ErrorMessage:" followed by the exception message, a convention most actions below
        /// share.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetScreenInfo(int UserID, int RoleID, int LanguageID, long FeatureID)
        {
            DataSet dsDocumentInfo = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(FeatureID);
                paramsList.Add(UserID);
                paramsList.Add(RoleID);
                paramsList.Add(LanguageID);
                dsDocumentInfo = dbhandler.GetDocumentDef(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(dsDocumentInfo, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Loads one document's details through GetDocumentDetailsByID. The list order is
        /// FeatureID, Doc, _IsEdit, UserID, LanguageID. When the query string omits _IsEdit it
        /// defaults to 0, and that 0 is still sent, so the handler always receives five values.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetScreenInfo_2(int UserID, int RoleID, int LanguageID, long FeatureID, long Doc, int _IsEdit = 0)
        {
            DataSet dsDocumentInfo = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(FeatureID);
                paramsList.Add(Doc);
                paramsList.Add(_IsEdit);
                paramsList.Add(UserID);
                paramsList.Add(LanguageID);
                dsDocumentInfo = dbhandler.GetDocumentDetailsByID(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(dsDocumentInfo, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Builds an eight-element list for DBHandler.GetDocumentDefinition in this order:
        /// CostCenterID, LocID, DivID, an empty string, UserName, UserID, RoleID, LanguageID. LocID
        /// and DivID are strings and are passed unchanged, including when they are null.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentDefinition(int UserID, int RoleID, int LanguageID, string UserName, int CostCenterID, string LocID, string DivID)
        {
            DataSet dsDocumentDefn = null;
            try
            {
                DBHandler dbhandler = new DBHandler();     
                ArrayList paramsList = new ArrayList();
                paramsList.Add(CostCenterID);
                paramsList.Add(LocID);
                paramsList.Add(DivID);
                // The empty string fills the fourth slot so that UserName and the ids land where
                // the handler reads them. Removing it would shift every later value down by one
                // position.
                paramsList.Add("");
                paramsList.Add(UserName);
                paramsList.Add(UserID);
                paramsList.Add(RoleID);
                paramsList.Add(LanguageID);
                dsDocumentDefn = dbhandler.GetDocumentDefinition(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(dsDocumentDefn, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Resolves the calling user's POS register, business day, shift and touch-screen layout
        /// for document CostCenterID with one T-SQL batch sent through DBHandler.GetDataSet.
        /// Clients read the result sets by position. When the document type uses registers, the
        /// register row or an empty placeholder (SELECT 1 WHERE 1&lt;&gt;1) comes first. Then come
        /// the #RegTouch levels ordered by Level, or a single 1 when no register node was found. If
        /// the profile has no Product (CCID 3) row at its deepest level, a Product row at level
        /// 1000 is added with the register's largest button sizes, defaulting to 50.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPosDetails(int UserID,int RoleID,int LanguageID,string UserName, int CostCenterID)
        {   
            // Register resolution: document types 38, 39 and 50 use registers, and type 18 does
            // when UseasPosReciept is 'true'. The 'Registers' global preference must be numeric
            // and above 50000. The register node is the one mapped to the user in
            // COM_CostCenterCostCenterMap under parent 7. For a user other than 1, whose register
            // dimension appears in 'Dimension List', the node is reset to 0 unless that mapping
            // exists. With no node, the mapping is looked up again without the user check when the
            // document's EnableTouch preference is 'true'.
            try
            {
            // CostCenterID and UserID are C# ints, so they enter the DECLARE lines as numeric
            // literals. Day and shift come from the register's login history, ordered by
            // POSLoginHistoryID. With no history, the day is today as a floored float. A closed
            // day becomes today when LogInasSystemDate is 'true', otherwise the stored day plus
            // one, e.g. 45000 becomes 45001. A closed or missing shift is looked up when
            // 'PosShifts' exceeds 50000: it is the active shift whose ccalpha49–ccAlpha50 times
            // bracket the current time. The lookup can be narrowed by user mapping and by today's
            // UserWiseRegisters documents through column dcCCNID(PosShifts−50000), e.g. 50012
            // gives dcCCNID12.
            string sp = @"  DECLARE @Sql nvarchar(max),@DType bigint,@Day FLOAT,@getregis bit
 DECLARE @RegNodeID BIGINT,@ShiftID BIGINT,@tableName nvarchar(200),@CostCenterID int =" + CostCenterID + " ,@UserID int =" + UserID + @"
 declare @i int, @cnt int,@Value nvarchar(50),@shiftTabName nvarchar(100),@isDayClose bit,@isUserClose int,@isShiftClose bit,@Reg int,@DimensionList nvarchar(max)

set @getregis=0
    SELECT @DType=DocumentType FROM  ADM_DocumentTypes  WITH(NOLOCK)  where CostCenterID=@CostCenterID   

	if(@DType=38 or @DType=39 or @DType=50)
		set @getregis=1
	
	if(@DType=18 and exists(Select PrefValue from COM_DocumentPreferences WITH(NOLOCK) 
	where CostCenterID=@CostCenterID and PrefName='UseasPosReciept' and prefvalue='true'))
		set @getregis=1
		
	if(@getregis=1)
	BEGIN
		set @Reg=0
		Select @Reg=Value from ADM_GlobalPreferences WITH(NOLOCK)    
		where Name='Registers'
		and Value is not null and ISNUMERIC(Value)=1
		if(@Reg>50000)
		BEGIN
			select @tableName=TableName from ADM_Features WITH(NOLOCK)
			where FeatureID=@Reg
			set @RegNodeID=0
			print @tableName
			print @Reg
			--set @@Sql='SELECT @RegNodeID=NOdeID from '+@tableName+' WITH(NOLOCK) where AliasName='''+@Lic+''''			
			--exec sp_executesql @Sql,N'@RegNodeID BIGINT OUTPUT' ,@RegNodeID OUTPUT
			
			--if(@RegNodeID=0)
			--BEGIN
			--	declare @ind int
			--	set @ind=Charindex('~',@Lic,0)
			--	set @Lic=Substring(@Lic,0,@ind) 
 
			--	set @Sql='SELECT @RegNodeID=NOdeID from '+@tableName+' WITH(NOLOCK) where AliasName='''+@Lic+''''			
			--	exec sp_executesql @Sql,N'@RegNodeID BIGINT OUTPUT' ,@RegNodeID OUTPUT
			--END
			
			set @Sql=''
			select @Sql=Value from ADM_GlobalPreferences with(nolock) where Name ='Dimension List'
   		
			declare  @TblList TABLE (Dimensions int)    
			INSERT INTO @TblList    
			exec spsplitstring @Sql,',' 
			
			select @RegNodeID=NodeID from COM_CostCenterCostCenterMap WITH(NOLOCK)
					where ParentCostCenterID=7 and ParentNodeID=@UserID and CostCenterID=@Reg
					
			print @RegNodeID
		
			if(@UserID<>1 and EXISTS(SELECT Dimensions FROM @TblList WHERE Dimensions=@Reg))
			BEGIN
				if not exists(select * from COM_CostCenterCostCenterMap WITH(NOLOCK)
					where ParentCostCenterID=7 and ParentNodeID=@UserID and CostCenterID=@Reg)
					set @RegNodeID=0
			END
			
			
			if(@RegNodeID>0)
			BEGIN
				declare @StartTime time,@EndTime time--,@PosSessionID bigint
				
				--select @PosSessionID=POSLoginHistoryID,@Day=[Day] from POS_loginHistory WITH(NOLOCK) 
				--where RegisterNodeID=@RegNodeID
				--order by POSLoginHistoryID
				
				--if(@Day is not null and @Day < Floor(convert(float,getdate())))
				--begin
				--	if not exists (select DocNo from com_docid with(nolock) where PosSessionID= @PosSessionID)
				--	begin
				--		update POS_loginHistory set [IsDayClose]=1,isShiftClose=1,IsUserClose=1 where POSLoginHistoryID=@PosSessionID
				--	end
				--end
				
				select @Day=[Day],@isDayClose=[IsDayClose],@isShiftClose=isShiftClose,@ShiftID=ShiftNodeID,@isUserClose=IsUserClose
				from POS_loginHistory WITH(NOLOCK) 
				where RegisterNodeID=@RegNodeID
				order by POSLoginHistoryID
				
			    if(@Day is null)
					set @Day=Floor(convert(float,getdate()))
				else if (@isDayClose=1)
				begin
					
					if exists (Select PrefValue from COM_DocumentPreferences WITH(NOLOCK)    
					where CostCenterID=@CostCenterID and PrefName='LogInasSystemDate' and PrefValue='true')
						set @Day=Floor(convert(float,getdate()))
					else
						set @Day=@Day+1
				end
					
				set @i=0
				Select @i=Value from ADM_GlobalPreferences WITH(NOLOCK)    
				where Name='PosShifts' and Value is not null and ISNUMERIC(Value)=1
				
				if((@isShiftClose is null or @isShiftClose=1) and @i>50000)
				begin
					set @ShiftID=0
					select @shiftTabName=TableName from ADM_Features WITH(NOLOCK)
					where FeatureID=@i
					
					set @Sql='declare @stat int
                       select @stat=statusid from com_status WITH(NOLOCK)
                       where costcenterid='+convert(nvarchar(max),@i)+' and status=''In Active''
                       
                       SELECT @ShiftID=SH.NodeID,@StartTime=SH.ccalpha49,@EndTime=SH.ccAlpha50 from '+@shiftTabName+' SH WITH(NOLOCK)'
					
					if (@UserID<>1 AND EXISTS (SELECT Dimensions FROM @TblList WHERE Dimensions=@i))
					BEGIN
						set @Sql=@Sql+' JOIN COM_CostCenterCostCenterMap CCM WITH(NOLOCK) ON CCM.ParentCostCenterID=7 AND CCM.ParentNodeID='+CONVERT(NVARCHAR,@UserID)
						set @Sql=@Sql+' AND CCM.NodeID=SH.NodeID AND CCM.CostCenterID='+CONVERT(NVARCHAR,@i)
					END
					
					
					set @Sql=@Sql+' where ISDATE(SH.ccalpha49)=1 and ISDATE(SH.ccAlpha50)=1 and SH.statusid<>@stat
					and convert(time,getdate()) between CONVERT(time,SH.ccalpha49) and  CONVERT(time,SH.ccAlpha50)'
					
					Select @DimensionList=Value from ADM_GlobalPreferences WITH(NOLOCK) where Name='UserWiseRegisters' and Value is not null
					if (@DimensionList is not null AND @DimensionList<>'' AND CONVERT(INT,@DimensionList) >0 )
					begin
						DECLARE @TEMPSql NVARCHAR(MAX),@ShiftIDS NVARCHAR(MAX)
						SET @TEMPSql='SELECT @ShiftIDS=STUFF((SELECT DISTINCT '',''+CONVERT(NVARCHAR,CCD.dcCCNID'+CONVERT(NVARCHAR,(@i-50000))+') 
								FROM INV_DocDetails IDD WITH(NOLOCK) 
								JOIN COM_DocCCData CCD WITH(NOLOCK) ON CCD.InvDocDetailsID=IDD.InvDocDetailsID
								WHERE IDD.DocDate=FLOOR(CONVERT(FLOAT,GETDATE())) AND IDD.CostCenterID='+@DimensionList+' 
								AND CCD.UserID ='+CONVERT(NVARCHAR,@UserID)+'
								ORDER BY 1 FOR XML PATH ('''')),1,1,'''')'
						
						exec sp_executesql @TEMPSql,N'@ShiftIDS NVARCHAR(MAX) OUTPUT',@ShiftIDS OUTPUT		
						
						IF(@ShiftIDS is null OR  @ShiftIDS='')
							SET @ShiftIDS='0'
						set @Sql=@Sql+' AND SH.NodeID IN('+@ShiftIDS+')'
					END
							print @Sql
					exec sp_executesql @Sql,N'@ShiftID BIGINT OUTPUT,@StartTime  nvarchar(50) OUTPUT,@EndTime  nvarchar(50) OUTPUT' ,@ShiftID OUTPUT,@StartTime OUTPUT,@EndTime OUTPUT
				end
				
				if(@ShiftID is null or @i=0)
					set @ShiftID=0
					
				if(@i>50000)
				begin
				    select @shiftTabName=TableName from ADM_Features WITH(NOLOCK)
					where FeatureID=@i
					
					set @Sql='SELECT @StartTime=convert(time,isnull(ccalpha49,GETDATE())),@EndTime=convert(time,isnull(ccAlpha50,GETDATE())) from '+@shiftTabName+' WITH(NOLOCK) 
						where NodeID='+convert(nvarchar,@ShiftID)		
						print @Sql		
					exec sp_executesql @Sql,N'@StartTime time OUTPUT,@EndTime time OUTPUT',@StartTime OUTPUT,@EndTime OUTPUT
				end
				
				if @StartTime is null
					set @StartTime=convert(time,getdate())
				if @EndTime is null	
					set @EndTime=convert(time,getdate())
				
				if(@isDayClose=0 and @isShiftClose=0)
					set @Sql='SELECT a.NOdeID,COde,Name,0 IsShiftStart,r.PaymentModes,'+convert(nvarchar,@ShiftID)+' ShiftID,convert(datetime,'+CONVERT(nvarchar,@day)+') Day,RightPanelWidth,RowSize,TouchScreen,'''+convert(nvarchar,@StartTime)+''' StartTime,'''+convert(nvarchar,@EndTime)+''' EndTime,b.*,r.ActionHeight,r.ActionWidth from '+@tableName+' a WITH(NOLOCK) 
					join com_ccccdata b WITH(NOLOCK) on a.NOdeID=b.NOdeID
					left join ADM_RegisterPreferences r WITH(NOLOCK) on  a.NOdeID=r.RegisterID
					where b.costcenterid='+CONVERT(nvarchar,@Reg)+' and a.NOdeID='+convert(nvarchar(max),@RegNodeID)
				ELSE
					set @Sql='SELECT a.NOdeID,COde,Name,1 IsShiftStart,r.PaymentModes,'+convert(nvarchar,@ShiftID)+' ShiftID,convert(datetime,'+CONVERT(nvarchar,@day)+') Day,RightPanelWidth,RowSize,TouchScreen,'''+convert(nvarchar,@StartTime)+''' StartTime,'''+convert(nvarchar,@EndTime)+''' EndTime,b.*,r.ActionHeight,r.ActionWidth from '+@tableName+' a WITH(NOLOCK) 
					join com_ccccdata b WITH(NOLOCK) on a.NOdeID=b.NOdeID 
					left join ADM_RegisterPreferences r WITH(NOLOCK) on  a.NOdeID=r.RegisterID
					where b.costcenterid='+CONVERT(nvarchar,@Reg)+' and a.NOdeID='+convert(nvarchar(max),@RegNodeID)
					print @Sql
				exec(@Sql)
			END
			ELSE
				SELECT 1 WHERE 1<>1				
		END
		ELSE
			SELECT 1 WHERE 1<>1		
	END	


	if (@RegNodeID is null or @RegNodeID=0) and exists(Select PrefValue from COM_DocumentPreferences WITH(NOLOCK)
	where PrefName='EnableTouch' and CostCenterID=@CostCenterID and prefvalue='true')
	BEGIN	
		set @Reg=0
		Select @Reg=Value from ADM_GlobalPreferences WITH(NOLOCK) where Name='Registers'
		and Value is not null and ISNUMERIC(Value)=1
		if(@Reg>50000)
		BEGIN
			select @tableName=TableName from ADM_Features WITH(NOLOCK)
			where FeatureID=@Reg
			set @RegNodeID=0
			
			select @RegNodeID=NodeID from COM_CostCenterCostCenterMap WITH(NOLOCK)
					where ParentCostCenterID=7 and ParentNodeID=@UserID and CostCenterID=@Reg
					
			print @RegNodeID
			--set @Sql='SELECT @RegNodeID=NOdeID from '+@tableName+' WITH(NOLOCK) where AliasName='''+@Lic+''''			
			--exec sp_executesql @Sql,N'@RegNodeID BIGINT OUTPUT' ,@RegNodeID OUTPUT
		END	
	END	
	
    if(@RegNodeID is not null and @RegNodeID>0)	
    begin
		select a.CCID,a.Filter,a.[Level],a.Map,a.ParentCCID,case when f.Name is null then 'Product' else f.Name end Name,r.ButtonHeight,r.ButtonWidth,
		isnull((select IsColumnInUse FROM ADM_CostCenterDef with(nolock)
		where costcenterid=(case when a.CCID<0 then 3 else a.CCID end) and  syscolumnname='ccnid' + convert(nvarchar,(a.ParentCCID - 50000))),0) ColumnInUse
		,r.ActionHeight,r.ActionWidth 
		into #RegTouch
		from ADM_POSLevelsProfiles a WITH(NOLOCK)
		left join ADM_Features f WITH(NOLOCK) on a.CCID=f.FeatureID
		join ADM_RegisterPreferences r with(nolock) on a.ProfileID=r.LevelProfile
		where  r.RegisterID=@RegNodeID
		order by Level	
		
		if not exists (select * from #RegTouch where CCID=3 and [Level]=(select max([Level]) from #RegTouch))
			insert into #RegTouch
			select 3,null Filter,1000,0 Map,null ParentCCID,'Product' Name
			,isnull((select max(ButtonHeight) from ADM_RegisterPreferences with(nolock) where RegisterID=@RegNodeID ),50) ButtonHeight
			,isnull((select max(ButtonWidth) from ADM_RegisterPreferences with(nolock) where RegisterID=@RegNodeID ),50) ButtonWidth,
			isnull((select top 1 IsColumnInUse FROM ADM_CostCenterDef with(nolock)
			where costcenterid=3 and  ColumnCostCenterID=((select CCID from ADM_POSLevelsProfiles a WITH(NOLOCK) where PosLevelsProfileID=(select max(a.PosLevelsProfileID)
			from ADM_POSLevelsProfiles a WITH(NOLOCK)
			join ADM_Features f WITH(NOLOCK) on a.CCID=f.FeatureID
			join ADM_RegisterPreferences r with(nolock) on a.ProfileID=r.LevelProfile
			where  r.RegisterID=@RegNodeID))) order by IsColumnInUse desc),0) ColumnInUse,0 ActionHeight,0 ActionWidth
		
		select * from #RegTouch
		order by Level
	end
	else	
		select 1 
  ";
                // The batch text must be the first element, followed by UserID and LanguageID.
                // getDistribution and GetCCValues build the same three-element shape for their ad
                // hoc SQL.
                ArrayList listscreenInfo = new ArrayList();
                listscreenInfo.Add(sp);
                listscreenInfo.Add(UserID);
                listscreenInfo.Add(LanguageID);
                DBHandler dbhandler = new DBHandler();
                DataSet ds = dbhandler.GetDataSet(SessionManager.CompanyIndex, listscreenInfo);
                // A DataSet with no tables is not passed to GetDataSetResponse. It is answered
                // with the 200 string "ErrorMessage:No DataTable.".
                if (ds.Tables.Count > 0)
                {
                    return GetDataSetResponse(ds, null);
                }
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + "No DataTable.");
            }
            catch (Exception ex)
            {
                // Unlike most actions, this one logs the stack trace and answers with HTTP 500
                // whose body is the stack trace instead of the exception message.
                Logger.ErrorLog("VoucherGenerator:: GetPosDetails" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Asks DBHandler.GetCurrentCodeNumber for the current code number of a cost center and
        /// prefix. A null Prefix is sent as an empty string, so the handler always gets four
        /// values: CostCenterID, Prefix, UserID, LanguageID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCurrentCodeNumber(int UserID, int LanguageID, int CostCenterID, string Prefix)
        {
            DataSet dsCurrentCodeNumber = null;
            try
            {
                DBHandler dbhandler = new DBHandler();     
                ArrayList paramsList = new ArrayList();
                paramsList.Add(CostCenterID);
                paramsList.Add(Prefix == null ? "" : Prefix);
                paramsList.Add(UserID);
                paramsList.Add(LanguageID);
                dsCurrentCodeNumber = dbhandler.GetCurrentCodeNumber(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(dsCurrentCodeNumber, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Loads one saved document for editing, by prefix and number or by DocID, with IsPrevNext
        /// and LockWhere passed through to the handler. IsInv chooses the store: 0 reads an
        /// accounting document through GetAccDocument, and any other value reads an inventory
        /// document through GetInvDocument. Both receive the same ten-element list in the order
        /// built below.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEditData(int UserID, int RoleID, string UserName, int LangID, int CostCenterID, string docprefix,
            string docnumber, string IsPrevNext, long DocID, string LockWhere, int IsInv)
        {
            DataSet dsEditData = null;
            try
            {
                DBHandler dbhandler = new DBHandler();         
                ArrayList paramsList = new ArrayList();
                paramsList.Add(CostCenterID);
                // Null docprefix and docnumber become empty strings, and a null IsPrevNext becomes
                // "0". LockWhere is added as received, so it may reach the handler as null.
                paramsList.Add(docprefix != null ? docprefix : "");
                paramsList.Add(docnumber != null ? docnumber : "");
                paramsList.Add(IsPrevNext != null ? IsPrevNext : "0");
                paramsList.Add(DocID);
                paramsList.Add(LockWhere);
                paramsList.Add(UserID);
                paramsList.Add(RoleID);
                paramsList.Add(UserName);
                paramsList.Add(LangID);
                // Only the value 0 selects the accounting path; 1, 2 or -1 all go to the inventory
                // handler.
                if (IsInv == 0)
                {
                    dsEditData = dbhandler.GetAccDocument(SessionManager.CompanyIndex, paramsList);
                }
                else
                {
                    dsEditData = dbhandler.GetInvDocument(SessionManager.CompanyIndex, paramsList);
                }
                return GetDataSetResponse(dsEditData, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Posts a bounce entry from the client's RequestObj. TempDocID starts at 0 and is passed
        /// by ref. If the handler leaves it unchanged, the client receives 0 together with the
        /// returned message.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetBouncePosting([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();
                // getObjArray supplies the whole positional list, so the client decides element
                // order for this call and for the other RequestObj-based saves below.
                string msg = dbhandler.SetBouncePosting(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetResponse(msg, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Saves a temporary accounting document from the body's object array. The handler's
        /// message and the id it writes into TempDocID are returned together through GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetTempAccDocument([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();

                string msg = dbhandler.SetTempAccDocument(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetResponse(msg, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Saves an inventory document. Unlike the accounting save, the handler returns a DataSet,
        /// so the response is built with GetDataSetResponse and carries TempDocID alongside the
        /// tables.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetTempInvDocument([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();
                // The Stopwatch wraps only the database call, so the logged figure measures the
                // save itself and not request parsing or response building. Both Elapsed and
                // ElapsedMilliseconds are written to the info log.
                Stopwatch d = new Stopwatch();
                d.Start();
                DataSet ds = dbhandler.SetTempInvDocument(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                d.Stop();
                Logger.InfoLog("       :::: Saving Document End Time  ::   :::: " + d.Elapsed.ToString() + "  Millisecond ::: " + d.ElapsedMilliseconds.ToString());
                return GetDataSetResponse(ds, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Bulk form of the inventory save. It returns the handler's DataSet together with the id
        /// written into TempDocID and does no timing or logging.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetTempBulkInvDoc([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();
                DataSet ds = dbhandler.SetTempBulkInvDoc(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetDataSetResponse(ds, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Updates several inventory documents in one handler call. The reply is a message and id
        /// pair, not a DataSet.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage BulkUpdateInvDocument([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();

                string msg = dbhandler.BulkUpdateInvDocument(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetResponse(msg, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Final posting of an accounting voucher from the body's object array. The handler's
        /// message and TempDocID are returned through GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage PostVoucherSave([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();
                string msg = dbhandler.PostVoucherSave(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetResponse(msg, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Final posting of an inventory document, using the same message and id contract as
        /// PostVoucherSave.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage PostInventoryDocument([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();
                string msg = dbhandler.PostInventoryDocument(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetResponse(msg, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// The id list comes from the body's p1 and the user and language from the query string.
        /// The handler sees them in that order, and p1 is passed exactly as the client sent it.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetListViewDataByIDs([FromBody] RequestObj Query, int UserID, int LangID)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(Query.p1);
                paramsList.Add(UserID);
                paramsList.Add(LangID);                
                ds = dbhandler.GetListViewDataByIDs(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Calculates a due date. The list order is NodeId, LocationID, DivisionID, DimensionID,
        /// UserID, LangID, and it must match what GetDocDueDate reads.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocDueDate(int UserID, int LangID, long NodeId, int LocationID, int DivisionID, int DimensionID)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(NodeId);
                paramsList.Add(LocationID);
                paramsList.Add(DivisionID);
                paramsList.Add(DimensionID);
                paramsList.Add(UserID);
                paramsList.Add(LangID);
                ds = dbhandler.GetDocDueDate(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// From here on, many actions take one param string that holds a JSON array. Json.NET turns
        /// it into an ArrayList in the client's order, with integers as Int64 and text as string,
        /// and DBHandler reads that list by position. Invalid JSON throws, and this action returns
        /// the exception as an ErrorMessage string.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetChequeReturnHistory(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetChequeReturnHistory(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the JSON array to DBHandler.GetLinkDetails. Errors follow the ErrorMessage
        /// convention.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkDetails(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetLinkDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs a stored procedure named by spName, with values taken from the JSON array in the
        /// request body. A missing spName is replaced with an empty string before the call, so the
        /// handler never receives null for it.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetData(string spName, [FromBody] string param)
        {
            DataSet ds = null;
            try
            {
                spName = spName == null ? "" : spName;
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetData(SessionManager.CompanyIndex, paramsList, spName);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Fetches reference data from a positional JSON array through GetReferenceData.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReferenceData(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetReferenceData(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same IsInv split as GetEditData, but the list comes straight from JSON. To get the same
        /// read, a client must send the ten values in the order GetEditData builds them.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEditDataCopy(int IsInv, string param)
        {
            DataSet dsEditData = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                if (IsInv == 0)
                {
                    dsEditData = dbhandler.GetAccDocument(SessionManager.CompanyIndex, paramsList);
                }
                else
                {
                    dsEditData = dbhandler.GetInvDocument(SessionManager.CompanyIndex, paramsList);
                }
                return GetDataSetResponse(dsEditData, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Loads a specific version of a document. IsInv 0 selects GetAccDocumentByVersion and any
        /// other value selects GetInvDocumentByVersion, with the JSON array passed through
        /// unchanged.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEditDataByVersion(int IsInv, string param)
        {
            DataSet dsEditData = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                if (IsInv == 0)
                {
                    dsEditData = dbhandler.GetAccDocumentByVersion(SessionManager.CompanyIndex, paramsList);
                }
                else
                {
                    dsEditData = dbhandler.GetInvDocumentByVersion(SessionManager.CompanyIndex, paramsList);
                }
                return GetDataSetResponse(dsEditData, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Suspends an accounting (IsInv 0) or inventory document. There is no try/catch here, so
        /// bad JSON or a handler exception leaves the action instead of becoming an ErrorMessage
        /// string. node can be read uninitialised because both branches assign it through out.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SuspentDocument(int IsInv, string param)
        {
            string msg = null;
            long node;
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            if (IsInv == 0)
            {
                msg = dbhandler.SuspendAccDocument(SessionManager.CompanyIndex, paramsList, out node);
            }
            else
            {
                msg = dbhandler.SuspendInvDocument(SessionManager.CompanyIndex, paramsList, out node);
            }
            return GetResponse(msg, node);
        }

        /// <summary>
        /// Deletes an accounting (IsInv 0) or inventory document and returns the handler's message
        /// with the node it outputs. Like SuspentDocument, it has no exception handling of its own.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteDocument(int IsInv, string param)
        {
            string msg = null;
            long node;
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            if (IsInv == 0)
            {
                msg = dbhandler.DeleteAccDocument(SessionManager.CompanyIndex, paramsList, out node);
            }
            else
            {
                msg = dbhandler.DeleteInvDocument(SessionManager.CompanyIndex, paramsList, out node);
            }
            return GetResponse(msg, node);
        }

        /// <summary>
        /// Returns a document's history rows for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentHistory(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetDocumentHistory(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the revision history of a document through GetReviseHistory.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReviseHistory(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetReviseHistory(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns address data for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAddressData(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetAddressData(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns AR/AP details through GetArApDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetArApDetails(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetArApDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Saves a draft from the body's object array. The handler outputs the node through out,
        /// and it goes back with the message.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetDocumentDraft([FromBody] RequestObj req)
        {
            try
            {
                DBHandler dbhandler = new DBHandler();
                long node;
                string msg = dbhandler.SetDocumentDraft(SessionManager.CompanyIndex, req.getObjArray(), out node);
                return GetResponse(msg, node);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Lists saved drafts for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentDrafts(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetDocumentDrafts(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Deletes a draft. TempDocID starts at -1 and is passed by ref. The response always
        /// carries an empty message and whatever id the handler leaves, so -1 reaches the client
        /// when the handler does not change it.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteDocumentDraft(string param)
        {
            DataSet ds = null;
            try
            {
                long TempDocID = -1;
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.DeleteDocumentDraft(SessionManager.CompanyIndex, paramsList, ref TempDocID);
                return GetResponse("", TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Checks whether a batch exists. Like the lookups that follow, it has no try/catch, so
        /// deserialisation or database errors leave the action unhandled.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage IsBatchExists(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.IsBatchExists(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns job details for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetjobDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetjobDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns bill-of-materials details through GetBomDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBomDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetBomDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns on-hand quantities for the products named in the JSON parameters.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductQtyOnHand(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetProductQtyOnHand(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns product link details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductLinkDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetProductLinkDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the component details of a kit product.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetKitProductDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetKitProductDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns substitute products through GetSubtituteProducts, the handler's own spelling.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetSubtituteProducts(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetSubtituteProducts(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns case link details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCaseLinkDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetCaseLinkDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the files attached to a cost-center node.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterNodeFiles(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetCostCenterNodeFiles(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Sets a document link status. The handler also writes an id through out, but the response
        /// is built from the DataSet alone.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SetDocLinkStatus(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            long TempDocID;
            DataSet ds = dbhandler.SetDocLinkStatus(SessionManager.CompanyIndex, paramsList, out TempDocID);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the status-change history of a document.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocStatusHistory(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDocStatusHistory(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns link definition details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkDefDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetLinkDefDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns product bundle rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductBundle(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetProductBundle(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// JSON form of the bill-wise check. IsBillWiseAccount further below calls the same handler
        /// with AccountID, UserID, LangID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage IsAccountBillWise(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.IsAccountBillWise(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the reconcile average rate for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReconcileAvgRate(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetReconcileAvgRate(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns test cases through GetTestCases.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetTestCases(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetTestCases(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns quantity adjustment details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetQtyAdjustmentDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetQtyAdjustmentDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns LC bills.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLCBills(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetLCBills(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Calls the handler method spelled GetDocDetailsBYInvDetID, whose name differs in case
        /// from this action's name.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDetailsByInvDetID(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDocDetailsBYInvDetID(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns bill-wise data for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBillWiseData(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetBillWiseData(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns payment term details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPaymentTermDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetPaymentTermDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the bins available for each product.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductwiseBins(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetProductwiseBins(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns temporary batches.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetTempBatches(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetTempBatches(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the document's budget definition.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentBudgetDefn(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDocumentBudgetDefn(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the budget already used by documents.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocsUsedBudget(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDocsUsedBudget(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Reads a document's recurrence settings.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentRecurrence(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDocumentRecurrence(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Saves recurrence settings from the body's object array and returns the handler's message
        /// with TempDocID.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetDocumentRecurrence([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();
                string msg = dbhandler.SetDocumentRecurrence(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetResponse(msg, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Deletes recurrence settings and returns the handler's message with the node it outputs.
        /// It has no exception handling of its own.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteDocumentRecurrence(string param)
        {
            long Node;
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            string msg = dbhandler.DeleteDocumentRecurrence(SessionManager.CompanyIndex, paramsList, out Node);
            return GetResponse(msg, Node);
        }

        /// <summary>
        /// Marks documents as posted. The id written through out is not part of the DataSet
        /// response.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SetPostedDocuments(string param)
        {
            long TempID;
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.SetPostedDocuments(SessionManager.CompanyIndex, paramsList, out TempID);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns documents still awaiting approval.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetUnApprovedDocuments(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetUnApprovedDocuments(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns PDC documents for the dashboard.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDashPDCDocuments(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDashPDCDocuments(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Changes a document's status and replies with the handler's DataSet.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SetDocStatus(string param)
        {
            long TempID;
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.SetDocStatus(SessionManager.CompanyIndex, paramsList, out TempID);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns documents for the JSON filter values.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAllDocuments(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetAllDocuments(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the voucher list for a document.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocVouchersList(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDocVouchersList(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns information for bulk document screens.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBulkDocumentInfo(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetBulkDocumentInfo(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns GST posting details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetGSTPostingDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetGSTPostingDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns LC TR analysis rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLCTRAnalysis(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetLCTRAnalysis(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns copy-link details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCopyLinkDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetCopyLinkDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Looks up details by document number.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDetailsByDocno(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDetailsByDocno(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Runs the negative-stock check for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CheckNegativeStock(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.CheckNegativeStock(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Runs the reorder-level check.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CheckReorderLevel(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.CheckReorderLevel(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns batch details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBatchDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetBatchDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns BOE rows through GetBOEs.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBOEs(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetBOEs(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Finds products by stock code.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductByStockCode(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetProductByStockCode(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns PSP products.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPSPProducts(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetPSPProducts(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Posting check whose arguments arrive as JSON array text in the body's p1. That text is
        /// deserialized here, not by getObjArray, so the client must send a string and not a
        /// structured list.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage CheckInvPosting([FromBody] RequestObj obj)
        {
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            string param2 = obj.p2;
            DBHandler dbhandler = new DBHandler();
            DataSet ds = dbhandler.CheckInvPosting(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns the profile data for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage getProfileBasedon(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.getProfileBasedon(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns schemes. From here on most lookups use the ErrorMessage catch again.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetSchemes(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();                     
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetSchemes(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns document prefixes.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentPrefix(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetDocumentPrefix(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the users assigned for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAssignedUsers(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetAssignedUsers(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns asset details linked to a product.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAssetDetByProduct(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetAssetDetByProduct(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs the credit-limit check through CheckCreditLimit.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CheckCreditLimit(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.CheckCreditLimit(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        [HttpGet]
        public HttpResponseMessage getDistribution(int UserID, int RoleID, int LanguageID, string cols, string Vno, bool IsCredit, long accid, string SeqNo)
        {
            Logger.InfoLog("Voucher Generator:: Inside getDistribution");
            // The ids are written to SessionManager before the try, and the handler list later
            // reads UserID and LanguageID back from SessionManager, not from the arguments.
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            try
            {
                // Each single quote in Vno is doubled before it goes inside a quoted literal, e.g.
                // ab'c becomes ab''c. SeqNo must parse as a 64-bit integer, so a non-numeric value
                // throws and returns as an ErrorMessage string.
                string safeVno = (Vno ?? string.Empty).Replace("'", "''");
                string safeSeqNo = Convert.ToInt64(SeqNo).ToString();
                // cols must be empty or a run of comma-led names with optional dots, e.g.
                // ",c.dcCCNID2,c.dcCCNID5". It is appended both after amt in the select list and
                // after voucherno in the group by, which is why each entry carries its own leading
                // comma. A bare name without a comma throws ArgumentException.
                if (!Regex.IsMatch(cols ?? string.Empty, @"^(\s*,\s*[\w\.]+)*\s*$"))
                    throw new ArgumentException("cols");
                ArrayList paramsList = new ArrayList();
                // accid is a long, and the account column is chosen by IsCredit in both queries
                // the same way. With empty cols, each query returns one summed row for the
                // voucher.
                paramsList.Add(@"select sum(amount) amt" + cols + @" from acc_docdetails a with(nolock) 
            join com_docccdata c on a.invdocdetailsID=c.invdocdetailsID where voucherno='" + safeVno + @"' 
            and " + (IsCredit ? "DebitAccount=" : "CreditAccount=") + accid.ToString() + @"
            group by voucherno" + cols + @"
            if(@@rowcount=0)
            BEGIN
                select sum(amount) amt" + cols + @" from acc_docdetails a with(nolock) 
                join com_docccdata c on a.accdocdetailsID=c.accdocdetailsID where voucherno='" + safeVno + @"' 
                and a.DocSeqNo=" + safeSeqNo + @"
                and " + (IsCredit ? "DebitAccount=" : "CreditAccount=") + accid.ToString() + @"
                group by voucherno" + cols + " END");
                paramsList.Add(SessionManager.UserID);
                paramsList.Add(SessionManager.LanguageID);            
                DBHandler dbhandler = new DBHandler();
                DataSet ds = dbhandler.GetDataSet(SessionManager.CompanyIndex, paramsList);
                Logger.InfoLog("Voucher Generator: DBH.getDistribution ");
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns POS cash figures for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPOSCash(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetPOSCash(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns account balances through GetAccBalance.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAccBalance(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetAccBalance(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns currency exchange data.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCurrencyExchange(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetCurrencyExchange(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Finds accounts by reference.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAccountByRef(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetAccountByRef(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns linked-document details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkDocDetails(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetLinkDocDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns product type details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductTypeDetails(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetProductTypeDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns product details through GetpDOCProductDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetpDOCProductDetails(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetpDOCProductDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the price for a unit.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPriceofUnit(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetPriceofUnit(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns price and tax data.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPriceTax(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetPriceTax(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns cross-dimension link details. The company used is SessionManager.CompanyIndex.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCrossDimLinkDetails(int CompanyIndex, string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetCrossDimLinkDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns cost-center list view ids.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCCListViewDataID(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetCCListViewDataID(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks up document details by voucher number. The list order is VNO, CCID, LangID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocDetailsByVoucherNO(int LangID, string VNO, int CCID)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(VNO);
                paramsList.Add(CCID);
                paramsList.Add(LangID);
                ds = dbhandler.GetDocDetailsByVoucherNO(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks up an inventory detail row by InvDocDetailsID, followed by LangID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocDetailsByInvID(int LangID, long InvDocDetailsID)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(InvDocDetailsID);
                paramsList.Add(LangID);
                ds = dbhandler.GetDocDetailsByInvID(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks up an accounting detail row by AccDocDetailsID, followed by LangID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocDetailsByAccID(int LangID, long AccDocDetailsID)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(AccDocDetailsID);
                paramsList.Add(LangID);
                ds = dbhandler.GetDocDetailsByAccID(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Query-string form of IsAccountBillWise. It builds AccountID, UserID, LangID and calls
        /// the same DBHandler.IsAccountBillWise, so a JSON caller of the other action has to send
        /// those three values in this order.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage IsBillWiseAccount(int UserID, int LangID, long AccountID)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(AccountID);
                paramsList.Add(UserID);
                paramsList.Add(LangID);
                ds = dbhandler.IsAccountBillWise(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns bill-wise dimension details. The list order is AccountID, VoucherNo, ccid,
        /// UserID, LangID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBillwiseCCDetails(int UserID, int LangID, long AccountID, string VoucherNo, int ccid)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(AccountID);
                paramsList.Add(VoucherNo);
                paramsList.Add(ccid);
                paramsList.Add(UserID);
                paramsList.Add(LangID);
                ds = dbhandler.GetBillwiseCCDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same five-value layout as GetBillwiseCCDetails, sent to the cheque-return
        /// handler.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetChequeReturnCCDetails(int UserID, int LangID, long AccountID, string VoucherNo, int ccid)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = new ArrayList();
                paramsList.Add(AccountID);
                paramsList.Add(VoucherNo);
                paramsList.Add(ccid);
                paramsList.Add(UserID);
                paramsList.Add(LangID);
                ds = dbhandler.GetChequeReturnCCDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Posts bill-wise details and returns the handler's message with the node it outputs.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage PostBillWiseDetails(string param)
        {
            try
            {
                long node;
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                string msg = dbhandler.PostBillWiseDetails(SessionManager.CompanyIndex, paramsList, out node);
                return GetResponse(msg, node);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns bill-wise details for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBillWiseDetails(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhandler.GetBillWiseDetails(SessionManager.CompanyIndex, paramsList);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Resolves codes, ids or names to rows of products (ccid 3), accounts (2), units (11) or
        /// dimensions (above 50000). It returns ID, Code and name columns through an ad hoc query
        /// run by GetDataSet.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCCValues(int UserID, int LangID, string names, int ccid, int iscode, string Where)
        {
            ArrayList paramsList = new ArrayList();
            string val = string.Empty;
            // iscode chooses the column to match: 1 compares codes, 2 compares ids, and any other
            // value compares names. Products use the Product columns, accounts the Account
            // columns, and dimensions the generic Code, NodeID and Name. For example, iscode 2
            // with ccid 50006 gives NodeID.
            if (iscode == 1)
            {
                if (ccid == 3)
                {
                    val = "ProductCode";
                }
                else if (ccid == 2)
                {
                    val = "AccountCode";
                }
                else if (ccid > 50000)
                {
                    val = "Code";
                }
            }
            else if (iscode == 2)
            {
                if (ccid == 3)
                {
                    val = "ProductID";
                }
                else if (ccid == 2)
                {
                    val = "AccountID";
                }
                else if (ccid > 50000)
                {
                    val = "NodeID";
                }
            }
            else
            {
                if (ccid == 3)
                {
                    val = "ProductName";
                }
                else if (ccid == 2)
                {
                    val = "AccountName";
                }
                else if (ccid > 50000)
                {
                    val = "Name";
                }
            }
            // names is spliced into IN(...), so it must already be a comma-separated list of SQL
            // literals such as 'A1','B2'. Where is appended only to the account query, after the
            // closing parenthesis, so it must begin with its own connector such as " and ".
            if (ccid == 3)
            {
                paramsList.Add(@"Select ProductID ID,ProductCode Code,ProductName name from inv_product WITH(NOLOCK) where " + val + " in(" + names + ")");
            }
            else if (ccid == 2)
            {
                paramsList.Add(@"Select AccountID ID,AccountCode Code,AccountName name from Acc_Accounts WITH(NOLOCK) where " + val + " in(" + names + ")" + Where);
            }
            else if (ccid == 11)
            {
                // Units always match on UNITNAME whatever iscode says, and they return ProductID
                // as a fourth column.
                paramsList.Add(@"Select uomid ID,UNITNAME Code,UNITNAME name,ProductID from COM_UOM WITH(NOLOCK) where UNITNAME in(" + names + ")");
            }
            else if (ccid == 50051)
            {
                // ccid 50051 must be tested before the general dimension branch, which would
                // otherwise catch it. It matches names against both Code and Name and ignores the
                // column chosen above.
                paramsList.Add(@"Select NodeID ID,Code,name from " + GetTableName(ccid) + " WITH(NOLOCK) where (Code in(" + names + ") or Name in (" + names + "))");
            }
            else if (ccid > 50000)
            {
                paramsList.Add(@"Select NodeID ID,Code,name from " + GetTableName(ccid) + " WITH(NOLOCK) where " + val + " in(" + names + ")");
            }
            // UserID and LangID follow the SQL text as the second and third elements, as in the
            // other ad hoc queries.
            paramsList.Add(UserID);
            paramsList.Add(LangID);
            DBHandler dbhandler = new DBHandler();
            DataSet ds = dbhandler.GetDataSet(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// In this overload, names is a whole boolean condition placed in parentheses, and DimCol
        /// is a column expression returned as dim from the joined com_ccccdata row. The
        /// costcenterid filter (3, 2 or ccid) restricts the node join to the matching entity.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCCValues(int UserID, int LangID, string names, int ccid, string DimCol)
        {
            ArrayList paramsList = new ArrayList();
            if (ccid == 3)
            {
                paramsList.Add(@"Select a.ProductID ID,ProductCode Code,ProductName name," + DimCol + " dim from inv_product a WITH(NOLOCK) join com_ccccdata b on a.productid=b.nodeid where costcenterid=3 and  (" + names + ")");
            }
            else if (ccid == 2)
            {
                paramsList.Add(@"Select a.AccountID ID,AccountCode Code,AccountName name," + DimCol + " dim from Acc_Accounts a WITH(NOLOCK) join com_ccccdata b on a.AccountID=b.nodeid where  costcenterid=2 and  (" + names + ")");
            }
            else if (ccid > 50000)
            {
                paramsList.Add(@"Select a.NodeID ID,Code,name," + DimCol + " dim from " + GetTableName(ccid) + " a WITH(NOLOCK)  join com_ccccdata b on a.nodeid=b.nodeid where  costcenterid=" + ccid + " and  (" + names + ")");
            }
            paramsList.Add(UserID);
            paramsList.Add(LangID);
            DBHandler dbhandler = new DBHandler();
            DataSet ds = dbhandler.GetDataSet(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Web API picks among the GetCCValues overloads by the query parameters present, so
        /// requests that carry xml land here. The xml text is passed to DBHandler.GetCCValues ahead
        /// of UserID and LangID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCCValues(int UserID, int LangID, string xml)
        {
            ArrayList paramsList = new ArrayList();
            paramsList.Add(xml);
            paramsList.Add(UserID);
            paramsList.Add(LangID);
            DBHandler dbhandler = new DBHandler();
            DataSet ds = dbhandler.GetCCValues(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns serial-number screen details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetSerialNumberScreenDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetSerialNumberScreenDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns bills for the JSON parameters given.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBills(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetBills(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns PDC documents.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPDCDocuments(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetPDCDocuments(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Calls DBHandler.GetDocDetailsByDocID, whose casing differs from this action's name.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocDetailsByDOcID(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhandler.GetDocDetailsByDocID(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Reads PDR cheque discount data from the body's object array.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetPDRChequeDiscount([FromBody] RequestObj obj)
        {
            try
            {
                DBHandler dbhandler = new DBHandler();
                DataSet ds = dbhandler.GetPDRChequeDiscount(SessionManager.CompanyIndex, obj.getObjArray());
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Saves cheque discount documents and returns the handler's message with TempDocID.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetChequeDiscDocuments([FromBody] RequestObj obj)
        {
            try
            {
                long TempDocID = 0;
                DBHandler dbhandler = new DBHandler();
                string msg = dbhandler.SetChequeDiscDocuments(SessionManager.CompanyIndex, obj.getObjArray(), ref TempDocID);
                return GetResponse(msg, TempDocID);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns discount field definitions from the body's object array.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetDiscountfields([FromBody] RequestObj obj)
        {
            try
            {
                DBHandler dbhandler = new DBHandler();
                DataSet ds = dbhandler.GetDiscountfields(SessionManager.CompanyIndex, obj.getObjArray());
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Builds, without running, the SQL that lists receipt lines with remaining stock quantity
        /// and, for a single line, the bin quantities under it. It reads a JSON array of at least
        /// 19 values. An empty first element starts a new query; otherwise the receipt filter is
        /// appended to the caller's own query text. Result sets come in a fixed order: remaining
        /// quantities, then for one line either earlier receipts (CC "2") or an empty placeholder,
        /// then one bin query.
        /// </summary>
        public static string GetinvDetails(string p1)
        {
            // Expected positions: 0 existing query, 1 unused product id slot, 2 val (receipt line
            // ids or a text value), 3 ProductID, 4 CC, 5 DocDetailIDs, 6–7 flags, 8 TbName, 9 doj,
            // 10 bom, 11 date, 12–13 reservation settings, 14–17 bin preferences, 18 rounding
            // digits.
            ArrayList params_ = JsonConvert.DeserializeObject<ArrayList>(p1);
            string q0 = params_[0].ToString();
            string ProdID = params_[1].ToString();
            string val = params_[2].ToString();
            string ProductID = params_[3].ToString();
            string CC = params_[4].ToString();
            string DocDetailIDs = params_[5].ToString();
            // Convert.ToBoolean accepts a JSON true/false or the strings "True"/"False". Any other
            // text throws, and this static method does not catch it.
            bool CHB = Convert.ToBoolean(params_[6]);
            bool IsPopUp = Convert.ToBoolean(params_[7]);
            string TbName = params_[8].ToString();
            string doj = params_[9].ToString();
            string bom = params_[10].ToString();
            DateTime date = Convert.ToDateTime(params_[11]);
            DBHandler objdb = new DBHandler();
            // Preference values keep Json.NET's ToString form, so a JSON true becomes "True". That
            // is why the checks below compare against "True" and, for ConsolidatedBins, against
            // lower-case "false".
            Dictionary<string, string> dicResv = new Dictionary<string, string>();
            dicResv.Add("HoldResCancelledDocs", params_[12].ToString());
            dicResv.Add("BOEStartDate", params_[13].ToString());
            Dictionary<string, string> dictPref = new Dictionary<string, string>();
            dictPref.Add("ExcludeHoldBins", params_[14].ToString());
            dictPref.Add("CopyBinsFromBoe", params_[15].ToString());
            dictPref.Add("BinsDimension", params_[16].ToString());
            dictPref.Add("ConsolidatedBins", params_[17].ToString());
            string QtyColumn = params_[18].ToString();
            ArrayList listqry = new ArrayList();
            // q0 empty means a fresh query is built. A non-empty q0 only receives the receipt
            // filter at the end.
            if (q0 == string.Empty)
            {
                // For pop-ups and for text-field lookups with a product, the inner grouped query
                // is wrapped in a distinct select so that the remaining-quantity filter and the
                // bin join can act on its Qty column.
                if (IsPopUp || (TbName != string.Empty && ProductID != "0"))
                {
                    q0 += " select distinct a.ProductID,a.InvDocDetailsID,Qty,DocDate,VoucherNo,binwise from (";
                }
                // Remaining quantity per receipt line is its Quantity (0 when no dimension row
                // matched) plus each linked extra-detail quantity times a sign. The sign is 0
                // without a dimension match, -1 for type 11, 0 when the linked line is
                // quantity-ignored, and otherwise the linked line's VoucherType. Example: 100
                // received, an issue of 30 with VoucherType -1 and a type-11 row of 5 give
                // 100−30−5 = 65.
                q0 += "select a.ProductID,a.InvDocDetailsID, round(case when acc.InvDocDetailsID is null then 0 else a.Quantity end ";

                // When held bins are excluded for a known product, the outstanding hold from the
                // hold subquery is subtracted as well.
                if (dictPref.ContainsKey("ExcludeHoldBins") && dictPref["ExcludeHoldBins"].ToString() == "True" && ProductID != "0")
                {
                    q0 += "-isnull(hold.Qty,0)";
                }
                // QtyColumn is the second argument of SQL round, i.e. the number of decimal places
                // kept.
                q0 += "+isnull(sum(b.Quantity*case when cc.InvDocDetailsID is null then 0 when b.type=11 then -1 when c.IsQtyIgnored=1 THEN 0 else c.VoucherType end),0)," + QtyColumn + ") Qty ";
                if (IsPopUp || (TbName != string.Empty && ProductID != "0"))
                {
                    q0 += ",a.DocDate,a.VoucherNo,d.binwise";
                }
                // doj is appended to the acc join condition, so it must be join text that refers
                // to the alias acc.
                q0 += @" from INV_DocDetails a WITH(NOLOCK)
                            left join Com_docccdata acc  WITH(NOLOCK) on a.InvDocDetailsID=acc.InvDocDetailsID " + doj;
                // Only extra details of types 1 and 11 count against the receipt.
                q0 += " left join INV_DocExtraDetails b  WITH(NOLOCK) on a.InvDocDetailsID=b.RefID and b.Type in(1,11) ";
                // bom arrives with a trailing separator that Substring drops, e.g. "12,15,"
                // becomes "12,15". A bom of one character or less adds no exclusion.
                if (bom.Length > 1)
                {
                    q0 += " and b.InvDocDetailsID not in (" + (bom.Substring(0, bom.Length - 1)) + ") ";
                }
                // A non-empty TbName joins text data so that the later filter can match a text
                // column by name.
                if (TbName != string.Empty)
                {
                    q0 += " join Com_docTextData txt WITH(NOLOCK) on a.InvDocDetailsID=txt.InvDocDetailsID ";
                }
                q0 += " left join INV_DocDetails c WITH(NOLOCK) on c.InvDocDetailsID=b.InvDocDetailsID ";
                // dictPref is filled with only four keys above, so AvailableTilldate is never
                // present and the DocDate cutoff is always added. The date is formatted with
                // dd/MMM/yyyy, which uses the current culture's month abbreviations.
                if (!dictPref.ContainsKey("AvailableTilldate") || dictPref["AvailableTilldate"].ToString() != "True")
                    q0 += @" and c.DocDate<=CONVERT(float,CONVERT(datetime,'" + date.Date.ToString("dd/MMM/yyyy") + "'))";

                // The same doj text is reused for the cc join by replacing every "acc" with "cc".
                q0 += " left join Com_docccdata cc  WITH(NOLOCK) on c.InvDocDetailsID=cc.InvDocDetailsID " + doj.Replace("acc", "cc");
                // The inner product join provides binwise, which the bin filter below reads.
                q0 += " join INV_Product d WITH(NOLOCK) on a.ProductID=d.ProductID";
                
                if (dictPref.ContainsKey("ExcludeHoldBins") && dictPref["ExcludeHoldBins"].ToString() == "True" && ProductID != "0")
                {
                    // The hold subquery gives each receipt its outstanding hold: each holding
                    // line's quantity minus what linked lines have released, with the release
                    // capped at the hold. Example: hold 10 and release 4 leave 6; hold 10 and
                    // release 15 leave 0.
                    q0 += @" left join (
                select RefID,isnull(sum(HoldQuantity-rel),0) Qty from (
                select RefID,HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from(
                SELECT bn.Quantity HoldQuantity,bn.RefID,isnull(sum(l.Quantity),0) release  
                FROM INV_DocDetails D WITH(NOLOCK) 
                join INV_DocExtraDetails bn  WITH(NOLOCK) on bn.InvDocDetailsID=D.InvDocDetailsID
                left join INV_DocDetails l WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID and ";
                    // A non-empty HoldResCancelledDocs list also counts releases from
                    // quantity-ignored lines whose cost center is in that list.
                    if (dicResv.ContainsKey("HoldResCancelledDocs") && dicResv["HoldResCancelledDocs"] != string.Empty)
                        q0 += "(l.isqtyignored=0 or l.costcenterid in (" + dicResv["HoldResCancelledDocs"] + "))";
                    else
                        q0 += " l.isqtyignored=0 ";
                    q0 += " WHERE d.ProductID=" + ProductID;
                    // DocDetailIDs with a comma excludes all their documents through NOT IN. A
                    // single id of two or more characters uses !=. A one-character value such as
                    // "0" adds no exclusion.
                    if (DocDetailIDs.Contains(","))
                    {
                        q0 += " and d.docid not in (select DOCID from INV_DocDetails temp WITH(NOLOCK) where InvDocDetailsID in (" + DocDetailIDs + ")) ";
                    }
                    else if (DocDetailIDs.Length > 1)
                    {
                        q0 += " and d.docid!= (select DOCID from INV_DocDetails temp WITH(NOLOCK) where InvDocDetailsID=" + DocDetailIDs + ") ";
                    }
                    if (bom.Length > 1)
                    {
                        q0 += " and d.InvDocDetailsID not in (" + (bom.Substring(0, bom.Length - 1)) + ") ";
                    }
                    q0 += @"  and ((D.HoldQuantity is not null and D.HoldQuantity>0) or (D.ReserveQuantity is not null and D.ReserveQuantity>0))  AND D.IsQtyIgnored=1 and D.StatusID=369 and D.DocumentType in (7,9,11,12,24) and D.VoucherType=-1   
                group by bn.RefID,D.InvDocDetailsID,bn.Quantity
                ) as t)as temp 
                group by RefID) as hold on a.InvDocDetailsID=hold.RefID";
                }
                // Only receipt-side (VoucherType 1), stock-affecting lines are considered, and
                // document type 5 is left out.
                q0 += @"     where a.IsQtyIgnored=0 and a.VoucherType=1 and a.DocumentType<>5 ";
                // Pop-ups filter by product and date. Text lookups filter by the TbName column
                // equal to val, which is placed in quotes. Otherwise val is read as a list of
                // receipt line ids.
                if (IsPopUp)
                {
                    q0 += @"  and a.ProductID=" + ProductID + " and a.DocDate<=CONVERT(float,CONVERT(datetime,'" + date.Date.ToString("dd/MMM/yyyy") + "'))";
                }
                else if (TbName != string.Empty)
                {
                    if (ProductID != "0")
                        q0 += " and a.ProductID=" + ProductID;
                    q0 += @" and txt." + TbName + @" ='" + val + "' ";
                }
                else
                {
                    q0 += @" and a.InvDocDetailsID IN(" + val + ") ";
                }
                // A parsable BOEStartDate adds a lower date bound for pop-ups. TryParse overwrites
                // date, and date is not read again after this point.
                if (IsPopUp && dicResv["BOEStartDate"] != "" && DateTime.TryParse((dicResv["BOEStartDate"].ToString()), out date))
                {
                    q0 += @"  and a.DocDate>=CONVERT(float,CONVERT(datetime,'" + date.Date.ToString("dd/MMM/yyyy") + "'))";
                }
                // The group by mirrors the non-aggregated columns of the select, so any column
                // added there has to be added here too.
                q0 += @" group by a.ProductID,acc.InvDocDetailsID,a.InvDocDetailsID,a.Quantity";
                if (dictPref.ContainsKey("ExcludeHoldBins") && dictPref["ExcludeHoldBins"].ToString() == "True" && ProductID != "0")
                {
                    q0 += @",hold.Qty";
                }
                // For a text lookup without a product, rows are ordered in place. The other cases
                // close the derived table opened at the start and keep only rows whose Qty exceeds
                // 0.01.
                if (IsPopUp || TbName != string.Empty)
                {
                    q0 += ",a.DocDate,a.VoucherNo,d.binwise ";
                    if (TbName != string.Empty && ProductID == "0")
                    {
                        q0 += @"  order by a.DocDate,a.VoucherNo,a.InvDocDetailsID,Qty";
                    }
                    else
                    {
                        q0 += " ) as a ";
                        // When BinsDimension exceeds 50000, a receipt passes only if it has bin
                        // rows or its product is not bin-wise.
                        if (dictPref.ContainsKey("BinsDimension") && Convert.ToInt32(dictPref["BinsDimension"]) > 50000)
                            q0 += " left join INV_BinDetails bin  WITH(NOLOCK) on a.InvDocDetailsID=bin.InvDocDetailsID ";
                        q0 += " where qty>0.01";
                        if (dictPref.ContainsKey("BinsDimension") && Convert.ToInt32(dictPref["BinsDimension"]) > 50000)
                            q0 += " and (bin.InvDocDetailsID is not null or a.binwise=0) ";
                        q0 += " order by a.DocDate,a.VoucherNo,a.InvDocDetailsID";
                    }
                }
                else
                {
                    // For a single account line (CC "2"), a second set lists the product's
                    // bin-eligible receipts dated before that line, or on the same date with a
                    // lower voucher number.
                    if (!val.Contains(",") && CC == "2")
                    {
                        q0 += @" declare @date float,@vno nvarchar(200)
                select @date=DocDate,@vno=VoucherNo from INV_DocDetails  WITH(NOLOCK) where InvDocDetailsID=" + val + @"

                select a.InvDocDetailsID,a.Quantity+isnull(sum(b.Quantity*case when b.type=11 then -1 else c.VoucherType end),0) Qty from INV_DocDetails a WITH(NOLOCK)
                join inv_product p on a.productid=p.productid
                left join INV_BinDetails bin  WITH(NOLOCK) on a.InvDocDetailsID=bin.InvDocDetailsID
                left join INV_DocExtraDetails b  WITH(NOLOCK) on a.InvDocDetailsID=b.RefID and b.Type in(1,11) 
                left join INV_DocDetails c WITH(NOLOCK) on c.InvDocDetailsID=b.InvDocDetailsID and c.IsQtyIgnored=0
                where (bin.InvDocDetailsID is not null or p.binwise=0) and a.IsQtyIgnored=0 and a.VoucherType=1 and a.ProductID=" + ProductID + " and (a.DocDate<@date or (a.DocDate=@date and a.VoucherNo<@vno)) " +
                            "group by a.InvDocDetailsID,a.Quantity,a.DocDate,a.VoucherNo" +
                            @"
                having (a.Quantity+isnull(sum(b.Quantity*c.VoucherType),0))>0
                order by a.DocDate,a.VoucherNo";
                    }
                    // Bin quantities are produced only when val is a single id. For CC other than
                    // "2", an empty set is added first so that the bin rows stay in the third
                    // position.
                    if (!val.Contains(","))
                    {
                        if (CC != "2")
                        {
                            q0 += " select 1 where 1<>1 ";
                        }
                        // With CopyBinsFromBoe, bins are copied from the lines of the given
                        // documents that refer to val. NName turns a code into a sortable number
                        // by removing dashes: "12-3" becomes 123, and a code that is still not
                        // numeric becomes 0.
                        if (DocDetailIDs.Length > 1 && dictPref.ContainsKey("CopyBinsFromBoe") && dictPref["CopyBinsFromBoe"] == "True")
                        {
                            q0 += @" select a.refInvDocDetailsID InvDocDetailsID,a.BinID,a.Quantity,case when isnumeric(replace(bin.Code,'-',''))=1 then replace(bin.Code,'-','') else cast(0 as bigint) end as NName from INV_BinDetails a  WITH(NOLOCK)
                            join inv_docdetails d WITh(nolocK) on a.InvDocDetailsID=d.InvDocDetailsID
                            join inv_docextradetails e WITh(nolocK) on a.InvDocDetailsID=e.InvDocDetailsID
                            join " + BaseController.GetTableName_(Convert.ToInt32(dictPref["BinsDimension"])) + " bin on bin.NodeID=a.BinID";
                            q0 += " where d.docid in (select docid from  inv_docdetails  WITh(nolocK) where InvDocDetailsID in(" + DocDetailIDs + ")) and e.RefID=" + val + " Order by NName ";
                        }
                        else if (dictPref.ContainsKey("ConsolidatedBins") && dictPref["ConsolidatedBins"].ToLower() == "false")
                        {
                            q0 += " select a.InvDocDetailsID,a.BinID,a.Quantity-isnull(SUM(b.Quantity),0)";
                            if (dictPref.ContainsKey("ExcludeHoldBins") && dictPref["ExcludeHoldBins"].ToString() == "True" && ProductID != "0")
                            {
                                q0 += " -isnull(sum(holdJoin.Qty),0)";
                            }
                            q0 += @"Quantity ,case when isnumeric(replace(bin.Code,'-',''))=1 then replace(bin.Code,'-','') else cast(0 as bigint) end as NName
                            from INV_BinDetails a  WITH(NOLOCK)
                            join " + BaseController.GetTableName_(Convert.ToInt32(dictPref["BinsDimension"])) + @" bin WITH(NOLOCK) on bin.NodeID=a.BinID
                            left join INV_BinDetails b on a.InvDocDetailsID=b.RefInvDocDetailsID and b.IsQtyIgnored=0 and a.BinID=b.BinID and b.BOE=" + val;
                            // Per bin, the outstanding hold is subtracted, using the same
                            // capped-release rule as the receipt-level hold subquery.
                            if (dictPref.ContainsKey("ExcludeHoldBins") && dictPref["ExcludeHoldBins"].ToString() == "True" && ProductID != "0")
                            {
                                q0 += @"  left join (select BinID,RefInvDocDetailsID,isnull(sum(HoldQuantity-rel),0) Qty from (select BinID,RefInvDocDetailsID,HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from
					             (SELECT bn.BinID,bn.Quantity HoldQuantity,bn.RefInvDocDetailsID,isnull(sum(lbn.Quantity),0) release  
					             FROM INV_DocDetails D WITH(NOLOCK) 
					             INNER JOIN COM_DocCCData DCC WITH(NOLOCK) ON DCC.InvDocDetailsID=D.InvDocDetailsID
					             LEFT JOIN INV_BinDetails bn with(nolock) ON bn.InvDocDetailsID=D.InvDocDetailsID
					             left join INV_DocDetails l WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID and  ";
                                if (dicResv.ContainsKey("HoldResCancelledDocs") && dicResv["HoldResCancelledDocs"] != string.Empty)
                                    q0 += "(l.isqtyignored=0 or l.costcenterid in (" + dicResv["HoldResCancelledDocs"] + "))";
                                else
                                    q0 += " l.isqtyignored=0 ";
                                q0 += @" left JOIN INV_BinDetails lbn with(nolock) ON lbn.InvDocDetailsID=l.InvDocDetailsID and bn.BinID=lbn.BinID
					            WHERE d.ProductID=" + ProductID + @" and ((D.HoldQuantity is not null and D.HoldQuantity>0) or (D.ReserveQuantity is not null and D.ReserveQuantity>0))  AND D.IsQtyIgnored=1 and D.StatusID=369 and D.DocumentType in (7,9,11,12,24) and D.VoucherType=-1  ";
                                if (DocDetailIDs.Length > 1)
                                {
                                    q0 += " and d.docid not in (select DOCID from INV_DocDetails temp WITH(NOLOCK) where InvDocDetailsID in(" + DocDetailIDs + ")) ";
                                }
                                if (bom.Length > 1)
                                {
                                    q0 += " and d.InvDocDetailsID not in (" + (bom.Substring(0, bom.Length - 1)) + ") ";
                                }
                                q0 += " group by bn.BinID,D.InvDocDetailsID,bn.Quantity,bn.RefInvDocDetailsID) as t)as temp " +
                                    "group by BinID,RefInvDocDetailsID) as holdJoin on holdJoin.RefInvDocDetailsID=" + val + " and a.BinID=holdJoin.BinID  ";
                            }
                            q0 += " where a.BOE=" + val + " and a.IsQtyIgnored=0 and a.VoucherType=1" + @"
                            group by a.InvDocDetailsID,a.BinID,a.Quantity,bin.Code  Order by NName";
                        }
                        else
                        {
                            // The consolidated default sums signed quantities per bin for receipt
                            // val and subtracts any outstanding hold in that bin.
                            q0 += " select a.BinID,isnull(SUM(a.Quantity*a.VoucherType),0) ";
                            if (dictPref.ContainsKey("ExcludeHoldBins") && dictPref["ExcludeHoldBins"].ToString() == "True" && ProductID != "0")
                            {
                                q0 += @"- isnull((select isnull(sum(HoldQuantity-rel),0) from (select HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from
								 (SELECT bn.Quantity HoldQuantity,isnull(sum(lbn.Quantity),0) release  
								 FROM INV_DocDetails D WITH(NOLOCK) 
								 INNER JOIN COM_DocCCData DCC WITH(NOLOCK) ON DCC.InvDocDetailsID=D.InvDocDetailsID
								 JOIN INV_BinDetails bn with(nolock) ON bn.InvDocDetailsID=D.InvDocDetailsID
								 left join INV_DocDetails l WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID 					 
								 left JOIN INV_BinDetails lbn with(nolock) ON lbn.InvDocDetailsID=l.InvDocDetailsID
								 WHERE bn.BinID=a.BinID and D.ProductID=" + ProductID + @" and ((D.HoldQuantity is not null and D.HoldQuantity>0) or (D.ReserveQuantity is not null and D.ReserveQuantity>0))  AND D.IsQtyIgnored=1 and D.StatusID=369 and D.DocumentType in (7,9,11,12,24) and D.VoucherType=-1  ";
                                if (DocDetailIDs.Length > 1)
                                {
                                    q0 += " and d.docid not in (select DOCID from INV_DocDetails temp WITH(NOLOCK) where InvDocDetailsID in(" + DocDetailIDs + ")) ";
                                }
                                if (bom.Length > 1)
                                {
                                    q0 += " and d.InvDocDetailsID not in (" + (bom.Substring(0, bom.Length - 1)) + ") ";
                                }
                                q0 += " group by D.InvDocDetailsID,bn.Quantity) as t)as temp ),0)";
                            }
                            q0 += @" Quantity from INV_BinDetails a  WITH(NOLOCK)
                                where a.BOE=" + val + @" and a.IsQtyIgnored=0 group by a.BinID";
                        }
                    }
                }
            }
            else
            {
                // Caller-supplied queries must end in a where clause over alias a, because this
                // text begins with " and".
                q0 += @" and a.IsQtyIgnored=0 and a.VoucherType=1 and a.InvDocDetailsID IN(" + val + ") ";
            }

            return q0;
        }

        /// <summary>
        /// Maps a cost-center id to its key column: 2 gives AccountID, 3 gives ProductID, and any
        /// other id gives NodeID. This matches the column choice in GetCCValues.
        /// </summary>
        public string GetPrimaryKey(int CCID)
        {
            if (CCID == 2)
                return "AccountID";
            else if (CCID == 3)
                return "ProductID";
            else
                return "NodeID";
        }

        /// <summary>
        /// Deletes selected rows. On failure it logs the stack trace and still answers through
        /// GetResponse, with id -999 and the stack trace as the message, so clients detect failure
        /// by that id.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteSelectedRows(string arr)
        {
            Logger.InfoLog("Document:: Inside DeleteSelectedRows");
            long TempDocID = 0;
            string val;
            try
            {
                DBHandler dbhandler = new DBHandler();
                ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(arr);
                val = dbhandler.DeleteSelectedRows(SessionManager.CompanyIndex, paramsList, ref TempDocID);
                return GetResponse(val, TempDocID);                
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Document:: DeleteSelectedRows" + ex.StackTrace);
                TempDocID = -999;
                val = "Document:: DeleteSelectedRows" + ex.StackTrace;
                return GetResponse(val, TempDocID);
            }
        }

        /// <summary>
        /// Reopens a POS shift. It deletes login-history row paramsList[0], then clears the day,
        /// shift and user close flags on the remaining row with the highest id for register
        /// paramsList[1]. When paramsList[2] is "1" or "2", it also suspends the accounting
        /// document for that day that references the deleted session.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ReOpenClosedShift(string param)
        {
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            // Both ids are converted to Int64 before they are concatenated into the SQL, so
            // non-numeric values throw here.
            paramsList[0] = Convert.ToInt64(paramsList[0]);
            paramsList[1] = Convert.ToInt64(paramsList[1]);
            string CmdText = " delete from POS_loginHistory where POSLoginHistoryID=" + paramsList[0] + @"  
                            declare @ID BIGint,@CostCenterID int,@DocID bigint,@return_value int,@shiftID BIGINT,@day float
                           select @ID=POSLoginHistoryID,@shiftID=ShiftNodeID,@day=Day from pos_loginhistory WITH(NOLOCK)
                           where registernodeid=" + paramsList[1] + @"
                           order by POSLoginHistoryID
                           update pos_loginhistory set IsDayClose=0,isShiftClose=0,IsUserClose=0  where POSLoginHistoryID=@ID";

            // When this branch runs, the list needs at least nine elements: [3] session dimension,
            // [4] shift dimension, [5] user id, [6] user name, [7] role id, [8] language id.
            if (paramsList.Count > 2 && (paramsList[2].ToString() == "2" || paramsList[2].ToString() == "1"))
            {
                // A name that already arrives in single quotes is unwrapped and un-doubled first,
                // then re-quoted as an N literal, e.g. 'a''b' becomes a'b and then N'a''b'.
                string userName = paramsList[6].ToString();
                if (userName.Length > 1 && userName.StartsWith("'") && userName.EndsWith("'"))
                    userName = userName.Substring(1, userName.Length - 2).Replace("''", "'");
                paramsList[6] = "N'" + userName.Replace("'", "''") + "'";
                // The dimension column is derived from paramsList[3] minus 50000, e.g. 50020 gives
                // dcccnid20, and it is compared with the deleted session id.
                CmdText += @"  select @CostCenterID=CostCenterID,@DocID=docid from acc_docdetails a WITH(NOLOCK)
                            join com_docccdata b WITH(NOLOCK) on a.accdocdetailsid=b.accdocdetailsid
                            where refccid=259 and docdate=@day and b.dcccnid" + (Convert.ToInt32(paramsList[3]) - 50000) + "=" + paramsList[0];
                // Mode "2" also requires a non-empty shift dimension, and it matches the shift of
                // the reopened row.
                if (paramsList[2].ToString() == "2" && paramsList[4].ToString().Length > 0)
                {
                    CmdText += " and b.dcccnid" + (Convert.ToInt32(paramsList[4].ToString()) - 50000) + "=@shiftID";
                }
                // Suspension runs only when a matching document was found. The numeric ids pass
                // through Convert.ToInt32 before they are spliced in.
                CmdText += @" if(@DocID is not null and @DocID>0) 
                                            BEGIN
                                                EXEC @return_value = spDOC_SuspendAccDocument        
				                                 @CostCenterID = @CostCenterID, 
				                                 @DocID=@DocID,
				                                 @DocPrefix = '',  
				                                 @DocNumber = '', 
				                                 @Remarks=N'', 
				                                 @UserID = " + Convert.ToInt32(paramsList[5]) + @",  
				                                 @UserName =" + paramsList[6].ToString() + @", 
				                                 @RoleID=" + Convert.ToInt32(paramsList[7]) + @", 
				                                 @LangID =" + Convert.ToInt32(paramsList[8]) + @"
                                             END ";
            }
            DBHandler dbhandler = new DBHandler();
            ArrayList listscreenInfo = new ArrayList();
            listscreenInfo.Add(CmdText);
            listscreenInfo.Add(SessionManager.LanguageID);
            // ExecuteQuery takes the list first and the company index second, the reverse of the
            // other DBHandler calls. The list carries only the text and SessionManager.LanguageID.
            DataSet ds = dbhandler.ExecuteQuery(listscreenInfo, SessionManager.CompanyIndex);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns POS voucher details. The id the handler writes into TempDocID is not included in
        /// the response.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPosVoucherDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();     
            long TempDocID = 0;
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsEditData = dbhandler.GetPosVoucherDetails(SessionManager.CompanyIndex, paramsList, ref TempDocID);
            return GetDataSetResponse(dsEditData, null);
        }

        /// <summary>
        /// POS login. The handler's DataSet is returned and TempDocID stays server-side.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage POSLogin(string param)
        {
            DBHandler dbhandler = new DBHandler();          
            long TempDocID = 0;
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsEditData = dbhandler.POSLogin(SessionManager.CompanyIndex, paramsList, ref TempDocID);
            return GetDataSetResponse(dsEditData, null);
        }

        /// <summary>
        /// Returns POS details for the JSON parameters given. It has no exception handling of its
        /// own.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPOSDetails(string param)
        {
            DBHandler dbhandler = new DBHandler();
            ArrayList paramsList = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsEditData = dbhandler.GetPOSDetails(SessionManager.CompanyIndex, paramsList);
            return GetDataSetResponse(dsEditData, null);
        }
    }
}
