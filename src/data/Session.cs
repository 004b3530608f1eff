/*
 * The sqlite-net row of the session table, one movement per row.
 */
using SQLite;

namespace SealCheck.data
{
    /// <summary>
    /// sqlite-net stores this enum as its integer: Change is 0, Found is 1 and PartialFound is 2.
    /// Reordering the members changes what saved rows mean.
    /// </summary>
    public enum MovementSave
    {
        Change,
        Found,
        PartialFound
    }

    /// <summary>
    /// One movement of a package's seal check.
    /// </summary>
    [Table("session")]
    public class Session
    {
        [MaxLength(50)]
        public string IdMov { get; set; }
        [MaxLength(50)]
        public string NumNotif { get; set; }
        [MaxLength(20)]
        public string Fecha { get; set; }
        [MaxLength(250)]
        public string Usuario { get; set; }
        public MovementSave Movimiento { get; set; }
        [MaxLength(50)]
        public string Referencia { get; set; }
    }
}
