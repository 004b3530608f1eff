using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SealCheck.Services
{
    /// <summary>
    /// The seal-container API's answer.
    /// </summary>
    public class IDResponse
    {
        public int ID { get; set; }
        public string Message { get; set; }
    }

    public static class NetWorkApi
    {
        /// <summary>
        /// Posts the seal codes as JSON to SealContainerAPI.php beside App.CS; returns the reply (an
        /// IDResponse as JSON), or null on a non-success status or any exception.
        /// </summary>
        public static async Task<string> sendSealContainer(List<string> seals)
        {
            try
            {
                using var content = new StringContent(JsonConvert.SerializeObject(seals), Encoding.UTF8, "application/json");
                using var cliente = new HttpClient();
                var respuesta = await cliente.PostAsync(new Uri(new Uri(App.CS), "SealContainerAPI.php"), content);
                if (respuesta.IsSuccessStatusCode)
                {
                    return await respuesta.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
