using System.Web;

namespace Controllers.Seguridad
{
    /// <summary>Sessions as tokens.</summary>
    public static class JWTConversor
    {
        /// <summary>A session for the current caller: a token issued for its user name.</summary>
        public static string f_jwt_obtenerSesionActiva()
        {
            return TokenGenerator.f_str_generarToken(HttpContext.Current.User.Identity.Name, "click", "1");
        }
    }
}
