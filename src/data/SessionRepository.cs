using System;
using System.Collections.Generic;
using SQLite;

namespace SealCheck.data
{
    /// <summary>
    /// Opens the app's database file for the seal-check sessions; disposing closes it.
    /// </summary>
    public class SessionRepository : IDisposable
    {
        readonly SQLiteConnection con;

        public SessionRepository()
        {
            con = new SQLiteConnection(App.DbPath);
            con.CreateTable<Session>();
        }

        /// <summary>
        /// Stores the new movement and the sessions related to it, in one transaction.
        /// </summary>
        public void SaveSessions(Session session, List<Session> related)
        {
            con.RunInTransaction(() =>
            {
                con.Insert(session);
                foreach (var s in related)
                {
                    con.Insert(s);
                }
            });
        }

        public void Dispose()
        {
            con.Close();
        }
    }
}
