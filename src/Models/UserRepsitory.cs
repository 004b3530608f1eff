/*
 * Stores signed-in accounts in a local SQLite user table so that a login can be checked later
 * without the server. Like the capture repository, one instance is created by Inicializador and
 * read through Instancia. AddUser replaces the row for an id and stores the key as a salted PBKDF2
 * hash. GetLastLoginUser checks a typed password against each stored row for that email through
 * VerificaClave, and when a row still in the older plain form matches, it moves that row to the
 * hash format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SealCheck.Models
{
    public class UserRepsitory
    {
        SQLiteConnection con;
        private static UserRepsitory instancia;

        //Singleton
        public static UserRepsitory Instancia
        {
            get 
            {
                if (instancia == null)
                {
                    throw new Exception("Debe llamar al inicializador");
                }
                else
                {
                    return instancia;
                }
            }
        }

        public static void Inicializador(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException();
            }

            if (instancia != null)
                instancia.con.Close();

            instancia = new UserRepsitory(filename);
        }

        public string EstadoMensaje;
        /// <summary>
        /// PBKDF2 iteration count shared by hashing and checking; the stored string does not record
        /// it, so changing it makes existing hashes fail to verify.
        /// </summary>
        private const int IteracionesClave = 10000;

        private static string HashClave(string password)
        {
            if (password == null) return null;
            // Each call takes a fresh 16-byte random salt, so hashing the same password twice
            // gives different strings.
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) { rng.GetBytes(salt); }
            using (var kdf = new Rfc2898DeriveBytes(password, salt, IteracionesClave))
            {
                // The stored form is the base64 salt, a colon, then the base64 of a 32-byte
                // derived key.
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(kdf.GetBytes(32));
            }
        }

        private static bool VerificaClave(string password, string almacenada, out bool formatoAnterior)
        {
            formatoAnterior = false;
            if (password == null || almacenada == null) return false;
            byte[] salt, hash;
            try
            {
                // A stored value counts as the new format only when it splits into exactly two
                // base64 parts, with a salt of at least 8 bytes and a non-empty hash.
                string[] partes = almacenada.Split(':');
                if (partes.Length != 2) throw new FormatException();
                salt = Convert.FromBase64String(partes[0]);
                hash = Convert.FromBase64String(partes[1]);
                if (salt.Length < 8 || hash.Length == 0) throw new FormatException();
            }
            catch (FormatException)
            {
                // Anything else, such as a value with no colon, is compared as plain text and
                // flagged so the caller can upgrade it.
                formatoAnterior = true;
                return almacenada == password;
            }
            byte[] calculado;
            using (var kdf = new Rfc2898DeriveBytes(password, salt, IteracionesClave))
            {
                // The key is derived to the stored hash length, so stored hashes of any length can
                // be checked.
                calculado = kdf.GetBytes(hash.Length);
            }
            int diferencia = 0;
            // The XOR differences are combined over every byte with no early exit, so the loop
            // always runs the full length; the result is true only when all bytes match.
            for (int i = 0; i < hash.Length; i++)
            {
                diferencia |= hash[i] ^ calculado[i];
            }
            return diferencia == 0;
        }

        private UserRepsitory(string dbPath)
        {
            con = new SQLiteConnection(dbPath);
            con.CreateTable<User>();
        }

        public int AddUser(int id, int idsupervisor, string username, string email, string password, int idrol, string nombreRol, string foto, int estado, int etapacuenta,
                           int flagrecordar, string location, string desclocation, int diashistorico)
        {
            int cantidad = 0;
            try
            {
                // Delete matches on the primary key Id, so any earlier row for this account is
                // removed before the insert; only Id matters in this object.
                con.Delete(new User
                {
                    Id = id,
                    Idsupervisor = idsupervisor,
                    Username = username,
                    Email = email,
                    Otd = password,
                    IdRol = idrol,
                    NombreRol = nombreRol,
                    Foto = foto,
                    Estado = estado,
                    EtapaCuenta = etapacuenta,
                    FlagRecordar = flagrecordar,
                    Fecha = DateTime.Now
                });
                // This row's Fecha starts the one-day offline sign-in window.
                // The stored Otd is a salted hash. A null password stays null.
                cantidad = con.Insert(new User
                {
                    Id = id,
                    Idsupervisor = idsupervisor,
                    Username = username,
                    Email = email,
                    Otd = HashClave(password),
                    IdRol = idrol,
                    NombreRol = nombreRol,
                    Foto = foto,
                    Estado = estado,
                    EtapaCuenta = etapacuenta,
                    FlagRecordar = flagrecordar,
                    Location = location,
                    DescLocation = desclocation,
                    DiasHistorico = diashistorico,
                    Fecha = DateTime.Now
                });
                EstadoMensaje = string.Format("Cantidad de registros afectados: {0}", cantidad);
            }
            catch (Exception ex)
            {
                // If either step throws, cantidad stays 0 and EstadoMensaje holds the error text.
                EstadoMensaje = ex.Message;
            }
            return cantidad;
        }
        public User GetLastLoginUser(string email, string password)
        {
            try
            {
                // Email is not the key, so several rows can share it; each is tried in turn, and
                // the first whose stored key verifies is returned.
                var query = con.Query<User>("SELECT * FROM user WHERE Email= ?", email);
                foreach (var u in query)
                {
                    bool formatoAnterior;
                    if (!VerificaClave(password, u.Otd, out formatoAnterior))
                    {
                        continue;
                    }
                    if (formatoAnterior)
                    {
                        // A plain match is rewritten as a hash at once; Update keeps the row's
                        // Fecha, so the offline window is not extended.
                        u.Otd = HashClave(password);
                        con.Update(u);
                    }
                    // The caller gets a copy whose Otd is the stored hash rather than the typed
                    // password.
                    return new User
                    {
                        Id = u.Id,
                        Idsupervisor = u.Idsupervisor,
                        Username = u.Username,
                        Email = u.Email,
                        Otd = u.Otd,
                        IdRol = u.IdRol,
                        NombreRol = u.NombreRol,
                        Foto = u.Foto,
                        Location = u.Location,
                        DescLocation = u.DescLocation,
                        Estado = u.Estado,
                        EtapaCuenta = u.EtapaCuenta,
                        FlagRecordar = u.FlagRecordar,
                        Fecha = u.Fecha,
                        EliminaHistorial = u.EliminaHistorial,
                        DiasHistorico = u.DiasHistorico
                    };
                }
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }

            // Null both when no row matches and when the query fails.
            return null;
        }
        public IEnumerable<User> GetAllUsers()
        {
            try
            {
                // The table query runs when the caller enumerates it, so errors at that point fall
                // outside this try.
                var query = con.Table<User>();
                return query;
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }
            return Enumerable.Empty<User>();
        }
    }
}
