using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Vega.PolarisMailing
{
    /// <summary>
    /// Client of the "accounts" resource of the SMS provider's REST API (the HttpClient comes from
    /// UMessageSMS.CreateSmsApiHttpClient, which sets the provider's address and the account's
    /// credentials).
    /// </summary>
    public class AccountsClient
    {
        readonly HttpClient _HttpClient;

        public AccountsClient(HttpClient httpClient)
        {
            _HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// The account's blacklist: the numbers that answered STOP, one a line ("" when none).
        /// </summary>
        public async Task<string> GetAccountBlacklistAsync2(string accountCode, CancellationToken cancellationToken)
        {
            using (var response = await _HttpClient.GetAsync(AccountPath(accountCode) + "/blacklist", cancellationToken).ConfigureAwait(false))
            {
                string body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                SendSMS.ThrowIfError(response, body);
                return body;
            }
        }

        /// <summary>
        /// Takes the numbers of the file (one a line) off the account's blacklist, once handled.
        /// </summary>
        public Task DeleteAccountBlacklistAsync(string accountCode, FileParameter file)
        {
            return DeleteAccountBlacklistAsync(accountCode, file, CancellationToken.None);
        }

        public async Task DeleteAccountBlacklistAsync(string accountCode, FileParameter file, CancellationToken cancellationToken)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            using (var content = new MultipartFormDataContent())
            {
                var part = new StreamContent(file.Data);
                part.Headers.ContentType = MediaTypeHeaderValue.Parse(string.IsNullOrEmpty(file.ContentType) ? "text/plain" : file.ContentType);
                content.Add(part, "file", string.IsNullOrEmpty(file.FileName) ? "blacklist.txt" : file.FileName);
                using (var request = new HttpRequestMessage(HttpMethod.Delete, AccountPath(accountCode) + "/blacklist") { Content = content })
                using (var response = await _HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    string body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    SendSMS.ThrowIfError(response, body);
                }
            }
        }

        static string AccountPath(string accountCode)
        {
            return "accounts/" + Uri.EscapeDataString(accountCode ?? "");
        }
    }
}
