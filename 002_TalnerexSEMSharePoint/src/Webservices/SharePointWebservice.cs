using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint.Exceptions;
using Talnerex.SEM.SharePoint.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Talnerex.SEM.SharePoint.Webservices
{
    /// <summary>
    /// The share point webservice implementation used to communicate with SharePoint.
    /// </summary>
    public class SharePointWebservice : ISharePointWebservice
    {
        #region Private Constants

        /// <summary>
        /// The diagnostics header.
        /// </summary>
        private const string DiagnosticsHeader = "x-ms-diagnostics";

        #endregion

        #region Private Properties

        /// <summary>
        /// The authentication service.
        /// </summary>
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// The url.
        /// </summary>
        private readonly string url;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointWebservice"/> class.
        /// </summary>
        /// <param name="authenticationService">
        /// The authentication service.
        /// </param>
        /// <param name="url">
        /// The url. Expected normal site collection url.
        /// </param>
        public SharePointWebservice(IAuthenticationService authenticationService, string url)
        {
            // Both arguments are checked here so that every request can rely on a usable token
            // source and site url.
            if (authenticationService == null)
            {
                throw new ArgumentNullException("authenticationService");
            }

            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }

            this.authenticationService = authenticationService;
            this.url = url;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The set meta data async.
        /// </summary>
        /// <param name="filename">
        /// The filename.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="metadata">
        /// The meta data.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        /// <exception cref="SharePointAuthenticationException">
        /// </exception>
        /// <exception cref="SharePointException">
        /// </exception>
        public async Task SetMetadataAsync(string filename, string path, IEnumerable<Metadata> metadata)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }

            // An empty metadata sequence is rejected as well, because the JSON body needs at least
            // one property after the type entry.
            if (metadata == null || !metadata.Any())
            {
                throw new ArgumentNullException("metadata");
            }
            
            try
            {
                // A new client is created for each call, so the default headers set below apply
                // only to this one request.
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await this.GetToken());
                // The request is sent as a POST, and this header together with IF-MATCH set to *
                // asks the server to merge the fields into the list item whatever its current
                // version.
                client.DefaultRequestHeaders.Add("X-HTTP-Method", "MERGE");
                client.DefaultRequestHeaders.Add("IF-MATCH", "*");
                client.DefaultRequestHeaders.Add("User-Agent", "Talnerex|TradeCensus|MetaDataUpdate/1.0");

                // Names and values are written as escaped single-quoted JSON strings, so a quote or
                // backslash in them stays part of the text.
                var metaDataAsStringProperties = metadata.Select(d => string.Format("{0}: {1}", JsonConvert.ToString(d.Name, '\''), JsonConvert.ToString(d.Value, '\'')));
                using var content = new StringContent(string.Format(
                    "{{ '__metadata': {{ 'type': 'SP.ListItem' }}, {0} }}", string.Join(",", metaDataAsStringProperties)));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // The odata=verbose media type parameter is what makes the server accept the
                // __metadata type entry in the body.
                content.Headers.ContentType.Parameters.Add(new NameValueHeaderValue("odata", "verbose"));

                var siteUrl = this.url;
                var uri = new Uri(siteUrl);

                // The server-relative path is built from the site url's path, the folder and the
                // file name; for a site at /sites/x, folder Docs and file a.pdf it gives
                // /sites/x/Docs/a.pdf, and for the root site /Docs/a.pdf.
                var serviceUrl = string.Format("{0}/_api/web/GetFileByServerRelativePath(DecodedUrl='{1}/{2}/{3}')/ListItemAllFields", siteUrl.TrimEnd('/'), uri.AbsolutePath.TrimEnd('/'), path, Uri.EscapeDataString(filename.Replace("'", "''")));
                using var response = await client.PostAsync(serviceUrl, content);

                if (!response.IsSuccessStatusCode)
                {
                    // A 401 becomes an authentication exception that carries the first diagnostics
                    // header value when the server sent one.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        IEnumerable<string> values;
                        if (response.Headers.TryGetValues(DiagnosticsHeader, out values))
                        {
                            throw new SharePointAuthenticationException(values.FirstOrDefault());
                        }

                        throw new SharePointAuthenticationException(null);
                    }

                    var errorContext = string.Format("Service url: {0}{1}", serviceUrl, Environment.NewLine)
                                       + await response.Content.ReadAsStringAsync();

                    throw new SharePointException(
                        response.StatusCode.ToString(), 
                        response.ReasonPhrase, 
                        errorContext);
                }
            }
            catch (HttpRequestException ex)
            {
                throw new NetworkException(ex);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException is HttpRequestException)
                {
                    throw new NetworkException(ex.InnerException as HttpRequestException);
                }

                throw ex;
            }
        }

        /// <summary>
        /// The upload file async.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="content">
        /// The content.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        /// <exception cref="SharePointAuthenticationException">
        /// </exception>
        /// <exception cref="SharePointException">
        /// </exception>
        public async Task<Uri> UploadFileAsync(string fileName, string path, byte[] content)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new System.ArgumentNullException("fileName");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new System.ArgumentNullException("path");
            }

            if (content == null)
            {
                throw new System.ArgumentNullException("content");
            }

            HttpResponseMessage response;

            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await this.GetToken());
                client.DefaultRequestHeaders.Add("Accept", "application/json;odata=verbose");

                using var byteArrayContent = new ByteArrayContent(content);
                // Here path is used as the list title, unlike in SetMetadataAsync, where it is
                // part of the server-relative path. With overwrite=true an existing file of the
                // same name is replaced. The file name is a quoted literal in the url, so its
                // quotes are doubled and the rest escaped.
                var serviceUrl = string.Format("{0}/_api/web/lists/getByTitle('{1}')/RootFolder/Files/add(url='{2}',overwrite=true)", this.url.TrimEnd('/'), path, Uri.EscapeDataString(fileName.Replace("'", "''")));
                response = await client.PostAsync(serviceUrl, byteArrayContent);

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        IEnumerable<string> values;
                        if (response.Headers.TryGetValues(DiagnosticsHeader, out values))
                        {
                            throw new SharePointAuthenticationException(values.FirstOrDefault());
                        }

                        throw new SharePointAuthenticationException(null);
                    }

                    var errorContext = await response.Content.ReadAsStringAsync();

                    throw new SharePointException(
                        response.StatusCode.ToString(),
                        response.ReasonPhrase,
                        errorContext);
                }
            }
            catch (HttpRequestException ex)
            {
                throw new NetworkException(ex);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException is HttpRequestException)
                {
                    throw new NetworkException(ex.InnerException as HttpRequestException);
                }

                throw ex;
            }

            // The body is read only after a success status, because every failure status has
            // already thrown above.
            var jsonResult = await response.Content.ReadAsStringAsync();

            // An empty body yields null instead of an error, and the caller treats null as a
            // failed upload.
            if (!string.IsNullOrEmpty(jsonResult))
            {
                var jsonObject = JObject.Parse(jsonResult);
                var uri = new Uri(this.url);
                // Only the scheme, host and port of the site url are kept, because ServerRelativeUrl
                // already begins with the site path.
                return new Uri(string.Format("{0}://{1}{2}", uri.Scheme, uri.Authority, jsonObject["d"]["ServerRelativeUrl"].ToString()));
            }

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The get token.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<string> GetToken()
        {
            // The token is requested for the site url itself as its audience, and a new one is
            // fetched for every request.
            var audience = new Uri(this.url);

            var token = await this.authenticationService.GetAccessTokenAsync(audience);
            
            return token;
        }
        #endregion
    }
}
