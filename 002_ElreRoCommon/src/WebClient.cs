/*
 * Provides the network layer for licensing, settings, support mail and updates, plus the TryCatch
 * wrapper used across them. TryCatch runs a delegate, reports any exception through
 * AppCenterHelper.TrackError and returns a fallback instead of rethrowing. WebClient posts through
 * SendString or SendStringAsync, which retry failures with a 200 ms pause and return an empty
 * string on final failure. Settings and support mail encrypt their payload with a key built by ght
 * and check signed replies with RSAHelper.
 */
using ElreRo.Common.Encryptors;
using ElreRo.Common.Entities;
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using ElreRo.Common.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Cache;
using System.Diagnostics;
using ElreRo.Common.LicenseHelper;

namespace ElreRo.Common
{
    public static class TryCatch
    {
        [DebuggerStepThrough]
        public static async Task ExecAsync(Func<Task> aAction, Action<Exception> aCatch = null, Action aFinaly = null)
        {
            try
            {
                await aAction();
            }
            catch (Exception ex)
            {
                AppCenterHelper.TrackError(ex);

                if (aCatch != null)
                {
                    aCatch(ex);
                }
            }
            finally
            {
                if (aFinaly != null)
                {
                    aFinaly();
                }
            }
        }

        [DebuggerStepThrough]
        public static void Exec(Action aAction, Action<Exception> aCatch = null, Action aFinaly = null)
        {
            try
            {
                aAction?.Invoke();
            }
            catch (Exception ex)
            {
                AppCenterHelper.TrackError(ex);

                aCatch?.Invoke(ex);
            }
            finally
            {
                aFinaly?.Invoke();
            }
        }


        [DebuggerStepThrough]
        public static T Exec<T>(Func<T> aAction, Func<Exception, T> aCatch = null, Action aFinaly = null)
        {
            T result;
            try
            {
                result = aAction() ?? default(T);
            }
            catch (Exception ex)
            {
                AppCenterHelper.TrackError(ex);

                if (aCatch != null)
                {
                    return aCatch(ex);
                }

                return default(T);
            }
            finally
            {
                if (aFinaly != null)
                {
                    aFinaly();
                }
            }

            return result;
        }
    }

    public class WebClient
    {
        /// <summary>
        /// Replaced on every DownloadAppUpdate call, so it always holds the client of the latest
        /// download, which callers can use to cancel it.
        /// </summary>
        public System.Net.WebClient WClient;
        /// <summary>
        /// The retry counter goes past 5 only on the sixth failure, so a request is tried at most
        /// six times.
        /// </summary>
        const int _maxRetries = 5;

        /// <summary>
        /// Exceptions of these types, or of their subclasses, never raise the "host reachable"
        /// ApplicationException.
        /// </summary>
        static List<Type> _ignoredExceptions = new List<Type> { typeof(WebException) };

        public async Task<ActivateResponse> ActivateKeyAsync(ActivateRequest data)
        {
            var serializer = new JavaScriptSerializer();
            var serializedData = serializer.Serialize(data);
            var response = await SendStringAsync(GetUrl("verify"), serializedData);

            return serializer.Deserialize<ActivateResponse>(response);
        }

        /// <summary>
        /// Blocks until the service answers. A WebException inside SendString leaves an empty
        /// response to deserialize.
        /// </summary>
        public ActivateResponse ActivateKey(ActivateRequest data)
        {
            var serializer = new JavaScriptSerializer();
            var serializedData = serializer.Serialize(data);
            FileLogger.Log(LogType.Debug, "WebClient.ActivateKey request sent");
            var response = SendString(GetUrl("verify"), serializedData);
            FileLogger.Log(LogType.Debug, "WebClient.ActivateKey response received");

            return serializer.Deserialize<ActivateResponse>(response);
        }

        public ActivateResponse DeactivateKey(ActivateRequest data)
        {
            var serializer = new JavaScriptSerializer();
            var serializedData = serializer.Serialize(data);
            var response = SendString(GetUrl("deactivate"), serializedData);

            return serializer.Deserialize<ActivateResponse>(response);
        }

