using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SealCheck.Class
{
    /// <summary>
    /// Client for the user API at App.CRM. Each call builds its own HttpClient and disposes it.
    /// </summary>
    class userManager
    {
        private HttpClient GetCliente()
        {
            var cliente = new HttpClient();
            cliente.DefaultRequestHeaders.Add("Accept", "application/json");
            return cliente;
        }

        /// <summary>
        /// Returns the server's reply ("OK"), or "ERROR" on a non-success status or any exception.
        /// </summary>
        public async Task<string> VerificaConexionServer()
        {
            try
            {
                using var cliente = GetCliente();
                var respuesta = await cliente.GetAsync(App.CRM + "?op=0");
                if (respuesta.IsSuccessStatusCode)
                {
                    return await respuesta.Content.ReadAsStringAsync();
                }
                return "ERROR";
            }
            catch (Exception)
            {
                return "ERROR";
            }
        }

        /// <summary>
        /// Operation 1: the users with this email and key; empty when none matches or on failure.
        /// </summary>
        public Task<List<UserLogin>> GetUsuarioLogin(string email, string clave)
        {
            return PostUsuarios(new MultipartFormDataContent() {
                { new StringContent("1"), "op" },
                { new StringContent(email), "e" },
                { new StringContent(clave), "k" }
            });
        }

        /// <summary>
        /// Operation 2 records the sign-in with its location and local time; returns the reply or "ERROR".
        /// </summary>
        public async Task<string> SetUsuarioLoginServer(int id, string location, DateTime fecha)
        {
            try
            {
                using var form = new MultipartFormDataContent() {
                    { new StringContent("2"), "op" },
                    { new StringContent(id.ToString()), "i" },
                    { new StringContent(location), "l" },
                    { new StringContent(fecha.ToString("yyyy-MM-dd HH:mm:ss")), "d" }
                };
                using var cliente = GetCliente();
                var respuesta = await cliente.PostAsync(App.CRM, form);
                return await respuesta.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                return "ERROR";
            }
        }

        /// <summary>
        /// Operation 3 asks the server to e-mail the key; the list holds the user when the email is known.
        /// </summary>
        public Task<List<UserLogin>> SendUsuarioEmailKey(string email)
        {
            return PostUsuarios(new MultipartFormDataContent() {
                { new StringContent("3"), "op" },
                { new StringContent(email), "e" }
            });
        }

        private async Task<List<UserLogin>> PostUsuarios(MultipartFormDataContent form)
        {
            try
            {
                using var cliente = GetCliente();
                var respuesta = await cliente.PostAsync(App.CRM, form);
                if (respuesta.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<UserLogin>>(await respuesta.Content.ReadAsStringAsync()) ?? new List<UserLogin>();
                }
            }
            catch (Exception)
            {
            }
            return new List<UserLogin>();
        }
    }
}
