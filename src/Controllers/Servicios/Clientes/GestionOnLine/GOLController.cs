/*
 * Exposes two authorized GET endpoints under api/cli/asisb. One looks up a client's offices by
 * nit; the other looks up a single office by nit and office code. Both follow the same sequence:
 * resolve the calling user, log the request with client IP and URL to obtain a request id, run the
 * GestionOnLine query, then mark that logged request as good or failed. An exception or an empty
 * result becomes the standard MiscelaneaWS envelope. The reply string is always parsed into a
 * JObject before returning.
 */
using Controllers.Seguridad;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Controllers.Servicios.Clientes.GestionOnLine
{
    /// <summary>
    /// Controlador para las operaciones de Gestión On Line realizadas por los clientes.
    /// </summary>
    [Authorize]
    [Controllers.Seguridad.BasicAuthFilter] // Habilita la protección con autorización básica.
    [RoutePrefix("api/cli/asisb")]
    public class GOLController : ApiController // Controlador de WebApi para la Gestión On Line
    {
        /// <summary>
        /// The request is logged before the query runs, so a failure can still be recorded against
        /// its id.
        /// </summary>
        [HttpGet]
        [Route("oficinas/{nit_tercero}")]
        public JObject f_str_consultarOficinas(string nit_tercero)
        {
            string respuesta = "";
            samcore.IUtilizacionServicios objUS = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string uriDireccion = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            Controllers.Seguridad.IUsuario autenticacion = new Controllers.Seguridad.Usuario();
            int p_int_idUsuario = autenticacion.f_int_obtenerIdUsuario();
            Controllers.Miscelanea.IMiscelaneaWS ws = new Controllers.Miscelanea.MiscelaneaWS();

            // The nit is stored as the logged parameter.
            int p_int_idPeticion = objUS.f_int_registrarPeticion(p_int_idUsuario, "[" + ws.GetUserIP() + "] [" + uriDireccion + "]", "cli", "f_str_consultarOficinas", nit_tercero);

            try
            {

                IGestionOnLine objGOL = new GestionOnLine(p_int_idUsuario, autenticacion.f_str_obtenerEid(), autenticacion.f_str_obtenerUid());
                respuesta = objGOL.f_str_consultarOficinas(nit_tercero);
            }
            catch (Exception ex)
            {
                // The log keeps both the exception message and the stack trace, while the caller
                // receives only the message.
                respuesta = ws.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                objUS.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.Ninguna.ToString() + "|" + ex.Message + "|" + ex.StackTrace, false);
                return JObject.Parse(respuesta);
            }

            // GestionOnLine returns an empty string when the procedure yields no rows; that case
            // is logged and answered as "No hay datos".
            if (respuesta != null && respuesta != "") // todo bien
            {
                // Success is marked with true as the last flag here, while the single-office
                // endpoint passes false.
                objUS.s_marcarRespuestaPeticion(p_int_idPeticion, true, samcore.respuesta.Buena.ToString() + "|" + respuesta, true);
            }
            else
            {
                respuesta = ws.f_job_armarRespuesta(null, "No hay datos", 0).ToString();
                objUS.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.Ninguna.ToString() + "|No hay datos", false);
            }

            return JObject.Parse(respuesta);
        }

        [HttpGet]
        [Route("oficinas/{nit_tercero}/{cod_oficina}")]
        public JObject f_str_consultarOficina(string nit_tercero, string cod_oficina)
        {
            string respuesta = "";
            samcore.IUtilizacionServicios objUS = FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string uriDireccion = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            Controllers.Seguridad.IUsuario autenticacion = new Controllers.Seguridad.Usuario();
            int p_int_idUsuario = autenticacion.f_int_obtenerIdUsuario();
            Controllers.Miscelanea.IMiscelaneaWS ws = new Controllers.Miscelanea.MiscelaneaWS();

            // The logged parameter joins both route values with a slash, for example 900/01.
            int p_int_idPeticion = objUS.f_int_registrarPeticion(p_int_idUsuario, "[" + ws.GetUserIP() + "] [" + uriDireccion + "]", "cli", "f_str_consultarOficina", nit_tercero + "/" + cod_oficina);

            try
            {

                // Same identity lookup as the list endpoint; only the query and the logged
                // parameter differ.
                IGestionOnLine objGOL = new GestionOnLine(p_int_idUsuario, autenticacion.f_str_obtenerEid(), autenticacion.f_str_obtenerUid());
                respuesta = objGOL.f_str_consultarOficina(nit_tercero, cod_oficina);
            }
            catch (Exception ex)
            {
                respuesta = ws.f_job_armarRespuesta(null, ex.Message, 0).ToString();
                objUS.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.Ninguna.ToString() + "|" + ex.Message + "|" + ex.StackTrace, false);
                return JObject.Parse(respuesta);
            }

            if (respuesta != null && respuesta != "") // todo bien
            {
                objUS.s_marcarRespuestaPeticion(p_int_idPeticion, true, samcore.respuesta.Buena.ToString() + "|" + respuesta, false);
            }
            else
            {
                respuesta = ws.f_job_armarRespuesta(null, "No hay datos", 0).ToString();
                objUS.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.Ninguna.ToString() + "|No hay datos", false);
            }

            return JObject.Parse(respuesta);
        }

    }
}
