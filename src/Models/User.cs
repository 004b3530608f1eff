/*
 * Holds one account row of the local user table, keyed by Id, and also serves as the signed-in
 * user passed between screens.
 */
using SQLite;
using System;
using Xamarin.Forms;

namespace SealCheck.Models
{
    [Table("user")]
    public class User
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int Idsupervisor { get; set; }
        [MaxLength(250)]
        public string Username { get; set; }
        [MaxLength(250)]
        public string Email { get; set; }
        /// <summary>
        /// UserRepsitory.VerificaClave accepts Otd either in the salt:hash form or in an older
        /// plain form.
        /// </summary>
        [MaxLength(50)]
        public string Otd { get; set; }
        public int IdRol { get; set; }
        [MaxLength(50)]
        public string NombreRol { get; set; }
        [MaxLength(50)]
        public string Foto { get; set; }
        public int Estado { get; set; }
        public int EtapaCuenta { get; set; }
        [MaxLength(500)]
        public string Remarks { get; set; }
        [MaxLength(200)]
        public string Location { get; set; }
        [MaxLength(500)]
        public string DescLocation { get; set; }
        public int FlagRecordar { get; set; }
        /// <summary>
        /// LoginViewModel refuses an offline login once Fecha is a day or more old.
        /// </summary>
        public DateTime Fecha { get; set; }
        public int EliminaHistorial { get; set; }
        public int DiasHistorico { get; set; }
    }
}
