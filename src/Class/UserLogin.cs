namespace SealCheck.Class
{
    /// <summary>
    /// A user as the user API answers it; otd is the key that the app caches hashed.
    /// </summary>
    public class UserLogin
    {
        public int id { get; set; }
        public int idsupervisor { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string otd { get; set; }
        public int idrol { get; set; }
        public string nombrerol { get; set; }
        public string foto { get; set; }
        public int estado { get; set; }
        public int etapaCuenta { get; set; }
        public string location { get; set; }
        public string desclocation { get; set; }
        public int EliminaHistorial { get; set; }
        public int DiasHistorico { get; set; }
    }
}
