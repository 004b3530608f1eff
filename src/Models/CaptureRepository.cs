/*
 * Keeps captures in a local SQLite database through one shared repository instance. Inicializador
 * must run first: it opens the connection and creates the capture table, and it closes and
 * replaces any earlier instance; Instancia then returns that instance. Write methods return the
 * count of affected rows and store that count, or the error text, in EstadoMensaje, while the list
 * queries return null on failure. Inserts and updates set IconoEnviado from FlagEnviado, and
 * ShowOrHideGetAllCaptures is built on UpdateCaptureObj and GetAllCaptures.
 */
using SQLite;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace SealCheck.Models
{
    public class CaptureRepository
    {
        SQLiteConnection con;
        private static CaptureRepository instancia;

        //Singleton
        public static CaptureRepository Instancia
        {
            get
            {
                // Any use before Inicializador throws here instead of handing back null.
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

            // On a second call the old connection is closed before the swap, so code still holding
            // the old instance works against a closed connection.
            if (instancia != null)
                instancia.con.Close();

            instancia = new CaptureRepository(filename);
        }

        /// <summary>
        /// Set by every write and by every failure; it holds only the latest outcome.
        /// </summary>
        public string EstadoMensaje;
        private CaptureRepository(string dbPath)
        {
            con = new SQLiteConnection(dbPath);
            con.CreateTable<Capture>();          
        }
        public int AddCapture(int idUser, int idSupervisor, string primaryNumber, string replacedPrimaryNumber, string containerNumber, string remarks, string fotoSello, string location,
                                     int flagEnviado, DateTime fechaEnvio, string foto1, string foto2, string foto3)
        {
            int cantidad = 0;
            // The icon defaults to ic_LoadOk; only a FlagEnviado of exactly 0 switches it to
            // ic_LoadOff, so 1, 2 or -1 all count as sent.
            string icono = "ic_LoadOk";
            try
            {
                if (flagEnviado == 0) { icono = "ic_LoadOff"; }
                // Fecha takes the current time and serves as the primary key; DescLocation and
                // IsVisible are not assigned here and keep their defaults.
                Capture objCapture = new Capture
                {
                    IdUser = idUser,
                    IdSupervisor = idSupervisor,
                    PrimaryNumber = primaryNumber,
                    ReplacedPrimaryNumber = replacedPrimaryNumber,
                    ContainerNumber = containerNumber,
                    Remarks = remarks,
                    FotoSello = fotoSello,
                    Location = location,
                    Fecha = DateTime.Now,
                    FlagEnviado = flagEnviado,
                    IconoEnviado = icono,
                    FechaEnvio = fechaEnvio,
                    Foto1 = foto1,
                    Foto2 = foto2,
                    Foto3 = foto3
                };
                // On failure, such as a repeated Fecha key, the catch leaves cantidad at 0.
                cantidad = con.Insert(objCapture);
                EstadoMensaje = string.Format("Cantidad de registros afectados: {0}", cantidad);
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }
            return cantidad;
        }

        public int AddCaptureObj(Capture objCapture)
        {
            int cantidad = 0;
            string icono = "ic_LoadOk";
            try
            {
                // The caller's object is changed in place: its IconoEnviado is overwritten before
                // the insert.
                if (objCapture.FlagEnviado == 0) { icono = "ic_LoadOff"; }
                objCapture.IconoEnviado = icono;
                cantidad = con.Insert(objCapture);
                EstadoMensaje = string.Format("Cantidad de registros afectados: {0}", cantidad);
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }
            return cantidad;
        }

        public int UpdateCaptureObj(Capture objCapture)
        {
            int cantidad = 0;
            string icono = "ic_LoadOk";
            try
            {
                if (objCapture.FlagEnviado == 0) { icono = "ic_LoadOff"; }
                objCapture.IconoEnviado = icono;
                // Update finds the row by Fecha; when no row has that key it returns 0.
                cantidad = con.Update(objCapture);
                EstadoMensaje = string.Format("Cantidad de registros afectados: {0}", cantidad);
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }
            return cantidad;
        }

        public int DeleteCaptureObj(Capture objCapture)
        {
            int cantidad = 0;
            try
            {
                // Delete also matches on the Fecha key, so the object's other values do not
                // matter.
                cantidad = con.Delete(objCapture);
                EstadoMensaje = string.Format("Cantidad de registros afectados: {0}", cantidad);
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }
            return cantidad;
        }
        public IList<Capture> GetCapturesOffline(int idUser)
        {
            try
            {
                string sql = "SELECT * FROM capture WHERE IdUser= ? AND FlagEnviado = 0 Order by Fecha desc";
                // Returns this user's unsent captures, newest first.
                var query = con.Query<Capture>(sql, idUser);
                return query;
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }

            // Null, not an empty list, signals a failure; EstadoMensaje holds the reason.
            return null;
        }

        public IList<Capture> GetAllCaptures(int idUser, DateTime fechaMaxFile)
        {
            string sql = "";
            try
            {
                sql = "SELECT IdUser, IdSupervisor, PrimaryNumber, ReplacedPrimaryNumber, ";
                sql += "ContainerNumber, Remarks, FotoSello, Location, DescLocation, Fecha, ";
                sql += "FlagEnviado, IconoEnviado, FechaEnvio, Foto1, Foto2, Foto3, IsVisible ";
                // fechaMaxFile is an inclusive lower bound on Fecha; a cutoff of three days ago
                // keeps the captures from the last 72 hours.
                sql += "FROM capture WHERE IdUser= ? AND Fecha >= ? Order by Fecha desc";
                var query = con.Query<Capture>(sql, idUser, fechaMaxFile);
                return query;
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }
            return null;
        }

        public IList<Capture> ShowOrHideGetAllCaptures(int idUser, string nc, bool visible)
        {
            string sql = "";
            try
            {
                sql = "SELECT * FROM capture WHERE IdUser= ? AND ContainerNumber = ? Order by Fecha desc";
                var query = con.Query<Capture>(sql, idUser, nc);
                // Each matching row is rewritten through UpdateCaptureObj, which also resets its
                // icon; a failed update is caught there, so the loop goes on to the next row.
                foreach (Capture item in query)
                {
                    if (visible == true)
                    {
                        item.IsVisible = 1;
                    }
                    else
                    {
                        item.IsVisible = 0;
                    }
                    UpdateCaptureObj(item);
                }

                // The returned list covers the user's past three days, not just the rows of
                // container nc.
                return GetAllCaptures(idUser, DateTime.Now.AddDays(-3));
            }
            catch (Exception ex)
            {
                EstadoMensaje = ex.Message;
            }

            return null;
        }
    }
}
