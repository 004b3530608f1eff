/*
 * Tests how `UserRepsitory` stores and checks a user's key, each test against a fresh database in
 * its own temp folder. Keys added through `AddUser` are stored hashed. An old plain-text key still
 * matches once and is then rewritten in hashed form.
 */
using SealCheck.Models;
using SQLite;
using Xunit;

namespace SealCheck.Tests
{
    public class UserRepsitoryTests
    {
        readonly string db = Path.Combine(Directory.CreateTempSubdirectory("sealcheck-").FullName, "users.db");

        /// <summary>
        /// xUnit builds a new instance for every test, so each test initialises the repository on
        /// its own new database file.
        /// </summary>
        public UserRepsitoryTests() => UserRepsitory.Inicializador(db);

        [Fact]
        public void TheKeyIsStoredHashedAndOnlyTheRightKeyMatches()
        {
            UserRepsitory.Instancia.AddUser(1, 2, "Ana", "ana@x.com", "clave123", 1, "Inspector", "", 1, 1, 0, "", "", 7);

            Assert.DoesNotContain("clave123", new SQLiteConnection(db).Find<User>(1).Otd);
            // Only the exact email and key find the user. A wrong key returns null, and so does
            // the same email with different letter case.
            Assert.Equal("Ana", UserRepsitory.Instancia.GetLastLoginUser("ana@x.com", "clave123").Username);
            Assert.Null(UserRepsitory.Instancia.GetLastLoginUser("ana@x.com", "clave124"));
            Assert.Null(UserRepsitory.Instancia.GetLastLoginUser("ANA@x.com", "clave123"));
        }

        [Fact]
        public void ALegacyPlainKeyMatchesAndIsRehashed()
        {
            using (var con = new SQLiteConnection(db))
                con.Insert(new User { Id = 1, Email = "ana@x.com", Otd = "clave123", Username = "Ana" });

            Assert.Null(UserRepsitory.Instancia.GetLastLoginUser("ana@x.com", "otra"));
            // The right plain key matches and is stored again with a ':'. The following lookup
            // shows the rehashed key still matches.
            Assert.NotNull(UserRepsitory.Instancia.GetLastLoginUser("ana@x.com", "clave123"));
            Assert.Contains(":", new SQLiteConnection(db).Find<User>(1).Otd);
            Assert.NotNull(UserRepsitory.Instancia.GetLastLoginUser("ana@x.com", "clave123"));
        }
    }
}
