/*
 * Sends API calls as HTTP POST requests and turns the replies into response and result objects,
 * reporting each stage through four events. PrepareRequest copies the handler's settings and the
 * caller's params into a request envelope, serializes the params into its data, signs it with
 * client_pk and stores the serialized envelope in QueryString. Both call paths post QueryString
 * with the debug settings as form fields. PrepareResponse then picks a formatter by content type
 * and a result object from the class factories, falling back to InfoAPIResultUniversal.
 * QueryString, ParamsString and ResponseString are rewritten on every call, so they describe only
 * the latest one.
 */
using System;
using RestSharp;
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;

namespace InfoAPILib
{
    public class InfoAPIHandler
    {
        /// <summary>
        /// GetInfoAPIResultClass asks these in list order and the first non-null result wins, so a
        /// factory is reached only when every earlier one returns null; one meant to take
        /// precedence over the default factory must be inserted before it, not appended.
        /// </summary>
        public List<IInfoAPIClassFactory> InfoAPIClassFactories;
        /// <summary>
        /// Serialized request envelope, checksum included, from the last PrepareRequest; posted as
        /// the json form field and saved as the query file when SaveJSONPath is set.
        /// </summary>
        public string QueryString;
        /// <summary>
        /// Serialized params exactly as placed in the envelope's data, which is the text the
        /// checksum covers.
        /// </summary>
        public string ParamsString;
        /// <summary>
        /// Raw body of the last reply, stored before it is parsed, so it is still available when
        /// deserialization throws.
        /// </summary>
        public string ResponseString;

