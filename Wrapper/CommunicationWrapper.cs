/*
 * Wraps one RestSharp client and one shared request for JSON calls to a fixed set of known APIs. A
 * constructor takes the base URL from the caller or from GetApiURI's chain of sources, and fixed
 * headers are added through addHeaders or taken from the caller. Each verb method sets Resource
 * and Method on the shared request and executes it. It then passes the response to
 * ValidateResponseStatus and reads the body into T, with Json.NET everywhere except GetXML. A
 * rejected response becomes an Exception whose message is a JSON LordaliaExceptionDetails, so the
 * status and any server error fields travel inside that message text.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Deserializers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Wrapper
{
    /// <summary>
    /// Every request shares one RestRequest, so headers set in the constructor go out on every
    /// call. A call's body is dropped once it has been sent; calls running at the same time on one
    /// instance are not isolated from each other.
    /// </summary>
    public class CommunicationWrapper : ICommunicationWrapper
    {
        /// <summary>
        /// Holds the base URL and a 1,200,000 ms (20 minute) timeout; each endpoint passed to a
        /// verb method is resolved against it as the request's Resource.
        /// </summary>
        RestClient _client;
        /// <summary>
        /// Resource and Method are overwritten by every call, so only headers and a body left on it
        /// carry over from one call to the next; Post and Put remove their own body.
        /// </summary>
        RestRequest _request;
        /// <summary>
        /// Value sent in x-IsServer when a LORDALIA wrapper is built with pIsServer true.
        /// </summary>
        private readonly string _ISSERVER = "1";
        /// <summary>
        /// Resolves the address for pApi through GetApiURI. Throws ArgumentException when no source
        /// yields one, which includes LOGS and LORDALIA when only the ..\LordaliaConfig.json fallback
        /// is reached.
        /// </summary>
        public CommunicationWrapper(APIs pApi)
        {
            string apiURL = GetApiURI(pApi);


            // If ServicesLinks.json exists but lacks the property for pApi, GetApiURI returns null
            // without trying other sources, and that null is rejected here as well.
            if (string.IsNullOrEmpty(apiURL))
            {
                throw new ArgumentException("Connection string not set");
            }

            // Called before the client is built; the settings it changes are process-wide, so they
            // also apply to connections made outside this wrapper.
            TLSValidator.OverrideValidation();
            _client = new RestClient(apiURL);
            _client.Timeout = 1200000;

            _request = new RestRequest();
            _request.RequestFormat = DataFormat.Json;

            // Relies on the defaults -1 and false, so this constructor never sends x-VenueID or
            // x-IsServer.
            addHeaders(pApi);
        }

        /// <summary>
        /// Uses the caller's URL directly and skips GetApiURI. pVenueID and pIsServer only change
        /// the headers for LORDALIA.
        /// </summary>
        public CommunicationWrapper(APIs pApi, string pAPIUrl, int pVenueID, bool pIsServer)
        {
            if (string.IsNullOrEmpty(pAPIUrl))
            {
                throw new ArgumentException("Connection string not set");
            }

            TLSValidator.OverrideValidation();
            _client = new RestClient(pAPIUrl);
            _client.Timeout = 1200000;

            _request = new RestRequest();
            _request.RequestFormat = DataFormat.Json;

            addHeaders(pApi, pVenueID, pIsServer);
        }


        /// <summary>
        /// Adds no API key and does not call GetApiURI or TLSValidator, so the only TLS settings in
        /// effect are those already set in the process, for example by another constructor.
        /// </summary>
        public CommunicationWrapper(string pURL, IDictionary<string, string> pCommonHeaders = null)
        {
            _client = new RestClient(pURL) { Timeout = 1200000 };
            _request = new RestRequest();
            if (pCommonHeaders != null)
            {
                foreach (string key in pCommonHeaders.Keys)
                {
                    string value;

                    if (pCommonHeaders.TryGetValue(key, out value))
                    {
                        _request.AddHeader(key, value);
                    }
                }
            }
            _request.AddHeader("Content-Type", "application/json; charset=utf-8");
            _request.RequestFormat = DataFormat.Json;
        }

        /// <summary>
        /// An APIs value not listed in the switch gets only the Content-Type header.
        /// </summary>
        private void addHeaders(APIs pApi, int pVenueID = -1, bool pIsServer = false)
        {
            _request.AddHeader("Content-Type", "application/json; charset=utf-8");


            switch (pApi)
            {
                case APIs.SHDAPI:
                    _request.AddHeader("x-api-key", Keys._SHDApiKey);
                    break;

                case APIs.PMS2:
                    _request.AddHeader("x-api-key", Keys._PMS2WEBAPIKey);
                    break;

                case APIs.LOGS:
                    _request.AddHeader("ApiKey", Keys._LOGSAPIKEY);
                    break;

                case APIs.LORDALIA:
                    _request.AddHeader("x-api-key", Keys._SEMPERAPIKEY);
                    // Built even when the ID is not positive: with the default -1 the value
                    // becomes ServerToken-1.
                    _request.AddHeader("x-session-token", "ServerToken" + pVenueID);
                    // Zero and negative IDs both leave x-VenueID out.
                    if (pVenueID > 0)
                        _request.AddHeader("x-VenueID", pVenueID.ToString());

                    if (pIsServer)
                        _request.AddHeader("x-IsServer", _ISSERVER);

                    break;

                case APIs.ShortURL:
                    _request.AddHeader("x-api-key", Keys._SHORTURLAPIKEY);
                    break;
            }
        }

        /// <summary>
        /// Lookup order is: developer PC, then ServicesLinks.json beside the binaries, then hosting
        /// environment variables, then ..\LordaliaConfig.json. The first source that applies decides
        /// the result.
        /// </summary>
        private static string GetApiURI(APIs pApi)
        {
            // On a development PC each of the five APIs maps to a fixed localhost port and no file
            // or variable is read; any other value throws instead of moving on to the next source.
            if (Methods.IsLordaliaDevelopmentPC())
            {
                switch (pApi)
                {
                    case APIs.SHDAPI:
                        return "https://localhost:44383";

                    case APIs.PMS2:
                        return "https://localhost:44381";

                    case APIs.LOGS:
                        return "https://localhost:44310";

                    case APIs.ShortURL:
                        return "https://localhost:44336";

                    case APIs.LORDALIA:
                        return "https://localhost:44388";

                    default:
                        throw new Exception("Could not produce " + pApi.ToString() + " link.");
                }
            }

            string apiLink = string.Empty;

            string servicesLinksFile = AppDomain.CurrentDomain.BaseDirectory + "ServicesLinks.json";
            // When this file exists it decides the result for all five APIs, even a null property,
            // and the later sources are skipped; only an APIs value outside the switch moves on to
            // the hosting variables.
            if (File.Exists(servicesLinksFile))
            {
                string configFile = File.ReadAllText(servicesLinksFile);
                ServicesConfig config = JsonConvert.DeserializeObject<ServicesConfig>(configFile);

                switch (pApi)
                {

                    case APIs.SHDAPI:
                        return config.SHDAPI;

                    case APIs.PMS2:
                        return config.PMS2WEBAPI;

                    case APIs.LOGS:
                        return config.LOGSAPI;

                    case APIs.ShortURL:
                        return config.SHORTURLAPI;

                    case APIs.LORDALIA:
                        return config.SEMPERAPI;
                }
            }

            // A value not in this switch leaves apiLink empty, which leads into the fallback file
            // below.
            switch (pApi)
            {
                case APIs.SHDAPI:
                    apiLink = AzurePortal.HostedServices.GetEnvironmentVariable(AzurePortal.HostedServices.ConnType.SHD_API_URI);
                    break;

                case APIs.PMS2:
                    apiLink = AzurePortal.HostedServices.GetEnvironmentVariable(AzurePortal.HostedServices.ConnType.PMS2_WEP_API_URI);
                    break;

                case APIs.LOGS:
                    apiLink = AzurePortal.HostedServices.GetEnvironmentVariable(AzurePortal.HostedServices.ConnType.LOGS_API_URI);
                    break;

                case APIs.ShortURL:
                    apiLink = AzurePortal.HostedServices.GetEnvironmentVariable(AzurePortal.HostedServices.ConnType.SHORTURL_API_URI);
                    break;

                case APIs.LORDALIA:
                    apiLink = AzurePortal.HostedServices.GetEnvironmentVariable(AzurePortal.HostedServices.ConnType.LORDALIA_API_URI);
                    break;
            }

            // Only when the hosting variable is null or empty. LordaliaConfig.json has no LOGS or
            // LORDALIA entry, so those fall through and return empty.
            if (string.IsNullOrEmpty(apiLink))
            {
                string machineFile = AppDomain.CurrentDomain.BaseDirectory + @"..\LordaliaConfig.json";

                // A missing fallback file throws IOException rather than the constructor's
                // ArgumentException; the message names the entry assembly, or leaves it blank when
                // there is none.
                if (!File.Exists(machineFile))
                {
                    throw new IOException("CommunicationWrapper could not read LordaliaConfig - From Project '" + System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name + "'");
                }

                string machineConfigFile = File.ReadAllText(machineFile);
                LordaliaConfig config = JsonConvert.DeserializeObject<LordaliaConfig>(machineConfigFile);

                switch (pApi)
                {

                    case APIs.SHDAPI:
                        return config.SHD2WEB;

                    case APIs.PMS2:
                        return config.PMS2Web;

                    case APIs.ShortURL:
                        return config.ShortURLAPI;

                    default:
                        break;
                }
            }

            // A non-empty value here came from the hosting variable.
            return apiLink;
        }

        public T Get<T>(string endpoint)
        {
            // The request timeout equals the client's; Post, Put and Delete leave it unchanged.
            _request.Resource = endpoint;
            _request.Timeout = 1200000;
            _request.Method = Method.GET;
            // A network failure does not throw here; RestSharp returns a response with status 0,
            // which ValidateResponseStatus reports as the connection case.
            IRestResponse response = _client.Execute(_request);

            ValidateResponseStatus(response);

            // A 204 passes validation with an empty body; for a reference type T, Json.NET then
            // returns null.
            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public T GetXML<T>(string endpoint)
        {
            _request.Resource = endpoint;
            _request.Timeout = 1200000;
            _request.Method = Method.GET;
            IRestResponse response = _client.Execute(_request);

            ValidateResponseStatus(response);

            // Reads the response with RestSharp's XML deserializer, so Json.NET attributes on T
            // have no effect here.
            XmlDeserializer deserializer = new XmlDeserializer();
            return deserializer.Deserialize<T>(response);
        }

        public async Task<T> GetAsync<T>(string endpoint)
        {
            _request.Resource = endpoint;
            _request.Timeout = 1200000;
            _request.Method = Method.GET;

            var response = await _client.ExecuteGetTaskAsync(_request);

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public T Post<T>(string pEndpoint, object pData)
        {
            _request.Resource = pEndpoint;
            _request.Method = Method.POST;
            // The body parameter is added to the shared request; it and the Body made of it are
            // removed once sent, so later calls on this instance don't send it again.
            Parameter data = this.CreateParameter(pData);
            _request.AddParameter(data);

            IRestResponse response = _client.Execute(_request);
            _request.Parameters.Remove(data);
            _request.Body = null;

            // Validation comes after the cleanup, so a rejected call still leaves the request
            // without its body.
            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public async Task<T> PostAsync<T>(string pEndpoint, object pData)
        {
            _request.Resource = pEndpoint;
            _request.Method = Method.POST;
            Parameter data = this.CreateParameter(pData);
            _request.AddParameter(data);

            var response = await _client.ExecutePostTaskAsync(_request);
            _request.Parameters.Remove(data);
            _request.Body = null;

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public T Put<T>(string pEndpoint, object pData)
        {
            _request.Resource = pEndpoint;
            _request.Method = Method.PUT;
            Parameter data = this.CreateParameter(pData);
            _request.AddParameter(data);

            IRestResponse response = _client.Execute(_request);
            _request.Parameters.Remove(data);
            _request.Body = null;

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public async Task<T> PutAsync<T>(string pEndpoint, object pData)
        {
            _request.Resource = pEndpoint;
            _request.Method = Method.PUT;
            Parameter data = this.CreateParameter(pData);

            _request.AddParameter(data);
            // Runs the blocking Execute on a thread-pool thread, unlike GetAsync and PostAsync,
            // which use RestSharp's task methods.
            var response = await Task.Run(() => _client.Execute(_request));
            _request.Parameters.Remove(data);
            _request.Body = null;

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public T Delete<T>(string pEndpoint)
        {
            _request.Resource = pEndpoint;
            _request.Method = Method.DELETE;
            // Sends no body of its own; it depends on the previous Post or Put having removed
            // theirs.
            IRestResponse response = _client.Execute(_request);

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public async Task<T> DeleteAsync<T>(string pEndpoint)
        {
            _request.Resource = pEndpoint;
            _request.Method = Method.DELETE;
            // Same thread-pool pattern as PutAsync.
            var response = await Task.Run(() => _client.Execute(_request));

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private Parameter CreateParameter<T>(T paramObject)
        {
            // The parameter name carries the content type and RequestBody makes RestSharp send the
            // JSON text as the raw body; a null pData is sent as the text null.
            return new Parameter("application/json", JsonConvert.SerializeObject(paramObject), ParameterType.RequestBody);
        }

        /// <summary>
        /// Accepts only a 2xx code with a Completed response that is also 200 OK or 204 No Content.
        /// Anything else, including other 2xx codes, throws an Exception whose message is the JSON
        /// of LordaliaExceptionDetails.
        /// </summary>
        private void ValidateResponseStatus(IRestResponse pResponse)
        {
            if (IsSuccessful(pResponse) &&
                (pResponse.StatusCode == HttpStatusCode.OK || pResponse.StatusCode == HttpStatusCode.NoContent))
            {
                return;
            }

            var exceptionDetails = new LordaliaExceptionDetails();

            // Status 0 means no HTTP response arrived. It is reported as Code 400 with Type
            // BadRequest, and the message is RestSharp's error text or a fixed message when that
            // text is empty.
            if ((int)pResponse.StatusCode == 0)
            {
                var exception = new LordaliaException
                {
                    Message = string.IsNullOrEmpty(pResponse.ErrorMessage) ? "Could not connect to API" : pResponse.ErrorMessage
                };

                exceptionDetails = new LordaliaExceptionDetails()
                {
                    Exception = exception,
                    Type = HttpStatusCode.BadRequest.ToString(),
                    Code = 400
                };


            }
            else if (!IsSuccessful(pResponse) || pResponse.StatusCode != HttpStatusCode.OK)
            {

                // Every nonzero status that failed the first check lands here; for example, a 201
                // Created is reported with Type Created and Code 201.
                var exception = new LordaliaException();
                try
                {
                    // The body is parsed into LordaliaException only if it contains "Message".
                    // Other bodies leave every field null. A non-JSON body containing that word
                    // makes deserialization throw, and that exception propagates instead.
                    if (pResponse.Content.Contains("Message"))
                    {
                        exception = JsonConvert.DeserializeObject<LordaliaException>(pResponse.Content);
                    }
                }
                catch { throw; }
                // Type and Code come from the real status, whereas the status-0 branch substitutes
                // 400.
                exceptionDetails = new LordaliaExceptionDetails()
                {
                    Exception = exception,
                    Type = pResponse.StatusCode.ToString(),
                    Code = (int)pResponse.StatusCode
                };

            }

            // The message is JSON such as {"Exception":{...},"Type":"NotFound","Code":404};
            // Json.NET writes null fields too.
            throw new Exception(JsonConvert.SerializeObject(exceptionDetails));

        }

        private bool IsSuccessful(IRestResponse pResponse)
        {
            // A status in 200–299 is not enough on its own: ResponseStatus must also be Completed.
            return (int)pResponse.StatusCode >= 200 &&
                (int)pResponse.StatusCode <= 299 &&
                pResponse.ResponseStatus == ResponseStatus.Completed;
        }

        /// <summary>
        /// Envelope serialized into the thrown Exception's message.
        /// </summary>
        private class LordaliaExceptionDetails
        {
            public LordaliaException Exception { get; set; }
            public string Type { get; set; }
            public int Code { get; set; }
        }

        /// <summary>
        /// Shape into which error bodies are read; properties absent from a body stay null, and
        /// InnerException nests the same shape to any depth.
        /// </summary>
        private class LordaliaException
        {
            public string Message { get; set; }
            public string ExceptionMessage { get; set; }
            public string ExceptionType { get; set; }
            public string StackTrace { get; set; }
            public LordaliaException InnerException { get; set; }
        }
    }
}
