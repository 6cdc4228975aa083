/*
 * Serves GET endpoints under api/equ/variables that return JSON arrays: values of one attribute
 * for an equipment over the last week, over a date range or after a given id, the variable
 * configuration of an equipment, and the list of all variables. Every action resolves the caller
 * through Usuario, registers a petition with client IP and URL, checks any route segments as
 * integers, delegates to Variable or Equipo, and marks the petition correct or error. Error
 * messages are wrapped by f_job_armarRespuesta and, when that text is an object, returned as a
 * one-element array.
 */
using Controllers.Miscelanea;
using Controllers.Mantenimiento;
using Controllers.Seguridad;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http;

namespace Controllers.Activos
{
    [Authorize]
    [RoutePrefix("api/equ/variables")]
    public class VariablesController : ApiController
    {
        #region MiembrosPrivados

        #region Propiedades

        #endregion

        #region Metodos

        #endregion

        #endregion

        #region MiembrosPublicos

        #region Constructor

        #endregion

        #region Metodos
        /// <summary>
        /// GET {idEquipo}/{idVariable}: values of attribute idVariable for equipment idEquipo over
        /// the seven days up to now, through Variable's one-argument overload.
        /// </summary>
        [HttpGet]
        [Route("{idEquipo}/{idVariable}")]
        public JArray f_str_consultaVariables(string idEquipo, string idVariable)
        {
            string str_respuesta = "";

            samcore.IUtilizacionServicios usp_utilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_URL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario iUsuario = new Usuario();
            // The user id is resolved before registering so the petition row carries it; eid and
            // uid are fetched later inside the try, where failures are caught.
            int int_idUsuario = iUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS usp_misc = new MiscelaneaWS();
            // Registration sits outside the try, so an exception here escapes the action without
            // the error wrapping below; the empty last argument records no request parameters.
            int p_int_idPeticion = usp_utilizacionServicios.f_int_registrarPeticion(int_idUsuario, "[" + usp_misc.GetUserIP() + "] [" + str_URL + "]", "equipos", "f_str_consultaVariables", "");

            try
            {
                Int32 int_idVariable;
                Int32 int_idEquipo;

                // Both segments must parse as Int32; the && short-circuits, so idEquipo is not
                // examined once idVariable fails, and /12/abc returns the validation message.
                if (Int32.TryParse(idVariable, out int_idVariable) && Int32.TryParse(idEquipo, out int_idEquipo))
                {
                    IVariable iVariable = new Variable(int_idUsuario, iUsuario.f_str_obtenerEid(), iUsuario.f_str_obtenerUid(), int_idVariable);

                    str_respuesta = iVariable.f_str_consultarVariables(int_idEquipo);
                    // The success record joins the text of respuesta.correcto and the JSON with a
                    // pipe, without the petition id.
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, true, samcore.respuesta.correcto.ToString() + "|" + str_respuesta, false);
                }
                else
                {
                    str_respuesta = "enviar /idEquipo/idVariable como enteros y son obligatorios";
                    // The plain message is wrapped into the error JSON before being stored and
                    // returned; the stored record ends with an empty field after its last pipe.
                    str_respuesta = usp_misc.f_job_armarRespuesta(null, str_respuesta, 0).ToString(); ;
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + str_respuesta + "|", false);
                }
            }
            catch (Exception ecepcion)
            {
                // Any failure inside the try ends here; the caller sees only the message, while
                // the record also keeps the stack trace.
                str_respuesta = usp_misc.f_job_armarRespuesta(null, ecepcion.Message, 0).ToString();
                usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + ecepcion.Message + "|" + ecepcion.StackTrace, false);
            }

            // A single object is enclosed in brackets so JArray.Parse yields a one-element array;
            // text already starting with [ passes unchanged.
            if (str_respuesta.StartsWith("{"))
            {
                str_respuesta = "[" + str_respuesta + "]";
            }
            // Parsing is outside the try, so text that is neither a JSON array nor a wrapped
            // object throws from the action itself.
            return JArray.Parse(str_respuesta);
        }

        [HttpGet]
        [Route("{idEquipo}/{idVariable}/{fechas}")]
        public JArray f_str_consultaVariables(string idEquipo, string idVariable, string fechas)
        {
            string str_respuesta = "";

            samcore.IUtilizacionServicios usp_utilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_URL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario iUsuario = new Usuario();
            int int_idUsuario = iUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS usp_misc = new MiscelaneaWS();
            int p_int_idPeticion = usp_utilizacionServicios.f_int_registrarPeticion(int_idUsuario, "[" + usp_misc.GetUserIP() + "] [" + str_URL + "]", "equipos", "f_str_consultaVariables", "");

            try
            {
                Int32 int_idVariable;
                Int32 int_idEquipo;

                if (Int32.TryParse(idVariable, out int_idVariable) && Int32.TryParse(idEquipo, out int_idEquipo))
                {
                    IVariable iVariable = new Variable(int_idUsuario, iUsuario.f_str_obtenerEid(), iUsuario.f_str_obtenerUid(), int_idVariable);
                    // The dash alone decides the form; a negative number such as -5 also contains
                    // one, so it is read as a range and fails in the Substring calls.
                    if (fechas.Contains("-"))
                    {
                        // Each side of the dash is read by position as yyyyMMddHHmmss: characters
                        // 0-3 year, 4-5 month, 6-7 day, 8-9 hour, 10-11 minute, 12-13 second. A
                        // side shorter than 14 characters or an impossible date throws into the
                        // catch; characters past the 14th and parts after a second dash are
                        // ignored.
                        str_respuesta = iVariable.f_str_consultarVariables(int_idEquipo,
                            new DateTime(
                                int.Parse(fechas.Split('-')[0].Substring(0, 4)),
                                int.Parse(fechas.Split('-')[0].Substring(4, 2)),
                                int.Parse(fechas.Split('-')[0].Substring(6, 2)),
                                int.Parse(fechas.Split('-')[0].Substring(8, 2)),
                                int.Parse(fechas.Split('-')[0].Substring(10, 2)),
                                int.Parse(fechas.Split('-')[0].Substring(12, 2))),
                            new DateTime(
                                int.Parse(fechas.Split('-')[1].Substring(0, 4)),
                                int.Parse(fechas.Split('-')[1].Substring(4, 2)),
                                int.Parse(fechas.Split('-')[1].Substring(6, 2)),
                                int.Parse(fechas.Split('-')[1].Substring(8, 2)),
                                int.Parse(fechas.Split('-')[1].Substring(10, 2)),
                                int.Parse(fechas.Split('-')[1].Substring(12, 2)))
                            );
                    }
                    else
                    {
                        // Without a dash, fechas is the last id already seen: 1200 returns only
                        // rows with id above 1200, and non-numeric text throws FormatException
                        // into the catch.
                        str_respuesta = iVariable.f_str_consultarVariables(int_idEquipo, int.Parse(fechas));
                    }
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, true, samcore.respuesta.correcto.ToString() + "|" + str_respuesta, false);
                }
                else
                {
                    str_respuesta = "enviar /idEquipo/idVariable como enteros y son obligatorios";
                    str_respuesta = usp_misc.f_job_armarRespuesta(null, str_respuesta, 0).ToString(); ;
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + str_respuesta + "|", false);
                }
            }
            catch (Exception ecepcion)
            {
                str_respuesta = usp_misc.f_job_armarRespuesta(null, ecepcion.Message, 0).ToString();
                usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + ecepcion.Message + "|" + ecepcion.StackTrace, false);
            }

            if (str_respuesta.StartsWith("{"))
            {
                str_respuesta = "[" + str_respuesta + "]";
            }
            return JArray.Parse(str_respuesta);
        }

        [HttpGet]
        [Route("{idEquipo}")]
        public JArray f_str_configuracionVariables(string idEquipo)
        {
            string str_respuesta = "";

            samcore.IUtilizacionServicios usp_utilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_URL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario iUsuario = new Usuario();
            int int_idUsuario = iUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS usp_misc = new MiscelaneaWS();
            int p_int_idPeticion = usp_utilizacionServicios.f_int_registrarPeticion(int_idUsuario, "[" + usp_misc.GetUserIP() + "] [" + str_URL + "]", "equipos", "f_str_consultaVariables", "");

            try
            {
                Int32 int_idEquipo;

                if ( Int32.TryParse(idEquipo, out int_idEquipo))
                {
                    IEquipo iEquipo = new Equipo(int_idUsuario, iUsuario.f_str_obtenerEid(), iUsuario.f_str_obtenerUid());

                    str_respuesta = iEquipo.f_str_configuracionVariables(int_idEquipo);
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, true, samcore.respuesta.correcto.ToString() + "|" + str_respuesta, false);
                }
                else
                {
                    str_respuesta = "enviar /idEquipo como entero";
                    str_respuesta = usp_misc.f_job_armarRespuesta(null, str_respuesta, 0).ToString(); ;
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + str_respuesta + "|", false);
                }
            }
            catch (Exception ecepcion)
            {
                str_respuesta = usp_misc.f_job_armarRespuesta(null, ecepcion.Message, 0).ToString();
                usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + ecepcion.Message + "|" + ecepcion.StackTrace, false);
            }

            if (str_respuesta.StartsWith("{"))
            {
                str_respuesta = "[" + str_respuesta + "]";
            }
            return JArray.Parse(str_respuesta);
        }

        [HttpGet]
        [Route("")]
        public JArray f_str_variables()
        {
            string str_respuesta = "";

            samcore.IUtilizacionServicios usp_utilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_URL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            IUsuario iUsuario = new Usuario();
            int int_idUsuario = iUsuario.f_int_obtenerIdUsuario();
            IMiscelaneaWS usp_misc = new MiscelaneaWS();
            int p_int_idPeticion = usp_utilizacionServicios.f_int_registrarPeticion(int_idUsuario, "[" + usp_misc.GetUserIP() + "] [" + str_URL + "]", "equipos", "f_str_variables", "");

            try
            {
                // The three-argument constructor leaves the attribute id at -1, which the listing
                // query does not use.
                IVariable iVariable = new Variable(int_idUsuario, iUsuario.f_str_obtenerEid(), iUsuario.f_str_obtenerUid());

                str_respuesta = iVariable.f_str_listarVariables();
                usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, true, samcore.respuesta.correcto.ToString() + "|" + str_respuesta, false);
            }
            catch (Exception ecepcion)
            {
                str_respuesta = usp_misc.f_job_armarRespuesta(null, ecepcion.Message, 0).ToString();
                usp_utilizacionServicios.s_marcarRespuestaPeticion(p_int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + ecepcion.Message + "|" + ecepcion.StackTrace, false);
            }

            // As in the other actions, an error object becomes a one-element array so the declared
            // JArray return type holds.
            if (str_respuesta.StartsWith("{"))
            {
                str_respuesta = "[" + str_respuesta + "]";
            }
            return JArray.Parse(str_respuesta);
        }
        #endregion

        #endregion
    }
}
