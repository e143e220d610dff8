/*
 * Fetches the update manifest with one blocking HTTP GET to the address given at construction, and
 * parses the JSON body into an UpdateManifest. Nothing is caught here: a missing address, an empty
 * stream, a network failure or malformed JSON each surface as an exception, which UpdateService
 * turns into an error message.
 */
using Jalvavia.AddIn.Models;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace Jalvavia.AddIn.Services
{
    public sealed class UpdateApiClient
    {
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(UpdateManifest));
        private readonly string _manifestUrl;

        public UpdateApiClient(string manifestUrl)
        {
            // A null address is stored as empty, so GetManifest reports it as not configured
            // instead of failing inside WebRequest.Create.
            _manifestUrl = manifestUrl ?? string.Empty;
        }

        public UpdateManifest GetManifest()
        {
            if (string.IsNullOrWhiteSpace(_manifestUrl))
            {
                throw new InvalidOperationException("Updates manifest URL is not configured.");
            }

            var request = (HttpWebRequest)WebRequest.Create(_manifestUrl);
            request.Method = "GET";
            // Limits both the response wait and each stream read to 5000 ms, which bounds how long
            // a check can stall.
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            request.UserAgent = "Jalvavia-Updater/0.9";

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                if (responseStream == null)
                {
                    throw new InvalidOperationException("Updates manifest response is empty.");
                }

                // The whole body is buffered before parsing, so the serializer reads from a
                // seekable stream that has been rewound to the start.
                using (var buffer = new MemoryStream())
                {
                    responseStream.CopyTo(buffer);
                    buffer.Position = 0;
                    // A null parse result becomes an empty manifest, and its blank Version makes
                    // UpdateService report the manifest as empty.
                    return Serializer.ReadObject(buffer) as UpdateManifest ?? new UpdateManifest();
                }
            }
        }
    }
}
