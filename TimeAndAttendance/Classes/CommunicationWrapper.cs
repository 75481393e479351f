/*
 * Wraps a RestSharp client and one reusable RestRequest to call a JSON HTTP API, with Json.NET
 * doing serialization. The parameterless constructor loads the base URL and venue number from the
 * settings file into static fields that every instance shares until resetAPIUrl clears the URL,
 * then adds fixed headers. The other constructor takes a URL and optional headers instead. Public
 * Get, Post and async methods set the request's Resource, and sometimes its Timeout, then hand off
 * to private helpers. Those helpers set the HTTP method, attach a JSON body, execute the request
 * and strip the body again. A synchronous response that is not 200 OK becomes an Exception whose
 * message is a serialized LordaliaExceptionDetails.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace TimeAndAttendance.Classes

{
    public class CommunicationWrapper
    {
        /// <summary>
        /// Static, so the venue number loaded once is shared by all instances. Any value of 0 or
        /// below, such as a missing settings file, makes readConfig load it again.
        /// </summary>
        private static int _VenueID = -1;
        /// <summary>
        /// Static base URL. readConfig reloads it only while it is empty, and resetAPIUrl sets it
        /// back to empty.
        /// </summary>
        private static string _apiURL = "";

        private RestClient _client;
        /// <summary>
        /// One request object serves every call on this instance. Each call overwrites its
        /// Resource, Method, Timeout and body, so overlapping calls on one instance would share and
        /// overwrite this state.
        /// </summary>
        private RestRequest _request;
        private string _UndefinedErrorText = "Unable to connect to Lordalia server";

        private string _apiKey = "<API_KEY>";

        /// <summary>
        /// Settings are read before the URL is checked, so an empty or missing URL in Settings.json
        /// surfaces here as an ArgumentException. The headers carry the venue number: venue 7 gives
        /// the session token "ServerToken7" and x-VenueID "7".
        /// </summary>
        public CommunicationWrapper()
        {
            readConfig();
            if (String.IsNullOrEmpty(_apiURL))
            {
                throw new ArgumentException("Connection string not set");
            }

            // Installs process-wide ServicePointManager TLS settings before the client is created.
            TLSValidator.OverrideValidation();

            _client = new RestClient(_apiURL);
            setClientTimeout(_client);
            _request = new RestRequest();

            _request.AddHeader("Content-Type", "application/json; charset=utf-8");
            _request.AddHeader("x-api-key", _apiKey);
            _request.AddHeader("x-session-token", "ServerToken" + _VenueID.ToString());
            _request.AddHeader("x-VenueID", _VenueID.ToString());
            _request.AddHeader("x-IsServer", "1");
            _request.RequestFormat = DataFormat.Json;
        }

        /// <summary>
        /// Fills only the fields that are still unset. Once a URL is loaded, later edits to the
        /// settings file are ignored until resetAPIUrl runs. Errors from reading or parsing the
        /// file propagate to the caller unchanged.
        /// </summary>
        private void readConfig()
        {
            try
            {
                var settings = SettingsController.ReadFromJsonFile();

                if (settings != null)
                {
                    if (String.IsNullOrEmpty(_apiURL))
                    {
                        _apiURL = settings.URL.ToString();
                    }

                    if (_VenueID <= 0)
                    {
                        _VenueID = settings.VenueID;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string GetApiURI()
        {
            return _apiURL;
        }

        /// <summary>
        /// Targets the given URL without reading settings or changing TLS configuration. Caller
        /// headers are added first, then Content-Type.
        /// </summary>
        public CommunicationWrapper(string pURL, Dictionary<string, string> pCommonHeaders = null)
        {
            _client = new RestClient(pURL);
            setClientTimeout(_client);
            _request = new RestRequest();
            if (pCommonHeaders != null)
            {
                foreach (string key in pCommonHeaders.Keys)
                {
                    string value = string.Empty;
                    if (pCommonHeaders.TryGetValue(key, out value))
                    {
                        _request.AddHeader(key, value);
                    }
                }
            }
            _request.AddHeader("Content-Type", "application/json; charset=utf-8");
            _request.RequestFormat = DataFormat.Json;
        }

        private void setClientTimeout(RestClient pClient)
        {
            // 20 minutes, so that long requests are not cut off.
            pClient.Timeout = 1200000;
        }

        /// <summary>
        /// Sets a 100 000 ms request timeout on the shared request before calling the private Get.
        /// </summary>
        public T Get<T>(string endpoint)
        {
            _request.Resource = endpoint;
            _request.Timeout = 100000;
            return Get<T>();
        }

        public T Get<T>(string endpoint, int timeout)
        {
            _request.Resource = endpoint;
            _request.Timeout = timeout;
            return Get<T>();
        }

        /// <summary>
        /// Does not assign Timeout, so the request keeps whatever value an earlier call on this
        /// instance left.
        /// </summary>
        public T Post<T>(string pEndpoint, Object pData)
        {
            _request.Resource = pEndpoint;
            return Post<T>(pData);
        }

        public T Post<T>(string pEndpoint, Object pData, int timeout)
        {
            _request.Resource = pEndpoint;
            _request.Timeout = timeout;
            return Post<T>(pData);
        }

        public T Post<T>(string pEndpoint, List<Object> pData)
        {
            _request.Resource = pEndpoint;
            return Post<T>(pData);
        }

        /// <summary>
        /// Fire-and-forget: the callback is empty, so neither the status nor the body is checked or
        /// returned.
        /// </summary>
        public void GetAsync(string pEndpoint)
        {
            _request.Resource = pEndpoint;
            GetAsync();
        }

        public void PostAsync(string pEndpoint, Object pData)
        {
            _request.Resource = pEndpoint;
            PostAsync(pData);
        }

        public void PostAsync(string pEndpoint, List<Object> pData)
        {
            _request.Resource = pEndpoint;
            PostAsync(pData);
        }

        /// <summary>
        /// Checks only for status 0, where no response arrived, and throws
        /// EntryPointNotFoundException in that case. Other error codes pass silently.
        /// </summary>
        private void Delete<T>(Object toDelete)
        {
            _request.Method = Method.DELETE;
            var param = CreateParameter(toDelete);
            _request.AddParameter(param);
            var response = _client.Execute(_request);
            // Removing the parameter and clearing Body keeps the next call on this shared request
            // from resending this payload.
            _request.Parameters.Remove(param);
            _request.Body = null;
            if (Convert.ToInt32(response.StatusCode) == 0)
            {
                throw new System.EntryPointNotFoundException(_UndefinedErrorText);
            }
        }

        /// <summary>
        /// Validation runs first, so only a 200 OK body reaches Json.NET.
        /// </summary>
        private T Get<T>()
        {
            _request.Method = Method.GET;
            var response = _client.Execute(_request);

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private T Post<T>(Object toPost)
        {
            _request.Method = Method.POST;
            var param = CreateParameter(toPost);
            _request.AddParameter(param);
            var response = _client.Execute(_request);
            _request.Parameters.Remove(param);
            _request.Body = null;

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private T Post<T>(List<Object> toPost)
        {
            _request.Method = Method.POST;
            var param = CreateParameter(toPost);
            _request.AddParameter(param);
            var response = _client.Execute(_request);
            _request.Parameters.Remove(param);
            _request.Body = null;

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private void Put<T>(Object toPut)
        {
            _request.Method = Method.PUT;
            var param = CreateParameter(toPut);
            _request.AddParameter(param);
            var response = _client.Execute(_request);
            _request.Parameters.Remove(param);
            _request.Body = null;

            ValidateResponseStatus(response);
        }

        /// <summary>
        /// Serializes the object to JSON and attaches it as the raw request body with content type
        /// application/json.
        /// </summary>
        private Parameter CreateParameter<T>(T paramObject)
        {
            return new Parameter("application/json", JsonConvert.SerializeObject(paramObject), ParameterType.RequestBody);
        }

        private void GetAsync()
        {
            _request.Method = Method.GET;
            _request.Timeout = 100000;
            _client.ExecuteAsync(_request, response => { });
        }

        private void PostAsync(Object toPost)
        {
            _request.Method = Method.POST;
            var param = CreateParameter(toPost);
            _request.AddParameter(param);
            _client.ExecuteAsync(_request, response => { });
            _request.Parameters.Remove(param);
            _request.Body = null;
        }

        private void PostAsync(List<Object> toPost)
        {
            _request.Method = Method.POST;
            _request.Timeout = 100000;
            var param = CreateParameter(toPost);
            _request.AddParameter(param);
            _client.ExecuteAsync(_request, response => { });
            _request.Parameters.Remove(param);
            _request.Body = null;
        }

        /// <summary>
        /// Returns only for status 200 together with IsSuccessful, so any other code, including
        /// 201, ends in an exception. Status 0 is what RestSharp reports when no HTTP response was
        /// received. That case is reported as code 400, with the transport error text or the
        /// default text. For any other status, the body is parsed into LordaliaException only when
        /// it contains "Message". If that parse fails, the raw body becomes the thrown message
        /// instead. In every other path the thrown message is the details object serialized to
        /// JSON.
        /// </summary>
        private void ValidateResponseStatus(IRestResponse pResponse)
        {
            if (pResponse.StatusCode == HttpStatusCode.OK && pResponse.IsSuccessful)
            {
                return;
            }

            var ex = new LordaliaExceptionDetails();

            if (Convert.ToInt32(pResponse.StatusCode) == 0)
            {
                var lordaliaException = new LordaliaException
                {
                    Message = (String.IsNullOrEmpty(pResponse.ErrorMessage)) ? _UndefinedErrorText : pResponse.ErrorMessage
                };
                ex = new LordaliaExceptionDetails{Exception = lordaliaException, Type = HttpStatusCode.BadRequest.ToString(), Code = 400};
            }
            else if ((!pResponse.IsSuccessful) || pResponse.StatusCode != HttpStatusCode.OK)
            {
                LordaliaException lordaliaException = new LordaliaException();

                try 
                {
                    if (pResponse.Content.Contains("Message"))
                    {
                        lordaliaException = JsonConvert.DeserializeObject<LordaliaException>(pResponse.Content);
                    }                    
                }
                catch (Exception)
                {
                    throw new Exception(pResponse.Content);
                }
                
                ex = new LordaliaExceptionDetails
                {
                    Exception = lordaliaException,
                    Type = pResponse.StatusCode.ToString(),
                    Code = Convert.ToInt32(pResponse.StatusCode)
                };
            }            

            throw new Exception(JsonConvert.SerializeObject(ex));
        }

        /// <summary>
        /// Clears the shared URL so the next parameterless construction rereads Settings.json. A
        /// positive venue number is not cleared and stays in effect.
        /// </summary>
        public static void resetAPIUrl()
        {
            _apiURL = "";
        }

        //This class is to set the same shape of objects when a Lordalia Exception is caught
        public class LordaliaExceptionDetails
        {
            public LordaliaException Exception;
            public string Type;
            /// <summary>
            /// The numeric HTTP status, or 400 when no response arrived.
            /// </summary>
            public int Code;
        }

        /// <summary>
        /// The field names are the JSON keys that Json.NET maps from an error body. InnerException
        /// nests the same shape.
        /// </summary>
        public class LordaliaException
        {
            public string Message;
            public string ExceptionMessage;
            public string ExceptionType;
            public string StackTrace;
            public LordaliaException InnerException;
        }
    }
}
