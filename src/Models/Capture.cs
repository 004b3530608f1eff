/*
 * Describes one seal capture, stored by SQLite-net as a row of the capture table and also read
 * from server JSON; the MaxLength attributes size the text columns.
 */
using SQLite;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SealCheck.Models
{
    [Table("capture")]
    public class Capture
    {
        public int IdUser { get; set; }
        public int IdSupervisor { get; set; }
        [MaxLength(50)]
        public string PrimaryNumber { get; set; }
        [MaxLength(50)]
        public string ReplacedPrimaryNumber { get; set; }
        [MaxLength(50)]
        public string ContainerNumber { get; set; }
        [MaxLength(300)]
        public string Remarks { get; set; }
        [MaxLength(500)]
        public string FotoSello { get; set; }
        [MaxLength(200)]
        public string Location { get; set; }
        [MaxLength(500)]
        public string DescLocation { get; set; }
        /// <summary>
        /// Fecha is the key, so two captures stamped at the same instant cannot both be inserted.
        /// </summary>
        [PrimaryKey]
        public DateTime Fecha { get; set; }
        /// <summary>
        /// 0 marks a capture not yet sent; the repository picks the icon name from this value.
        /// </summary>
        public int FlagEnviado { get; set; }
        [MaxLength(20)]
        public string IconoEnviado { get; set; }
        public DateTime FechaEnvio { get; set; }
        [MaxLength(500)]
        public string Foto1 { get; set; }
        [MaxLength(500)]
        public string Foto2 { get; set; }
        [MaxLength(500)]
        public string Foto3 { get; set; }
        public int IsVisible { get; set; }
    }
}
