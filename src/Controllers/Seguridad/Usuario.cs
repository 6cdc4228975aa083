/*
 * Identifies the current caller: the user id and eid come from the database, and the uid from the
 * licencia app setting. It also wraps the samcore user operations for that caller: create, update,
 * password change, role and permissions. Callers logged in as "token@" are looked up through their
 * session row, and all others through seg_usuario by name. The parameterless constructor runs
 * these lookups immediately, so it needs an active HttpContext with a user.
 */
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Configuration;
using System.Data;
using System.Web;

namespace Controllers.Seguridad
{
    public class Usuario : IUsuario
    {
        public int m_int_idUsuario { get; set; }

        public string m_str_eid { get; set; }

        public string m_str_uid { get; set; }

        public Usuario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Each property comes from its own query against the current request's identity.
        /// </summary>
        public Usuario()
        {
            m_int_idUsuario = f_int_obtenerIdUsuario();
            m_str_eid = f_str_obtenerEid();
            m_str_uid = f_str_obtenerUid();
        }

        public string f_str_obtenerEid()
        {
            var user = HttpContext.Current.User.Identity.Name;

            DataTable dtt_result;

            // For token logins, the session value is taken from the thread principal's password,
            // so that principal must be a BasicAuthenticationIdentity.
            if (user.StartsWith("token@"))
            {
                var basicAuthenticationIdentity = System.Threading.Thread.CurrentPrincipal.Identity as Controllers.Seguridad.BasicAuthenticationIdentity;
                dtt_result = seg_sesion.f_dttseg_sesiones("sesion='" + MiscelaneaBD.f_str_AsegurarSQL(basicAuthenticationIdentity.Password, false) + "'", "", "eid", "");
            }
            else
                dtt_result = seg_usuario.f_dttseg_usuarios("usuario='" + MiscelaneaBD.f_str_AsegurarSQL(user, false) + "'", "", "eid", "");

            // When no row matches, the eid is an empty string rather than an error.
            if (dtt_result.Rows.Count == 0)
                return "";

            return dtt_result.Rows[0]["eid"].ToString();
        }

        public string f_str_obtenerUid()
        {
            return ConfigurationManager.AppSettings["licencia"];
        }

        public int f_int_obtenerIdUsuario()
        {
            var user = HttpContext.Current.User.Identity.Name;

            DataTable dtt_result;
            if (user.StartsWith("token@"))
            {
                var basicAuthenticationIdentity = System.Threading.Thread.CurrentPrincipal.Identity as Controllers.Seguridad.BasicAuthenticationIdentity;
                // The column list "id_usuario_creo id" is read back below as column id, so for
                // token logins this method returns the session's id_usuario_creo.
                dtt_result = seg_sesion.f_dttseg_sesiones("sesion='" + MiscelaneaBD.f_str_AsegurarSQL(basicAuthenticationIdentity.Password, false) + "'", "", "id_usuario_creo id", "");
            }
            else
                dtt_result = seg_usuario.f_dttseg_usuarios("usuario='" + MiscelaneaBD.f_str_AsegurarSQL(user, false) + "'", "", "id", "");

            // Returns 0 when no session or user matches; int.Parse throws if the id is not
            // numeric.
            if (dtt_result.Rows.Count == 0)
                return 0;

            return int.Parse(dtt_result.Rows[0]["id"].ToString());
        }

        /// <summary>
        /// Expects a JSON object whose seg_usuario property is an array of user objects. Each entry
        /// is added separately and produces one response element with its usuario, message and id,
        /// so an error message on one entry does not stop the rest. An empty message from samcore
        /// becomes an ok message. The result is returned as a JSON array string.
        /// </summary>
        public string f_str_crearUsuario(string p_str_request)
        {
            int int_idResult = 0;
            string str_idRequestSent = "";
            string str_msjResultado = "";

            Controllers.Miscelanea.IMiscelaneaWS obj_miscelaneasSL = new Controllers.Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);

            JObject jarc_arg = JObject.Parse(p_str_request);

            var rpta = new Newtonsoft.Json.Linq.JArray();
            JArray jarc_datos = Newtonsoft.Json.Linq.JArray.Parse(jarc_arg.SelectToken("seg_usuario").ToString());
            samcore.IUsuario obj_usuario = samcore.FabricaUsuario.f_obtenerUsuario(m_int_idUsuario, m_str_eid, m_str_uid);
            seg_usuario obj_registro;
            foreach (Newtonsoft.Json.Linq.JObject jard_datos in jarc_datos)
            {
                int_idResult = 0;
                str_msjResultado = obj_usuario.f_str_agregarUsuario(jard_datos, out obj_registro);
                if (str_msjResultado == "")
                    str_msjResultado = respuesta.ok.ToString() + "|Se creo correctamente";

                // The id is taken from the out record whatever message samcore returned.
                int_idResult = obj_registro.a_int_id;
                string _usuario = jard_datos.SelectToken("usuario") == null ? null : jard_datos.SelectToken("usuario").ToString();
                rpta.Add(obj_miscelaneasSL.f_job_armarRespuesta(_usuario, str_msjResultado, int_idResult));
            }

