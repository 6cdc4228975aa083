/*
 * Serves GET api/maestros/sucursales to authenticated callers and returns the branch list built by
 * Sucursales. Each call is first recorded with the caller's IP and URL, then marked as successful
 * or failed together with its response.
 */
using System;
using System.Web.Http;

using samcore;
using capadatos;

using Controllers.Seguridad;
using IUsuario = Controllers.Seguridad.IUsuario;
using Controllers.Miscelanea;
using System.Web;

namespace Controllers.Maestros
{
    [Authorize]
    [RoutePrefix("api/maestros/sucursales")]
    public class SucursalesController : ApiController
    {

        /// <summary>
        /// Metodo para obtener lista de sucursales
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("")]
        public string f_str_obtenerSucursales()
        {
            IUtilizacionServicios l_utilizacionServicios = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string l_str_urlConsumida = HttpContext.Current.Request.Url.AbsoluteUri;
            int l_int_idPeticion = 0;
            IUsuario l_usuario = new Usuario();
            IMiscelaneaWS l_miscelaneaWS = new MiscelaneaWS();
            int l_int_idUsuario = l_usuario.f_int_obtenerIdUsuario();
            // The request is recorded before any work, so its id is available to mark the outcome
            // in both branches below.
            l_int_idPeticion = l_utilizacionServicios.f_int_registrarPeticion(l_int_idUsuario, "[" + l_miscelaneaWS.GetUserIP() + "] [" + l_str_urlConsumida + "]", "ter", "mob_obtenerSucursales", "");

            string l_str_respuesta = "";
            try
            {
                Isucursal l_sucursal = new Sucursales(l_int_idUsuario, l_usuario.f_str_obtenerEid(), l_usuario.f_str_obtenerUid());
                l_str_respuesta = l_sucursal.f_str_obtenerSucursales();
                // The stored outcome reads "ok|<request id>|<JSON list>".
                l_utilizacionServicios.s_marcarRespuestaPeticion(l_int_idPeticion, true, respuesta.ok.ToString() + "|" + l_int_idPeticion.ToString() + "|" + l_str_respuesta);
            }
            catch (Exception ex)
            {
                // On failure the caller receives only the exception message as plain text, while
                // the full exception text is stored with the request.
                l_str_respuesta = ex.Message;
                l_utilizacionServicios.s_marcarRespuestaPeticion(l_int_idPeticion, false, respuesta.error.ToString() + "|" + ex);
            }

            return l_str_respuesta;
        }


    }

}
