using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using EasyLink.Clients.InternalServices;
using EasyLink.Core.Contracts.Request;
using Newtonsoft.Json;

namespace EasyLink.Clients.InternalServices
{
    public interface IEasyLinkInternalServicesClient
    {
        /// <summary>
        /// Posts JSON for an application and gives back the body of the answer.
        /// </summary>
        Task<string> PostAsync(string url, string json, int applicationId);
    }

    public class EasyLinkInternalServicesClient : IEasyLinkInternalServicesClient
    {
        private static readonly HttpClient _http = new HttpClient();

        public async Task<string> PostAsync(string url, string json, int applicationId)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            message.Headers.Add("ApplicationID", applicationId.ToString());
            using (var response = await _http.SendAsync(message).ConfigureAwait(false))
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }
    }
}

namespace EasyLink.Helpers.Client
{
    public class InternalServicesClientHelper
    {
        private IEasyLinkInternalServicesClient _client;

        public InternalServicesClientHelper(IEasyLinkInternalServicesClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Posts the model as JSON to the request's wsUrl plus path and reads the answer back as a
        /// Base; a call that fails gives a Base with the error.
        /// </summary>
        public async Task<EasyLink.Core.DTO.Base> postContent<T>(T model, BaseRequest request, int applicationId, string path)
        {
            try
            {
                string answer = await _client.PostAsync(request.wsUrl.TrimEnd('/') + "/" + path.TrimStart('/'), JsonConvert.SerializeObject(model), applicationId).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<EasyLink.Core.DTO.Base>(answer) ?? throw new Exception("Empty answer from " + path);
            }
            catch (Exception ex)
            {
                var result = new EasyLink.Core.DTO.Base();
                result.ErrorMessages.Add("Internal Services Error", ex.Message);
                return result;
            }
        }
    }
}