            return rpta.ToString();
        }

        /// <summary>
        /// Same per-entry flow and response shape as f_str_crearUsuario, but each entry goes
        /// through samcore's f_str_actualizarUsuario.
        /// </summary>
        public string f_str_actualizarUsuario(string p_str_request)
        {
            int int_idResult = 0;
            string str_idRequestSent = "";
            string str_msjResultado = "";

            Controllers.Miscelanea.IMiscelaneaWS obj_miscelaneasSL = new Controllers.Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);

            JObject jarc_arg = JObject.Parse(p_str_request);

            var rpta = new Newtonsoft.Json.Linq.JArray();
            JArray jarc_datos = Newtonsoft.Json.Linq.JArray.Parse(jarc_arg.SelectToken("seg_usuario").ToString());
            samcore.IUsuario obj_usuario = samcore.FabricaUsuario.f_obtenerUsuario(m_int_idUsuario, m_str_eid, m_str_uid);
            seg_usuario obj_registro;
            foreach (Newtonsoft.Json.Linq.JObject jard_datos in jarc_datos)
            {
                int_idResult = 0;
                str_msjResultado = obj_usuario.f_str_actualizarUsuario(jard_datos, out obj_registro);
                if (str_msjResultado == "")
                    str_msjResultado = respuesta.ok.ToString() + "|Se actualizó correctamente";

                int_idResult = obj_registro.a_int_id;
                string _usuario = jard_datos.SelectToken("usuario") == null ? null : jard_datos.SelectToken("usuario").ToString();
                rpta.Add(obj_miscelaneasSL.f_job_armarRespuesta(_usuario, str_msjResultado, int_idResult));
            }

            return rpta.ToString();
        }

        /// <summary>
        /// Changes the caller's own password. Any samcore reply not starting with ok is thrown as
        /// an ArgumentException carrying that reply.
        /// </summary>
        public JObject f_job_cambiarClave(BRIVINEX.Models.Request.CambiarClaveRequest request)
        {
            string rpta = samcore.FabricaUsuario.f_obtenerUsuario(m_int_idUsuario, m_str_eid, m_str_uid).f_str_cambiarClave(m_int_idUsuario, request.ClaveAntigua, request.ClaveNueva, request.ClaveNuevaConfirmacion, false);
            if (!rpta.StartsWith(respuesta.ok.ToString()))
                throw new ArgumentException(rpta);

            return Controllers.Miscelanea.MiscelaneaWS.f_job_armarRespuestaExitosa(rpta);
        }

        /// <summary>
        /// Order of checks: "cliente" if the caller maps to an authenticated client third party.
        /// Otherwise, technicians get "operador" when their profile code is OPERADOR and "tecnico"
        /// when it is not. Anyone else gets an empty string.
        /// </summary>
        internal string f_str_rolApp()
        {
            string str_rol = "";
            samcore.IUsuario imsp_usuario = samcore.FabricaUsuario.f_obtenerUsuario(m_int_idUsuario, m_str_eid, m_str_uid);

            str_rol = imsp_usuario.f_int_terceroClienteAutenticado(m_int_idUsuario, m_str_eid) > 0 ? "cliente" : "";
            if (str_rol == "" && imsp_usuario.f_bol_esTecnico(m_int_idUsuario))
            {
                // The profile code is reached by loading the user row and then the profile by its
                // a_int_id_perfil.
                var perfil = new seg_perfil(new seg_usuario(m_int_idUsuario, -1).a_int_id_perfil, -1);
                str_rol = perfil.a_str_perfil_codigo == "OPERADOR" ? "operador" : "tecnico";
            }
            return str_rol;
        }

        /// <summary>
        /// The app name comes from the token's app claim. A missing or empty claim throws
        /// ArgumentException; otherwise the permissions for that app are returned under a permisos
        /// key.
        /// </summary>
        public JObject f_job_obtenerPermisos()
        {
            string _app = Controllers.Seguridad.TokenGenerator.f_str_getClaimValue("app");
            if (string.IsNullOrEmpty(_app))
                throw new ArgumentException("error|Especificación erronea de app en el token");

            samcore.IUsuario imsp_usuario = samcore.FabricaUsuario.f_obtenerUsuario(m_int_idUsuario, m_str_eid, m_str_uid);
            JArray permisos = imsp_usuario.f_jar_obtenerPermisosXAplicacion(samcore.Miscelanea.f_enu_textToNombreApp(_app));

            return new JObject() { { "permisos", permisos } };
        }
    }
}
