/*
 * Sends an equipment warning to a remote HTTP service as JSON and returns the parsed reply.
 * ate_ReportWarn copies its arguments into an ApiReportWarn. It wraps that as the Content of an
 * ApiReceiveModels envelope stamped with the factory and the current time. It serializes the
 * envelope with Json.NET, POSTs it through WebClient, and reads the reply body into ApiPostModels.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;

namespace GalriDex.Api
{
    /// <summary>
    /// Request envelope; ate_ReportWarn fills only Factory, DTime and Content, so From, User, Pw
    /// and Token are sent as JSON nulls.
    /// </summary>
    public class ApiReceiveModels
    {
        public string From;
        public string Factory;
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime DTime;
        public string User;
        public string Pw;
        public string Token;
        public object Content;
    }

    /// <summary>
    /// Reply shape. Json.NET builds the instance through these field initializers, so any field the
    /// server leaves out keeps its default, for example ExecSucc true and RespCode "0000".
    /// </summary>
    public class ApiPostModels
    {
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime DTime;
        public object Content;
        public bool ExecSucc = true;
        public string RespCode = "0000";
        public string RespMsg = "";
        public string From = "AteInfoSystem";
    }

    public class ApiRespError
    {
        public string RespCode;
        public string RespMsg;
    }

    public class AteInfo : PelvivioBase
    {
        /// <summary>
        /// Base address of the warning service; the request path is appended after a slash, so a
        /// trailing slash here would give a double slash in the URL.
        /// </summary>
        public static string cfgStr = "http://203.0.113.20:1001";
        /// <summary>
        /// Returns true when the POST completes and the reply parses, whatever ExecSucc or RespCode
        /// the server put in it, so callers need both the return value and responseData.
        /// </summary>
        public bool ate_ReportWarn(string Factory, string EquipNumber, string PartNumber, string SoftWareName, string SoftWareVer, string WarnType1, string WarnType2, string WarnType3,string WarnId,string WarnGrade, string Describ,string State,string OperatorId,string Uuid, out ApiPostModels responseData)
        {
            bool bSucc = false;
            ApiReceiveModels request = new ApiReceiveModels();
            ApiReportWarn reportWarnInfo = new ApiReportWarn();
            // Created up front so responseData is set even when the request fails before any reply
            // arrives.
            responseData = new ApiPostModels();
            try
            {
                reportWarnInfo.EquipNumber = EquipNumber;
                reportWarnInfo.PartNumber = PartNumber;
                reportWarnInfo.SoftWareName = SoftWareName;
                reportWarnInfo.SoftWareVer = SoftWareVer;
                reportWarnInfo.WarnType1 = WarnType1;
                reportWarnInfo.WarnType2 = WarnType2;
                reportWarnInfo.WarnType3 = WarnType3;
                reportWarnInfo.WarnId = WarnId;
                reportWarnInfo.WarnGrade = WarnGrade;
                reportWarnInfo.Describ = Describ;               
                reportWarnInfo.OperatorId = OperatorId;
                // WarnTime and DTime both come from the local clock at call time; PartVer is never
                // set here and is sent as null.
                reportWarnInfo.WarnTime = DateTime.Now;
                reportWarnInfo.FromSys = "";
                reportWarnInfo.Uuid = Uuid;
                reportWarnInfo.State = State;
                request.Factory = Factory;
                request.DTime = DateTime.Now;
                request.Content = reportWarnInfo;
              
                WebClient wClient = new WebClient();
                string url = string.Format("{0}/api/Monitor/AteReportWarn/", cfgStr);
                writeLog(this, "AteReportWarn urlPath:" + url);
                ///POST请求方式，json数据格式传递参数
                string json = JsonConvert.SerializeObject(request);
                writeLog(this, "AteReportWarn json:" + json);
                wClient.Headers.Add("Content-Type", "application/json");
                wClient.Encoding = Encoding.UTF8;
                ///发送json字符串，返回请求结果
                String show = wClient.UploadString(url, json);
                writeLog(this, "AteReportWarn response json:" + show);
                responseData = JsonConvert.DeserializeObject<ApiPostModels>(show);
                bSucc = true;
            }

            catch (Exception ex)
            {
                // Marks failure on the pre-built reply with RespCode "1000", distinct from the
                // "0000" default.
                responseData.ExecSucc = false;
                responseData.RespCode = "1000";
                responseData.RespMsg = string.Format("AteReportWarn接口請求發生錯誤: Exception:{0},Content:{1}", ex.Message,
               JsonConvert.SerializeObject(responseData.Content));

            }
            return bSucc;
        }
    }

    //alarm信息
    public class ApiReportWarn
    {
        public string EquipNumber { get; set; }
        public string PartNumber { get; set; }
        public string PartVer { get; set; }
        public string SoftWareName { get; set; }
        public string SoftWareVer { get; set; }
        public string WarnType1 { get; set; }
        public string WarnType2 { get; set; }
        public string WarnType3 { get; set; }
        public string WarnId { get; set; }
        public string WarnGrade { get; set; }
        public string Describ { get; set; }
        public string State { get; set; }
        public string OperatorId { get; set; }
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime WarnTime { get; set; }
        public string FromSys { get; set; }
        public string Uuid { get; set; }
    }
}
