/*
 * Packs request values from Param and the rows of dt into a fixed-order argument list and hands it
 * to General.Set with the stored procedure name spDOC_SetTempInvDoc. Two XML strings built from dt
 * are placed among the arguments. The call's Result is returned only when its output value is
 * positive; otherwise a fixed error message is returned.
 */
using PACT.COMMON;
using MelnoTor._0.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Http;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region FSDQuotation  

        private string EditFieldService(DataTable dt, Dictionary<string, dynamic> Param)
        {
            // Arguments are positional, so inserting, removing or reordering an entry shifts every
            // later argument.
            ArrayList obj = new ArrayList();
            obj.Add(Param["CCID"]);
            obj.Add(Param["DocID"]);
            obj.Add(Param["DocPrefix"]);
            obj.Add(Param["DocNo"]);
            // DocDate is formatted as dd/MMM/yyyy, whose month abbreviation depends on the current
            // culture.
            obj.Add(Convert.ToDateTime(Param["DocDate"]).ToString("dd/MMM/yyyy"));
            obj.Add(Convert.ToDateTime(Param["DocDate"]).ToString("dd/MMM/yyyy"));
            obj.Add("");
            string FieldXML = SetFieldServiceDocumentXML(dt, Param);
            obj.Add(FieldXML);
            obj.Add("");
            obj.Add("");
            obj.Add("");
            string JobAcxtXML = GetActivityXML(dt);
            obj.Add(JobAcxtXML);
            obj.Add(false);
            obj.Add(0);//MagicParam
            obj.Add(0);//CreateLock
            obj.Add(0);//isCatalog
            obj.Add(1);//Series
            obj.Add("");
            obj.Add(0);
            obj.Add(0);
            obj.Add("admin");
            obj.Add("admin");
            obj.Add(1);//AuditUser
            obj.Add(1);
            obj.Add(false);
            long pOutput = 0;
            General cls_General = new General();
            var Result = cls_General.Set(SessionManager.CompanyIndex, obj, "spDOC_SetTempInvDoc", out pOutput);


            // Zero or a negative output counts as failure, and the caller then gets the fixed text
            // instead of Result.
            if (pOutput > 0)
            {
                return Result;
            }
            else
                return "Error on Save";
        }
        #endregion

    }

}
