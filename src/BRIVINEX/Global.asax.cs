/*
 * Application class exposing a static integer, g_int_idPeticion, shared by every request in the
 * process.
 */
using System.Web;
using samcore;

namespace BRIVINEX
{
    public class Global : System.Web.HttpApplication
    {
        #region MiembrosPublicos

        #region Propiedades

        public static int g_int_idPeticion { get; set; }

        #endregion

        #endregion
    }
}
