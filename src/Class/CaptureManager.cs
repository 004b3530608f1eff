/*
 * Sends requests to one HTTP endpoint and turns its JSON replies into lists of Capture. Each
 * request picks its operation through an op value, sent either in the query string or as a
 * multipart form field. Capture requests turn a reply without a success status into an empty list.
 * The connection check returns the reply body or the word ERROR. The methods share no state
 * besides the URL, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Sockets;
using SealCheck.Models;
using Xamarin.Essentials;

namespace SealCheck.Class
{
    /// <summary>
    /// Client for the capture API. Each call builds its own HttpClient and disposes it.
    /// </summary>
    class CaptureManager
    {
        static string URL => App.CS;
        /// <summary>
        /// Sets a JSON Accept header and keep-alive headers on a new client; the caller owns it and
        /// disposes it through using.
        /// </summary>
        private HttpClient GetCliente()
        {
            var cliente = new HttpClient();
            cliente.DefaultRequestHeaders.Add("Accept", "application/json");
            cliente.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
            cliente.DefaultRequestHeaders.Add("Keep-Alive", "timeout=600");
            return cliente;
        }
        /// <summary>
        /// Makes up to four GET attempts, because the loop tests Contador before raising it (0, 1,
        /// 2 and 3 all pass), and returns the first successful body. An exception on any attempt
        /// ends the loop at once and yields ERROR, as do four failed statuses.
        /// </summary>
        public async Task<string> VerificaConexionServer()
        {
            using HttpClient cliente = GetCliente();
            int Contador = 0;
            try {
                while (Contador <= 3)
                {
                    Contador += 1;

                    var respuesta = await cliente.GetAsync(URL + "?op=0");
                    if (respuesta.IsSuccessStatusCode)
                    {
                        var json = await respuesta.Content.ReadAsStringAsync();
                        return json;
                    }
                }
                return "ERROR";
            }
            catch (Exception)
            {
                return "ERROR";
            }

        }

        public async Task<IEnumerable<Capture>> GetSelloInfo(string CodSello, User actualUser)
        {
            try
            {
                // Every value goes as a string part; d carries the device's local time, written
                // year first down to the second.
                using var form1 = new MultipartFormDataContent() {
                    { new StringContent("2"), "op" },
                    { new StringContent(actualUser.Id.ToString()), "i" },
                    { new StringContent(actualUser.Idsupervisor.ToString()), "ic" },
                    { new StringContent(CodSello), "p" },
                    { new StringContent(actualUser.DescLocation.ToString()), "a" },
                    { new StringContent(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), "d" },
                    { new StringContent(actualUser.Location.ToString()), "l" }
                };
                // u is sent even without Remarks, as an empty string, so the form always has the
                // same eight parts.
                if (actualUser.Remarks != null) { form1.Add(new StringContent(actualUser.Remarks.ToString()), "u"); } else { form1.Add(new StringContent(""), "u"); }

                using HttpClient client1 = new HttpClient();

                HttpResponseMessage response1 = await client1.PostAsync(URL, form1);

                if (response1.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<Capture>>(await response1.Content.ReadAsStringAsync());
                }
                // A failed status and an exception caught below both end as an empty list, so the
                // caller gets the same result from either.
                return Enumerable.Empty<Capture>();
            }
            catch (Exception)
            {
            }
            return Enumerable.Empty<Capture>();
        }

        public async Task<IEnumerable<Capture>> GetCapturaInfo(string CodSello, int CodCliente)
        {

            using HttpClient cliente = GetCliente();
            // CodSello is escaped so characters such as & or spaces stay inside the cs value;
            // unlike GetSelloInfo, exceptions here are not caught and reach the caller.
            var respuesta = await cliente.GetAsync(URL + "?op=1&cs=" + Uri.EscapeDataString(CodSello) + "&cc=" + CodCliente);
            if (respuesta.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<Capture>>(await respuesta.Content.ReadAsStringAsync());
            }
            return Enumerable.Empty<Capture>();
        }

        public async Task<IEnumerable<Capture>> LoadCapturaInfo(Capture objCaptura)
        {
            using HttpClient cliente = GetCliente();
            // Requests the bare URL, with no op value or other parameters.
            var respuesta = await cliente.GetAsync(URL);
            if (respuesta.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<Capture>>(await respuesta.Content.ReadAsStringAsync());
            }
            return Enumerable.Empty<Capture>();
        }
    }
}
