using System.Collections.Generic;
using SealCheck.ViewModels;

namespace SealCheck.Utils
{
    /// <summary>
    /// State of the seal check shared by the app's pages.
    /// </summary>
    public static class SessionUtils
    {
        /// <summary>
        /// The signed-in user; OptionsPage(User) sets it.
        /// </summary>
        public static SessionUser sv = new SessionUser();

        /// <summary>
        /// The package being checked: its sessions and containers, filled by the sender of the messages.
        /// </summary>
        public static CreatedPkg pkgCreated = new CreatedPkg();
        public static SealedPkg pkgSealed;
        public static SealedContainer sealCont;

        public static List<string> lstFoundCont = new List<string>();
        public static List<string> lstUFound = new List<string>();
        public static List<string> lstSealRest = new List<string>();
        public static List<string> lstFoundHis = new List<string>();
    }
}
