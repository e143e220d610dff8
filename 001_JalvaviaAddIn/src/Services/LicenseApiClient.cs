/*
 * Sends license activation, trial-start and validation requests to a license server as JSON POSTs,
 * and turns every outcome into a LicenseActionResult instead of an exception. Each public method
 * builds an HttpWebRequest for its endpoint under the base URL. It then hands that request and a
 * body-writing delegate to SendAndRead, which writes the body, reads the response and, on
 * WebException, reads any error response the server sent. ReadResponse deserializes the JSON body.
 * A missing, empty or unparsable body becomes a failure from CreateUnexpectedResponse. Failures
 * with no response at all are flagged IsNetworkError.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using Jalvavia.AddIn.Models;

namespace Jalvavia.AddIn.Services
{
    public sealed class LicenseApiClient
    {
        /// <summary>
        /// One serializer per request type is built once and shared by all instances; the single
        /// response serializer serves all three endpoints.
        /// </summary>
        private static readonly DataContractJsonSerializer ActivateRequestSerializer =
            new DataContractJsonSerializer(typeof(ActivateLicenseRequest));

        private static readonly DataContractJsonSerializer TrialRequestSerializer =
            new DataContractJsonSerializer(typeof(StartTrialRequest));

        private static readonly DataContractJsonSerializer ValidateRequestSerializer =
            new DataContractJsonSerializer(typeof(ValidateLicenseRequest));

        private static readonly DataContractJsonSerializer ResponseSerializer =
            new DataContractJsonSerializer(typeof(LicenseActionResult));

        private readonly string _baseUrl;

        public LicenseApiClient(string baseUrl)
        {
            _baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
        }

        public LicenseActionResult Activate(ActivateLicenseRequest request)
        {
            // WebRequest.Create runs outside SendAndRead's try, so an invalid URL throws to the
            // caller rather than becoming a result.
            var httpRequest = (HttpWebRequest)WebRequest.Create(_baseUrl + "/api/license/activate");
            httpRequest.Method = "POST";
            httpRequest.ContentType = "application/json; charset=utf-8";
            httpRequest.Accept = "application/json";

            // The lambda captures the request; serialization happens only after SendAndRead has
            // opened the request stream.
            return SendAndRead(httpRequest, stream => ActivateRequestSerializer.WriteObject(stream, request));
        }

        public LicenseActionResult StartTrial(StartTrialRequest request)
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(_baseUrl + "/api/license/trial/start");
            httpRequest.Method = "POST";
            httpRequest.ContentType = "application/json; charset=utf-8";
            httpRequest.Accept = "application/json";

            return SendAndRead(httpRequest, stream => TrialRequestSerializer.WriteObject(stream, request));
        }

        public LicenseActionResult Validate(ValidateLicenseRequest request)
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(_baseUrl + "/api/license/validate");
            httpRequest.Method = "POST";
            httpRequest.ContentType = "application/json; charset=utf-8";
            httpRequest.Accept = "application/json";

            return SendAndRead(httpRequest, stream => ValidateRequestSerializer.WriteObject(stream, request));
        }

        /// <summary>
        /// The body is written inside the try, because opening the request stream is what
        /// connects: a server that can't be reached is then a network error, as the offline grace
        /// period expects, and not an exception.
        /// </summary>
        private LicenseActionResult SendAndRead(HttpWebRequest httpRequest, Action<Stream> writeBody)
        {
            try
            {
                // Disposing the request stream finishes the body before GetResponse is called.
                using (var stream = httpRequest.GetRequestStream())
                {
                    writeBody(stream);
                }

                using (var response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    return ReadResponse(response.GetResponseStream(), response.StatusCode);
                }
            }
            catch (WebException ex)
            {
                // Status codes outside 2xx raise WebException with Response set, so a server's
                // JSON error result, e.g. a 400 carrying Success false and a message, is parsed on
                // the same path as a success.
                var errorResponse = ex.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    using (errorResponse)
                    {
                        return ReadResponse(errorResponse.GetResponseStream(), errorResponse.StatusCode);
                    }
                }

                // Reached only when no HTTP response exists, such as a refused connection, failed
                // DNS lookup or timeout.
                return new LicenseActionResult
                {
                    Success = false,
                    Message = BuildNetworkError(ex),
                    IsNetworkError = true
                };
            }
        }

        private static string BuildNetworkError(WebException ex)
        {
            // These three statuses get a fixed message saying the license server could not be
            // reached; other failures use the exception text, then a generic communication-error
            // message.
            if (ex.Status == WebExceptionStatus.ConnectFailure ||
                ex.Status == WebExceptionStatus.NameResolutionFailure ||
                ex.Status == WebExceptionStatus.Timeout)
            {
                return "Не удалось подключиться к серверу лицензий.";
            }

            if (!string.IsNullOrWhiteSpace(ex.Message))
            {
                return ex.Message;
            }

            return "Ошибка связи с сервером лицензий.";
        }

        private static LicenseActionResult ReadResponse(Stream responseStream, HttpStatusCode statusCode)
        {
            if (responseStream == null)
            {
                return CreateUnexpectedResponse(statusCode, string.Empty);
            }

            using (var buffer = new MemoryStream())
            {
                // The whole body is buffered so the same bytes can be tried as JSON and, if that
                // fails, decoded as text.
                responseStream.CopyTo(buffer);
                var responseBytes = buffer.ToArray();
                if (responseBytes.Length == 0)
                {
                    return CreateUnexpectedResponse(statusCode, string.Empty);
                }

                try
                {
                    using (var jsonStream = new MemoryStream(responseBytes))
                    {
                        // A body that is not a LicenseActionResult yields null through "as", and
                        // any deserialization exception is swallowed; both fall through to the
                        // text path.
                        var parsed = ResponseSerializer.ReadObject(jsonStream) as LicenseActionResult;
                        if (parsed != null)
                        {
                            return parsed;
                        }
                    }
                }
                catch
                {
                    // Fall through to a user-friendly message below.
                }

                // The text is used only to pick a message, never returned as data.
                var responseText = Encoding.UTF8.GetString(responseBytes);
                return CreateUnexpectedResponse(statusCode, responseText);
            }
        }

        private static LicenseActionResult CreateUnexpectedResponse(HttpStatusCode statusCode, string responseText)
        {
            // 502, 503 and 504 are marked as network errors so callers treat gateway failures like
            // an unreachable server.
            return new LicenseActionResult
            {
                Success = false,
                Message = BuildUnexpectedResponseMessage(statusCode, responseText),
                IsNetworkError =
                    statusCode == HttpStatusCode.BadGateway ||
                    statusCode == HttpStatusCode.ServiceUnavailable ||
                    statusCode == HttpStatusCode.GatewayTimeout
            };
        }

        private static string BuildUnexpectedResponseMessage(HttpStatusCode statusCode, string responseText)
        {
            // Gateway statuses take priority over body text. Otherwise a body containing "blocked"
            // in any case gives a license-blocked message. Anything else reports the numeric
            // status, e.g. 500 gives "(500)".
            if (statusCode == HttpStatusCode.BadGateway ||
                statusCode == HttpStatusCode.ServiceUnavailable ||
                statusCode == HttpStatusCode.GatewayTimeout)
            {
                return "Сервер лицензий временно недоступен.";
            }

            if (!string.IsNullOrWhiteSpace(responseText) &&
                responseText.IndexOf("blocked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Лицензия заблокирована.";
            }

            return string.Format(
                "Сервер лицензий вернул неожиданный ответ ({0}).",
                (int)statusCode);
        }
    }
}