        public string APIServerURL { get; set; }
        public string api_version { get; set; }
        /// <summary>
        /// When blank or whitespace, PrepareRequest sends username and password; otherwise it sends
        /// only the session id and no credentials.
        /// </summary>
        public string session_id { get; set; }
        public string instance_id { get; set; }
        public string encoding { get; set; }
        public string poslovna_godina { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string client_id { get; set; }
        public string client_version { get; set; }
        /// <summary>
        /// Key handed to InfoAPIRequest.SetChecksum to sign each request's data and req_id.
        /// </summary>
        public string client_pk { get; set; }
        /// <summary>
        /// DebugLevel and DebugSections travel as separate form fields next to json; the latter is
        /// posted under the name DebugSection.
        /// </summary>
        public int DebugLevel { get; set; }
        public string DebugSections { get; set; }
        public bool SerializeIdented = false;

        /// <summary>
        /// Folder for query and response dumps, used only by CallAPI; the empty default turns
        /// dumping off.
        /// </summary>
        public string SaveJSONPath = "";

        /// <summary>
        /// Makes an error throw InfoAPICallException even when APICallError has subscribers.
        /// </summary>
        public bool TriggerInfoAPICallException = false;

        public InfoAPIHandler()
        {
            this.DebugLevel = 0;
            this.DebugSections = "";
            InfoAPIClassFactories = new List<IInfoAPIClassFactory>();
            InfoAPIClassFactories.Add(new InfoAPIClassFactory());
            this.api_version = "1";
        }

        #region InfoAPI Result Class Factory
        /// <summary>
        /// Example: with factories A and B where A returns null for "X" and B returns an object,
        /// B's object is returned and no later factory is asked; if every factory returns null, a
        /// universal result with app_option "X" is built. An object from a factory keeps whatever
        /// app_option it set itself until CallAPI copies the reply's app_option onto it.
        /// </summary>
        public InfoAPIResult GetInfoAPIResultClass(string pAppOption)
        {
            int mCount = this.InfoAPIClassFactories.Count;
            int i = 0;
            InfoAPIResult mInfoAPIResult = null;
            while (mInfoAPIResult == null && i<mCount)
            {
                IInfoAPIClassFactory mInfoAPIClassFactory = InfoAPIClassFactories[i];
                mInfoAPIResult = mInfoAPIClassFactory.GetResultObject(pAppOption);
                i = i + 1;
            }
            if (mInfoAPIResult==null)
            {
                mInfoAPIResult = new InfoAPIResultUniversal();
                mInfoAPIResult.app_option = pAppOption;
            }

            return mInfoAPIResult;
        }

        #endregion

        #region Events
        public event InfoAPICallCompletedEventHandler APICallCompleted;

        /// <summary>
        /// Each raise method passes the handler itself as sender, ignoring its own sender argument.
        /// </summary>
        protected virtual void onAPICallCompleted(object sender, InfoAPICallCompletedEventArgs e)
        {
            APICallCompleted?.Invoke(this, e);
        }

        public event InfoAPICallErrorEventHandler APICallError;


        /// <summary>
        /// Throws InfoAPICallException when nobody handles the error, or when
        /// TriggerInfoAPICallException is set.
        /// </summary>
        protected virtual void onAPICallError(object sender, InfoAPICallErrorEventArgs e)
        {
            // Starting from the flag lets subscribers run first and still have the exception
            // thrown afterwards when the flag is set; with no subscribers the exception is thrown
            // whatever the flag says.
            bool mTriggerException = this.TriggerInfoAPICallException;
            if (this.APICallError != null)
            {
                this.APICallError(this, e);
            }
            else
            {
                mTriggerException = true;
            }

            if (mTriggerException)
            {
                throw new InfoAPICallException(e);
            }
        }

        public event InfoAPICallBeforeCallEventHandler APICallBeforeCall;

        /// <summary>
        /// Raised after PrepareRequest, so QueryString and ParamsString already hold this call's
        /// request.
        /// </summary>
        protected virtual void onAPICallBeforeCall(object sender, InfoAPICallBeforeCallEventArgs e)
        {
            APICallBeforeCall?.Invoke(this, e);
        }

        public event InfoAPICallAfterCallEventHandler APICallAfterCall;

        protected virtual void onAPICallAfterCall(object sender, InfoAPICallAfterCallEventArgs e)
        {
            APICallAfterCall?.Invoke(this, e);
        }
        #endregion

        #region  Support Methods
        /// <summary>
        /// The order of steps matters: the formatter goes onto the params before they serialize,
        /// the envelope is attached before serialization, data must exist before SetChecksum
        /// because the checksum covers it, and QueryString is produced last so it carries the
        /// checksum.
        /// </summary>
        private InfoAPIRequest PrepareRequest(InfoAPIParams pAPIParams)
        {
            IInfoAPIFormatter mFormatter = new InfoAPIFormatterJSON();
            if (this.SerializeIdented)
            {

            }
            pAPIParams.Formatter = mFormatter;

            InfoAPIRequest mAPIRequest = new InfoAPIRequest();
            mAPIRequest.Formatter = mFormatter;

            if (string.IsNullOrWhiteSpace(this.session_id))
            {
                mAPIRequest.username = username;
                mAPIRequest.password = password;
            }
            else
            {
                mAPIRequest.session_id = session_id;
            }
            
            mAPIRequest.api_version = api_version;
            mAPIRequest.app_option = pAPIParams.app_option;
            mAPIRequest.instance_id = instance_id;
            mAPIRequest.client_id = client_id;
            mAPIRequest.client_version = client_version;
            mAPIRequest.encoding = encoding;
            mAPIRequest.poslovna_godina = poslovna_godina;

            // The setter also copies the params' app_option onto the envelope, the same value
            // assigned above.
            pAPIParams.RequestEnvelope = mAPIRequest;


            // Serializing the params first builds their database attachment from table references
            // when none is set.
            mAPIRequest.data = pAPIParams.Serialize();
            this.ParamsString = mAPIRequest.data;
            mAPIRequest.SetChecksum(client_pk);

            this.QueryString = mAPIRequest.Serialize();
            return mAPIRequest;
        }

        /// <summary>
        /// A missing HTTP response, as on the async path, or a JSON content type gives a JSON
        /// formatter and a result object from the factories. Any other content type is handled as a
        /// file: envelope fields come from X-Infoapi headers, the body is kept as raw bytes and
        /// Result stays null, hence CallAPI's null checks on Result.
        /// </summary>
        private InfoAPIResponse PrepareResponse(string pAppOption, IRestResponse pHTTPresponse = null)
        {
            InfoAPIResponse mAPIResponse = new InfoAPIResponse();
            IInfoAPIFormatter mFormatter;

            if (pHTTPresponse == null || pHTTPresponse.ContentType.Contains("/json"))
            {
                mFormatter = new InfoAPIFormatterJSON();
                if (this.SerializeIdented)
                {

                }

                InfoAPIResult mAPIResult = this.GetInfoAPIResult(pAppOption);
                mAPIResponse.Result = mAPIResult;
                mAPIResponse.Result.Formatter = mFormatter;
            }
            else
            {
                mFormatter = new InfoAPIFormatterHTTP();

                // The status name is stored, so a 200 reply gives "OK", which isResultStateOK
                // accepts, and a 404 gives "NotFound".
                mAPIResponse.error_state = pHTTPresponse.StatusCode.ToString();
                mAPIResponse.api_version = GetHTTPHeaderItem(pHTTPresponse.Headers,"X-Infoapi-Version");

                mAPIResponse.req_id = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Request-Id");
                mAPIResponse.app_option = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-App-Option");
                mAPIResponse.disk = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Disk");
                mAPIResponse.error_message = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Error-Message");
                mAPIResponse.instance_id = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Instance-Id");
                mAPIResponse.session_id = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Session-Id");
                mAPIResponse.sif_firme = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Sif-Firme");
                mAPIResponse.job = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Job");
                mAPIResponse.mesto = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Mesto");
                mAPIResponse.poslovna_godina = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Poslovna-Godina");
                mAPIResponse.pozicija = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Pozicija");
                mAPIResponse.referent = GetHTTPHeaderItem(pHTTPresponse.Headers, "X-Infoapi-Referent");

                mAPIResponse.is_binary_data = true;


                // A reply without the header (an error page, say) has no file name; error_state
                // above keeps its HTTP status.
                string mDisposition = GetHTTPHeaderItem(pHTTPresponse.Headers, "Content-Disposition");
                if (mDisposition.Length > 0)
                    mAPIResponse.binary_data_file_name = new System.Net.Mime.ContentDisposition(mDisposition).FileName;
                // MediaType drops parameters: "application/pdf; name=a.pdf" gives
                // "application/pdf".
                System.Net.Mime.ContentType mContentType = new System.Net.Mime.ContentType(pHTTPresponse.ContentType);
                mAPIResponse.binary_data_type = mContentType.MediaType;


                mAPIResponse.SetBinaryData(pHTTPresponse.RawBytes);
            }

            mAPIResponse.Formatter = mFormatter;
            return mAPIResponse;
        }

        /// <summary>
        /// Returns the first header whose name matches exactly, case included, or an empty string
        /// when none does, so callers can test Length without a null check.
        /// </summary>
        string GetHTTPHeaderItem(IList<Parameter> pHeaders, string pItemName)
        {
            string mItemValue = pHeaders.Where(x => x.Name== pItemName).Select(x => x.Value.ToString()).FirstOrDefault();
            if (mItemValue==null)
            {
                mItemValue = "";
            }

            return mItemValue;
        }
        
        /// <summary>
        /// The same four form fields CallAPI adds to its RestRequest; the async path posts them
        /// through WebClient.
        /// </summary>
        private NameValueCollection GetPostVars()
        {
            NameValueCollection pPostVars = new NameValueCollection();
            pPostVars["json"] = this.QueryString;
            pPostVars["DebugLevel"] = this.DebugLevel.ToString();
            pPostVars["DebugSection"] = this.DebugSections;
            pPostVars["APIVersion"] = this.api_version;
            return pPostVars;
        }


        private InfoAPIResult GetInfoAPIResult(string pAppOption)
        {
            InfoAPIResult mInfoAPIResult = this.GetInfoAPIResultClass(pAppOption);
            return mInfoAPIResult;
        }
        #endregion

        #region Call API Methods
        /// <summary>
        /// Synchronous call. Transport failures and exceptions thrown while reading the reply go
        /// through onAPICallError, which throws unless a subscriber handles them (the call then
        /// returns null); the after-call event still fires from finally.
        /// </summary>
        public InfoAPIResponse CallAPI(InfoAPIParams pAPIParams)
        {
            // Request preparation and the before-call event run outside the try, so an exception
            // here reaches the caller directly, with neither the error nor the after-call event
            // raised.
            InfoAPIRequest mAPIRequest = this.PrepareRequest(pAPIParams);
            InfoAPIResponse mAPIResponse = null;
            
            onAPICallBeforeCall(this, new InfoAPICallBeforeCallEventArgs());
            try
            {
                if (this.SaveJSONPath.Length>0)
                {
                    // Files are named by request id, so for request id 42 the dumps are
                    // 42-query.json and 42-response.json side by side.
                    string mSaveFilePath = SaveJSONPath + "\\" + mAPIRequest.req_id + "-query.json";
                    System.IO.File.WriteAllText(mSaveFilePath, this.QueryString);
                }

                var mClient = new RestClient(this.APIServerURL);
                var mRequest = new RestRequest();
                mRequest.Method = Method.POST;


                mRequest.AddParameter("json", this.QueryString);
                mRequest.AddParameter("DebugLevel", this.DebugLevel.ToString());
                mRequest.AddParameter("DebugSection", this.DebugSections);
                mRequest.AddParameter("APIVersion", api_version);

                // RestSharp's Execute reports transport failures in ErrorException instead of
                // throwing; rethrowing sends them through the catch block and the error event.
                var response = mClient.Execute(mRequest);
                if (response.ErrorException!=null)
                {
                    throw response.ErrorException;
                }
                this.ResponseString = response.Content;

                if (this.SaveJSONPath.Length > 0)
                {
                    string mSaveFilePath = SaveJSONPath + "\\" + mAPIRequest.req_id + "-response.json";
                    System.IO.File.WriteAllText(mSaveFilePath, this.ResponseString);
                }

                mAPIResponse = this.PrepareResponse(pAPIParams.app_option, response);
                mAPIResponse.Deserialize(this.ResponseString);
                if (mAPIResponse.Result!=null && !string.IsNullOrEmpty(mAPIResponse.app_option))
                {
                    // app_option is not set in Result in case result didn't extend InfoAPIResult, so we're setting it to be sure (for example in event APICallCompleted)
                    mAPIResponse.Result.app_option = mAPIResponse.app_option;
                }

                // A reply whose error_state is not OK raises neither the completed nor the error
                // event; the response is simply returned, so callers check isResultStateOK
                // themselves.
                if (mAPIResponse.isResultStateOK())
                {
                    if (mAPIResponse.Result!=null)
                    {
                        mAPIResponse.Result.Deserialize(mAPIResponse.data);
                    }

                    InfoAPICallCompletedEventArgs mAPICallCompletedEventArgs = new InfoAPICallCompletedEventArgs(mAPIResponse);
                    onAPICallCompleted(this,mAPICallCompletedEventArgs);
                }
            }
            catch (Exception e)
            {
                // When a subscriber handles the error the method returns mAPIResponse as it
                // stands: null if the failure came before PrepareResponse, otherwise the partly
                // processed response.
                InfoAPICallErrorEventArgs mAPICallErrorEventArgs = new InfoAPICallErrorEventArgs();
                mAPICallErrorEventArgs.error_state = "API_CALL_ERROR";
                mAPICallErrorEventArgs.error_message = e.Message;
                onAPICallError(this, mAPICallErrorEventArgs);
            }
            finally
            {
                onAPICallAfterCall(this, new InfoAPICallAfterCallEventArgs());
            }
            return mAPIResponse;
        }

        /// <summary>
        /// async void: results and errors only arrive through the events; an error nobody
        /// subscribes to throws where the caller cannot catch it.
        /// </summary>
        public async void CallAPIAsync(InfoAPIParams pAPIParams)
        {
            await this._CallAPIAsync(pAPIParams);
        }

        private async System.Threading.Tasks.Task _CallAPIAsync(InfoAPIParams pAPIParams)
        {

            // As in CallAPI, preparation and the before-call event sit outside the try.
            InfoAPIRequest mAPIRequest = this.PrepareRequest(pAPIParams);
            WebClient mWebClient = new WebClient();
            
            onAPICallBeforeCall(this, new InfoAPICallBeforeCallEventArgs());
            try
            {
                Uri convertedUri = new Uri(this.APIServerURL);
                NameValueCollection POSTVars = GetPostVars();
                // The collection goes out as a form-urlencoded body and the raw reply bytes come
                // back.
                byte[] mResponse = await mWebClient.UploadValuesTaskAsync(convertedUri, "POST", POSTVars);
                // The reply is UTF-8 JSON, as RestSharp's Content reads it on the synchronous path.
                this.ResponseString = Encoding.UTF8.GetString(mResponse);

                // No HTTP response is passed, so the JSON branch is always taken and the reply is
                // never handled as a binary file.
                InfoAPIResponse mAPIResponse = this.PrepareResponse(pAPIParams.app_option);
                mAPIResponse.Deserialize(ResponseString);
                if (!string.IsNullOrEmpty(mAPIResponse.app_option))
                {
                    // app_option is not set in Result in case result didn't extend InfoAPIResult, so we're setting it to be sure (for example in event APICallCompleted)
                    mAPIResponse.Result.app_option = mAPIResponse.app_option;
                }

                if (mAPIResponse.isResultStateOK())
                {
                    mAPIResponse.Result.Deserialize(mAPIResponse.data);

                    InfoAPICallCompletedEventArgs mAPICallCompletedEventArgs = new InfoAPICallCompletedEventArgs(mAPIResponse);
                    onAPICallCompleted(this, mAPICallCompletedEventArgs);
                }
                else
                {
                    // Unlike CallAPI, a non-OK reply is reported through the error event here.
                    InfoAPICallErrorEventArgs mAPICallErrorEventArgs = new InfoAPICallErrorEventArgs();
                    mAPICallErrorEventArgs.error_message = mAPIResponse.error_message;
                    mAPICallErrorEventArgs.error_state = mAPIResponse.error_state;
                    mAPICallErrorEventArgs.error_data = mAPIResponse.Result.error_data;

                    onAPICallError(this, mAPICallErrorEventArgs);
                }

            }
            catch (Exception e) when (!(e is InfoAPICallException))
            {
                // An InfoAPICallException from the error event above has been reported already.
                InfoAPICallErrorEventArgs mAPICallErrorEventArgs = new InfoAPICallErrorEventArgs();
                // API_EXECUTE_ERROR here against API_CALL_ERROR in CallAPI lets handlers tell the
                // two paths apart.
                mAPICallErrorEventArgs.error_state = "API_EXECUTE_ERROR";
                mAPICallErrorEventArgs.error_message = e.Message;
                onAPICallError(this, mAPICallErrorEventArgs);
            }
            finally
            {
                // WebClient is disposed before the after-call event runs, on success and failure
                // alike.
                mWebClient.Dispose();
                onAPICallAfterCall(this, new InfoAPICallAfterCallEventArgs());
            }
        }
        #endregion
    }





    /// <summary>
    /// Deserialize fills an existing object instead of returning a new one, so a result object of
    /// the right type built beforehand receives the data.
    /// </summary>
    public interface IInfoAPIFormatter
    {
        string Serialize<T>(T pObject);
        void Deserialize(string pSerializedInput, object pObject);
    }

    /// <summary>
    /// Returning null declines an app option and passes it on to the next factory; the handler
    /// calls only GetResultObject.
    /// </summary>
    public interface IInfoAPIClassFactory
    {
        InfoAPIParams GetParamsObject(string pAppOption);
        InfoAPIResult GetResultObject(string pAppOption);
    }

    public delegate void InfoAPICallErrorEventHandler(object sender, InfoAPICallErrorEventArgs e);
    public delegate void InfoAPICallCompletedEventHandler(object sender, InfoAPICallCompletedEventArgs e);
    public delegate void InfoAPICallBeforeCallEventHandler(object sender, InfoAPICallBeforeCallEventArgs e);
    public delegate void InfoAPICallAfterCallEventHandler(object sender, InfoAPICallAfterCallEventArgs e);

}