        /// <summary>
        /// Attachments must be a List&lt;string&gt; of file paths; in the caller's dictionary they
        /// are replaced with name and Base64 data pairs. Any failure, such as a missing file or a
        /// different type, is tracked and swallowed, and nothing is returned.
        /// </summary>
        public void SendEmail(Dictionary<string, object> data)
        {
            TryCatch.Exec(() =>
            {
                if (data.ContainsKey("Attachments"))
                {
                    var attachList = new List<Dictionary<string, string>>();
                    foreach (var at in data["Attachments"] as List<string>)
                    {
                        attachList.Add(new Dictionary<string, string>()
                        {
                            { "name", Path.GetFileName(at) },
                            { "data", Convert.ToBase64String(File.ReadAllBytes(at)) }
                        });
                    }

                    data["Attachments"] = attachList;
                }

                // The JSON is encrypted with the same ght key that GetSettings uses.
                var encData = EncryptorHelper.Encrypt(data.JsonSerialize(), ght());
                SendString(Constants.ServicesWebUrl + "/support/sendEmail.php", encData);
            });
        }

        public string GetAppUpdateInfo()
        {
            // A null body sends a POST with no content.
            return SendString(Constants.ServicesWebUrl + "/app_update/update.json", null);
        }

        /// <summary>
        /// Returns at once; progress and completion arrive through the client's events.
        /// </summary>
        public void DownloadAppUpdate(string url, Action<int> progressCallback, Action completionCallback, string savePath)
        {
            WClient = new System.Net.WebClient();

            WClient.DownloadProgressChanged += (s, e) =>
            {
                if (progressCallback != null)
                {
                    progressCallback(e.ProgressPercentage);
                }
            };

            WClient.DownloadFileCompleted += (s, e) =>
            {
                // Completion is reported only for a finished download, never after an error or a
                // cancel.
                if (completionCallback != null && e.Error == null && !e.Cancelled)
                {
                    completionCallback();
                }
            };

            WClient.DownloadDataCompleted += (s, e) =>
            {
                if (completionCallback != null)
                {
                    completionCallback();
                }
            };

            // The file keeps the URL's last segment; for example, a URL ending in "/setup.exe"
            // saves to savePath\setup.exe.
            WClient.DownloadFileAsync(new Uri(url), Path.Combine(savePath, Path.GetFileName(url)));
        }

        /// <summary>
        /// Returns null for an empty or unparsable reply, and throws ApplicationException when the
        /// signature check fails. A reply without Token, Signature or Data throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, object> GetSettings()
        {
            var post = EncryptorHelper.Encrypt(gha(), ght());
            var response = SendString(Constants.ServicesWebUrl + "/settings/settings.php", post);
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }


            var respObj = response.JsonDeserialize<Dictionary<string, string>>();
            if (respObj == null)
            {
                return null;
            }

            // The Token signature is checked against the built-in Constants.SignaturePubKey before
            // Data is decrypted.
            if (RSAHelper.Verify(respObj["Token"], respObj["Signature"], Constants.SignaturePubKey))
            {
                var decJson = EncryptorHelper.Decrypt(respObj["Data"], ght());
                // A JSON object comes back as Dictionary<string, object>; any other JSON shape
                // yields null through the as cast.
                return new JavaScriptSerializer().DeserializeObject(decJson) as Dictionary<string, object>;
            }

            throw new ApplicationException("not valid");
        }

