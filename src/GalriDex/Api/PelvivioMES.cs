/*
 * Reports a fixture alarm to a MES command endpoint as JSON. mes_reportEtAlarm builds a request
 * tagged with function id "ALM_ET". TryExecuteCmd serializes that request, POSTs it to cfgStr plus
 * "/api/cmd/" through WebClient, and parses the body into PelvivioAMS_EtAlarm_Response. Failures
 * are reported through the response fields with code "E0001" rather than thrown to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;

namespace GalriDex.Api
{
    //AMS-S0012
    public class PelvivioAMS_EtAlarm_Request
    {
        public string FUNC_ID;
        public string EQP_ID;
        /// <summary>
        /// Created inline so mes_reportEtAlarm can fill the alarm fields without constructing it.
        /// </summary>
        public PelvivioAMS_EtAlarm_data data = new PelvivioAMS_EtAlarm_data();

    }
    public class PelvivioAMS_EtAlarm_data
    {
        public string EQP_ID; 
        public string EQP_STATE;
        public string ALMCODE;
        public string ALCD;
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime OCTIME;
        public string ALM_MSG;
    }

    public class PelvivioAMS_EtAlarm_Response
    {
        public bool ExecSucc;
        public string RespCode;
        public string RespMsg;
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime DataTime;
        public string ServerIP;
        public object Content;
    }

    public class PelvivioMES :PelvivioBase
    {
        /// <summary>
        /// Base address of the MES service; TryExecuteCmd rejects it when it is blank.
        /// </summary>
        public static string cfgStr = "http://203.0.113.30:8001/wsrv";

        /// <summary>
        /// AMS-S0012 Ate機台信息上傳
        /// </summary>
        /// <returns></returns>
        public bool mes_reportEtAlarm(string fixture, string state, string almcode, string almmsg, string alcd, out PelvivioAMS_EtAlarm_Response responseData)
        {
            // Becomes TryExecuteCmd's result: true only when the reply arrived and parsed,
            // regardless of the ExecSucc value the server sent.
            bool bSucc = false;
            PelvivioAMS_EtAlarm_Request request = new PelvivioAMS_EtAlarm_Request();
            responseData = new PelvivioAMS_EtAlarm_Response();
            try
            {
                request.FUNC_ID = "ALM_ET";
                request.EQP_ID = fixture;
                // The fixture id is sent both in the envelope and inside the alarm data.
                request.data.EQP_ID = fixture;
                request.data.EQP_STATE = state;
                request.data.ALMCODE = almcode;
                request.data.ALM_MSG = almmsg;
                request.data.OCTIME = DateTime.Now;
                request.data.ALCD = alcd;
                bSucc = TryExecuteCmd(request, out responseData);
            }
            catch (Exception ex)
            {
                responseData.ExecSucc = false;
                responseData.RespCode = "E0001";
                responseData.RespMsg = string.Format("EAP_S0012接口請求發生錯誤: Exception:{0},Content:{1}", ex.Message,
                JsonConvert.SerializeObject(responseData.Content));
            }
            return bSucc;
        }

        /// <summary>
        /// Creates a new WebClient per call; on success response is replaced by the deserialized
        /// reply, otherwise it holds the failure fields set below.
        /// </summary>
        private bool TryExecuteCmd(PelvivioAMS_EtAlarm_Request request, out PelvivioAMS_EtAlarm_Response response)
        {
            string show = "";
            bool bFinishFlag = false;
            response = new PelvivioAMS_EtAlarm_Response();
            WebClient wClient = new WebClient();
            try
            {
                // A blank cfgStr is turned into an exception so it follows the same failure path
                // as a network error.
                if (cfgStr.Trim() == "")
                {
                    throw new Exception("服務器路徑不能為空,請設定cfgStr");
                }
                string url = string.Format("{0}/api/cmd/", cfgStr);
                writeLog(this, "mes alarm urlPath:" + url);
                //json数据格式传递参数
                string json = JsonConvert.SerializeObject(request);
                writeLog(this, "mes alarm json:" + json);
                wClient.Headers.Add("Content-Type", "application/json");
                wClient.Encoding = Encoding.UTF8;
                ///发送json字符串，返回请求结果
                show = wClient.UploadString(url, json);
                writeLog(this, "mes alarm response json:" + show);
                response = JsonConvert.DeserializeObject<PelvivioAMS_EtAlarm_Response>(show);
              
                bFinishFlag = true;
            }
            catch (Exception ex)
            {
                response.ExecSucc = false;
                response.RespCode = "E0001";
                response.RespMsg = string.Format("接口請求發生錯誤: Exception:{0},Content:{1}", ex.Message, show);
            }
            // Runs after the catch as well, so on any failure RespMsg ends up as this text holding
            // only the raw reply, if any, in place of the exception message.
            if (bFinishFlag == false)
            {
                response.ExecSucc = false;
                response.RespCode = "E0001";
                response.RespMsg = string.Format("接口請求發生錯誤: Content:{0}",show);
            }
            return bFinishFlag;

        }
    }
}
