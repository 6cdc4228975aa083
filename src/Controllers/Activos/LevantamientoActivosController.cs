/*
 * Exposes asset-survey endpoints under api/activos: a GET that builds a checklist for an idsuc
 * value, and two POSTs that pass the raw request body to LevantamientoActivos for an inventory
 * update or an inventory file update. Each action looks up the caller's user row by identity name,
 * registers a petition carrying client IP and URL through samcore, runs the work, then marks that
 * petition correct or error with pipe-separated text. The POST actions skip the work and return
 * the lookup message when the user is not found.
 */
using samm_datos = capadatos.samm_datos;
using Controllers.Miscelanea;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Web.Http;

namespace Controllers.Activos
{
    [Authorize]
    [RoutePrefix("api/activos")]
    public class LevantamientoActivosController : ApiController
    {
        #region MiembrosPrivados

        #region Propiedades

        /// <summary>
        /// Web API creates a controller for each request, so this instance is not shared between
        /// requests; it supplies the client IP and the JSON error wrapper.
        /// </summary>
        private IMiscelaneaWS t_miscelanea = new MiscelaneaWS();

        #endregion

        #region Metodos
        /// <summary>
        /// Finds the user whose usuario column equals the current identity name (passed through
        /// f_str_AsegurarSQL) and copies id, eid and uid from the first matching row into the ref
        /// arguments. Returns an empty string on success or a not-found message, in which case the
        /// ref arguments keep the values the caller put in.
        /// </summary>
        private static string consultarDatosUsuario(ref int p_int_idUsuario, ref string p_str_eid, ref string p_str_uid)
        {
            string str_respuesta = "";

            string str_usuario = System.Web.HttpContext.Current.User.Identity.Name;

            
            //   usr.id, usr.uid, usr.eid
            DataTable dt_datosUsuario = samm_datos.seg_usuario.f_dttseg_usuarios("usuario='" + samcore.MiscelaneaBD.f_str_AsegurarSQL(str_usuario, false) + "'", "", "", "");

            if (dt_datosUsuario.Rows.Count > 0)
            {
                p_int_idUsuario = int.Parse(dt_datosUsuario.Rows[0]["id"].ToString());
                p_str_eid = dt_datosUsuario.Rows[0]["eid"].ToString();
                // Only the first 17 characters of uid are kept; Substring throws when uid is
                // shorter, and since every caller invokes this outside its try block, that
                // exception leaves the action unwrapped.
                p_str_uid = dt_datosUsuario.Rows[0]["uid"].ToString().Substring(0, 17);
            }
            else
                str_respuesta = "El usuario " + str_usuario + " no existe";


            return str_respuesta;
        }
        #endregion

        #endregion

        #region MiembrosPublicos

        #region Constructor

        #endregion

        #region Metodos

        [HttpGet]
        [Route("{idsuc}")]
        public JObject f_str_obtenerCheckList(string idsuc)
        {

            // Returns the checklist for idsuc as a JSON object, or an error object when the
            // builder throws. The petition is registered before the try, so an exception while
            // registering is not caught here.
            samcore.IUtilizacionServicios usp_utilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_URL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            Int32 int_idUsuario = 1;
            string str_uid = "01";
            string str_eid = "";
            Int32 int_idPeticion = 0;

            string msg = consultarDatosUsuario(ref int_idUsuario, ref str_uid, ref str_eid);

            int_idPeticion = usp_utilizacionServicios.f_int_registrarPeticion(int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + str_URL + "]", "cat", "mob_obtenerCkeckList", idsuc);
            string str_respuesta = "";

            try
            {
                LevantamientoActivos ila = new LevantamientoActivos();
                str_respuesta = ila.f_str_contruirJSONChecklList(idsuc);
                // The success record joins the text of respuesta.correcto, the petition id and the
                // checklist with pipes; for petition 42 it reads that text, then |42|, then the
                // checklist JSON.
                usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, true, samcore.respuesta.correcto.ToString() + "|" + int_idPeticion.ToString() + "|" + str_respuesta);
            }
            catch (Exception e)
            {
                str_respuesta = t_miscelanea.f_job_armarRespuesta(null, e.Message, 0).ToString();
                usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + e.Message + "|" + e.StackTrace);
            }

            // Both branches must leave JSON object text; a builder result that is not an object
            // makes JObject.Parse throw after the petition was already marked correct.
            return JObject.Parse(str_respuesta);
        }

        [HttpPost]
        [Route("actInv")]
        public async Task<String> f_str_actualizarInventario()
        {
            // The raw body is read first because it is both logged as the petition's parameter and
            // handed unchanged to f_str_actualizarInvetario.
            string str_body = await Request.Content.ReadAsStringAsync();
            samcore.IUtilizacionServicios usp_utilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_URL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            // These defaults stay in place when the lookup fails, so the petition below is then
            // registered under user id 1.
            int int_idUsuario = 1;
            string str_eid = "01";
            string str_uid = "";

            int int_idPeticion = 0;
            string msg = consultarDatosUsuario(ref int_idUsuario, ref str_eid, ref str_uid);

            int_idPeticion = usp_utilizacionServicios.f_int_registrarPeticion(int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + str_URL + "]", "cat", "mob_actualizarInventario", str_body);

            // Work runs only for a known user; otherwise the petition is marked error with the
            // not-found message, which is also what the caller receives.
            if(msg == "")
            {
                try
                {

                    msg = new LevantamientoActivos { m_int_idUsuario = int_idUsuario, m_str_eid = str_eid, m_str_uid = str_uid }.f_str_actualizarInvetario(str_body);
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, true, samcore.respuesta.correcto.ToString() + "|" + int_idPeticion.ToString() + " | " + msg);
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                    // The record stores ex.ToString(), with type, message and stack, while the
                    // caller gets only ex.Message as plain text.
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + ex.ToString());
                }
            }else
            {
                usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + msg);
            }
                return msg;
        }



        [HttpPost]
        [Route("actArcInv")]
        public async Task<String> f_str_actualizarArchivoInventario()
        {
            // Same flow as actInv, except the body goes to f_str_actualizarArchivoInventario and
            // the petition is labelled mob_actualizarArchivoInventario.
            string str_body = await Request.Content.ReadAsStringAsync();
            samcore.IUtilizacionServicios usp_utilizacionServicios = samcore.FabricaUtilizacionServicios.f_obtenerUtilizacionServicios();
            string str_URL = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            Int32 int_idUsuario = 1;
            string str_eid = "01";
            string str_uid = "";

            int int_idPeticion = 0;
            string msg = consultarDatosUsuario(ref int_idUsuario, ref str_eid, ref str_uid);

            int_idPeticion = usp_utilizacionServicios.f_int_registrarPeticion(int_idUsuario, "[" + t_miscelanea.GetUserIP() + "] [" + str_URL + "]", "cat", "mob_actualizarArchivoInventario", str_body);

            if(msg == "")
            {
                try
                {

                    msg = new LevantamientoActivos { m_int_idUsuario = int_idUsuario, m_str_eid = str_eid, m_str_uid = str_uid }.f_str_actualizarArchivoInventario(str_body);
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, true, samcore.respuesta.correcto.ToString() + "|" + int_idPeticion.ToString() + "|" + msg);
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                    usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + ex.ToString());
                }
            }else
            {
                usp_utilizacionServicios.s_marcarRespuestaPeticion(int_idPeticion, false, samcore.respuesta.error.ToString() + "|" + msg);
            }     
            return msg;
        }
        #endregion

        #endregion

    }
}
