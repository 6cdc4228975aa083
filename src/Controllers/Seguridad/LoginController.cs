/*
 * Checks a posted login against the stored key of the active seg_usuario row, then answers 200
 * with the token TokenGenerator builds from user name, app and version, or else 400 or 401.
 */
using System.Data;
using System.Web.Http;
using BRIVINEX.Models.Request;

namespace Controllers.Seguridad
{
    /// <summary>Issues the bearer tokens.</summary>
    [AllowAnonymous]
    [RoutePrefix("api/login")]
    public class LoginController : ApiController
    {
        /// <summary>Checks Username and Password as BasicAuthFilter does and returns a JWT with the app and version claims.</summary>
        [HttpPost]
        [Route("authenticate")]
        public IHttpActionResult Authenticate(LoginRequest login)
        {
            if (login == null || string.IsNullOrEmpty(login.Username))
                return BadRequest("Username requerido");

            // The user name goes as parameter @p0, and an unknown or inactive user gives no row.
            DataTable dt = capadatos.samm_datos.tablas.f_dtt_ejecutarParametros("select clave from seg_usuario where usuario = @p0 and active = 1", login.Username);
            // The row count is tested first, so dt.Rows[0] is only read when a row exists.
            if (dt.Rows.Count == 0
                || !samcore.FabricaUsuario.f_obtenerUsuario().f_est_validarUsuario(login.Username, login.Password, "01", dt.Rows[0]["clave"].ToString()).bln_autenticado)
                return Unauthorized();

            return Ok(TokenGenerator.f_str_generarToken(login.Username, login.App, login.Version));
        }
    }
}