        private async Task<string> SendStringAsync(string url, string postData, int retry = 0)
        {
            // The outer TryCatch tracks anything that escapes the inner handlers.
            return await TryCatch.Exec<Task<string>>(async () =>
            {
                try
                {
                    var result = String.Empty;
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    var byteArray = Encoding.UTF8.GetBytes(postData);
                    request.ContentType = "application/text";
                    request.ContentLength = byteArray.Length;
                    // NoCacheNoStore makes every attempt reach the server.
                    request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                    var dataStream = request.GetRequestStream();

                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    using (var response = await request.GetResponseAsync())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                result = reader.ReadToEnd();
                            }
                        }
                    }

                    return result;
                }
                catch (WebException)
                {
                    // Errors such as HTTP error statuses, name failures and timeouts surface as
                    // WebException and return an empty string at once, without retrying.
                    return String.Empty;
                }
                catch (Exception ex)
                {
                    // The counter starts at 0 and is raised on each failure; the sixth failure
                    // makes it 6, which exceeds 5, so retrying stops.
                    if (++retry > _maxRetries)
                    {
                        // Throws only when the host answers a ping and the exception is not an
                        // ignored type; otherwise the call is treated as offline and returns an
                        // empty string.
                        if (IsInternetAvailable(url))
                        {
                            if (!IsIgnoredException(ex))
                            {
                                throw new ApplicationException($"WebClient.SendStringAsync.  Can't Post data to {url}(host reachable), retried {_maxRetries} times", ex);
                            }
                        }

                        return String.Empty;
                    }

                    await Task.Delay(200);

                    return this.SendString(url, postData, retry);
                }
            }, ex => new Task<string>(() => ""));
        }

        private string SendString(string url, string postData, int retry = 0)
        {
            // A throw inside is caught by this TryCatch, tracked and turned into an empty string,
            // so callers always get a string. Each retry level has its own TryCatch.
            return TryCatch.Exec(() =>
           {
               try
               {
                   var request = (HttpWebRequest)WebRequest.Create(url);
                   request.Method = "POST";

                   // With null data no body is written and ContentLength stays unset.
                   if (postData != null)
                   {
                       var byteArray = Encoding.UTF8.GetBytes(postData);

                       request.ContentType = "application/text";
                       request.ContentLength = byteArray.Length;
                       var dataStream = request.GetRequestStream();

                       dataStream.Write(byteArray, 0, byteArray.Length);
                       dataStream.Close();
                   }



                   // The three using declarations dispose the reader, the stream and the response
                   // in reverse order.
                   using (var response = (HttpWebResponse)request.GetResponse())
                   using (var stream = response.GetResponseStream())
                   using (var reader = new StreamReader(stream))
                   {
                       return reader.ReadToEnd();
                   }


               }
               catch (WebException)
               {
                   return String.Empty;
               }
               catch (Exception ex)
               {
                   if (++retry > _maxRetries)
                   {
                       if (IsInternetAvailable(url))
                       {
                           if (!IsIgnoredException(ex))
                           {
                               throw new ApplicationException($"WebClient.SendString.  Can't Post data to {url}(host reachable), retried {_maxRetries} times", ex);
                           }
                       }

                       return String.Empty;
                   }

                   // Blocks the calling thread for 200 ms before the next attempt.
                   Task.Delay(200).Wait();

                   return this.SendString(url, postData, retry);
               }
           }, (ex) => String.Empty);
        }

        private static string GetUrl(string operation)
        {
            // Appends the operation and a trailing slash to the fixed base address; for example,
            // "verify" ends the URL in "verify/".
            return "https://api.vendor.example/api/v1/app//" + $"{operation}/";
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors. Its signature
        /// matches RemoteCertificateValidationCallback.
        /// </summary>
        private static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the same 80-character string on every call; GetSettings posts it, encrypted, as
        /// the request body.
        /// </summary>
        private string gha()
        {
            var sb = new StringBuilder();

            int len = 81;
            for (int i = 1; i < len; i++)
            {
                var z = i + (len - i) % (40) + (i * 12);
                while (z > 126)
                    z -= 99 + i;
                while (z < 48)
                    z += 44;
                // Code 92, a backslash, is shifted up, so the string never contains that
                // character.
                if (z == 92)
                    z += 11;
                sb.Append((char)z);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the same 48-character string on every call. It is the shared key for the
        /// SendEmail payload and for both the GetSettings request and reply, so every party must
        /// derive the same string.
        /// </summary>
        private string ght()
        {
            var sb = new StringBuilder();

            int len = 49;
            for (int i = 1; i < len; i++)
            {
                var z = i + (len - i) % (24) + (i * 4);
                while (z > 126)
                    z -= 101 + i;
                while (z < 48)
                    z += 42;
                if (z == 92)
                    z += 13;
                sb.Append((char)z);
            }

            return sb.ToString();
        }

        /// <summary>
        /// WebException is not caught separately here, so it is retried too. Because WebException
        /// is an ignored type, running out of retries then returns an empty string instead of
        /// throwing.
        /// </summary>
        public string GetString(string url, int retry = 0)
        {
            return TryCatch.Exec(() =>
            {
                try
                {
                    // This setting is process-wide and applies to every request made later in the
                    // process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";

                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    if (++retry > _maxRetries)
                    {
                        if (IsInternetAvailable(url))
                        {
                            if (!IsIgnoredException(ex))
                            {
                                throw new ApplicationException($"WebClient.GetString.  Can't get data from {url}(host reachable) , retried {_maxRetries} times", ex);
                            }
                        }

                        return string.Empty;
                    }

                    Task.Delay(200).Wait();

                    return GetString(url, retry);
                }

            }, (ex) => string.Empty);
        }

        /// <summary>
        /// Returns false when no network interface is up, when the ping does not succeed, or on any
        /// exception, such as a malformed URL.
        /// </summary>
        private bool IsInternetAvailable(string url)
        {
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    var uri = new Uri(url);
                    var pingResult = new Ping().Send(uri.Host).Status;

                    return pingResult == IPStatus.Success;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        private bool IsIgnoredException(Exception ex)
        {
            var exType = ex.GetType();

            // IsAssignableFrom lets subclasses of a listed type match as well.
            return _ignoredExceptions.Any(i => i.IsAssignableFrom(exType));
        }
    }
}
