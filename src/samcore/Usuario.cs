/*
 * Validates logins, creates and updates users, changes passwords and reads a user's third party,
 * technician flag and permissions. Passwords go through f_str_cifrarClave both when stored
 * (s_asignarCampos, f_str_cambiarClave) and when checked (f_est_validarUsuario), so a stored value
 * is compared against the same kind of hash. Records built with an id are read right away through
 * seg_usuario, with m_int_idUsuario passed alongside. FabricaUsuario's parameterless overload
 * builds one with id 0, eid "01" and an empty uid.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>
    /// Login result: bln_autenticado true with an empty str_mensaje on success, otherwise false
    /// with the generic message.
    /// </summary>
    public struct est_validacionUsuario
    {
        public bool bln_autenticado;
        public string str_mensaje;
    }

    public interface IUsuario
    {
        est_validacionUsuario f_est_validarUsuario(string p_str_usuario, string p_str_clave, string p_str_codExec, string p_str_claveGuardada);
        string f_str_agregarUsuario(JObject p_job_usuario, out seg_usuario p_obj_registro);
        string f_str_actualizarUsuario(JObject p_job_usuario, out seg_usuario p_obj_registro);
        string f_str_cambiarClave(int p_int_idUsuario, string p_str_claveAntigua, string p_str_claveNueva, string p_str_confirmacion, bool p_bol_esReinicio);
        int f_int_terceroClienteAutenticado(int p_int_idUsuario, string p_str_eid);
        bool f_bol_esTecnico(int p_int_idUsuario);
        JArray f_jar_obtenerPermisosXAplicacion(enu_nombreApp p_enu_app);
    }

    public static class FabricaUsuario
    {
        public static IUsuario f_obtenerUsuario()
        {
            return new GestionUsuario(0, "01", "");
        }

        public static IUsuario f_obtenerUsuario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new GestionUsuario(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    /// <summary>Users of the business layer; passwords are kept as the hex SHA-256 of their text.</summary>
    public class GestionUsuario : IUsuario
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public GestionUsuario(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public static string f_str_cifrarClave(string p_str_clave)
        {
            using (var sha = SHA256.Create())
            {
                var texto = new StringBuilder();
                // Null counts as the empty text. The UTF-8 bytes are hashed, and each of the 32
                // result bytes is written as two lowercase hex digits, giving 64 characters.
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(p_str_clave ?? "")))
                    texto.Append(b.ToString("x2"));
                return texto.ToString();
            }
        }

        public est_validacionUsuario f_est_validarUsuario(string p_str_usuario, string p_str_clave, string p_str_codExec, string p_str_claveGuardada)
        {
            // Case is ignored in the comparison, so a stored hash in uppercase hex still matches.
            // An empty user name or a null stored hash always fails, and the message never says
            // which part was wrong.
            bool valido = !string.IsNullOrEmpty(p_str_usuario) && p_str_claveGuardada != null
                && string.Equals(f_str_cifrarClave(p_str_clave), p_str_claveGuardada, StringComparison.OrdinalIgnoreCase);
            return new est_validacionUsuario { bln_autenticado = valido, str_mensaje = valido ? "" : "usuario o clave incorrectos" };
        }
    
        /// <summary>Sets the columns of seg_usuario that the JSON names; a clave is kept as its hash.</summary>
        private static void s_asignarCampos(JObject p_job_usuario, seg_usuario p_obj_registro)
        {
            // Names not in the switch are ignored. The int and bool casts throw when the value is
            // of another kind.
            foreach (var campo in p_job_usuario.Properties())
            {
                switch (campo.Name)
                {
                    case "usuario": p_obj_registro.a_str_usuario = (string)campo.Value; break;
                    case "clave": p_obj_registro.a_str_clave = f_str_cifrarClave((string)campo.Value); break;
                    case "nombre": p_obj_registro.a_str_nombre = (string)campo.Value; break;
                    case "email": p_obj_registro.a_str_email = (string)campo.Value; break;
                    case "id_perfil": p_obj_registro.a_int_id_perfil = (int)campo.Value; break;
                    case "id_tercero": p_obj_registro.a_int_id_tercero = (int)campo.Value; break;
                    case "esTecnico": p_obj_registro.a_bol_esTecnico = (bool)campo.Value; break;
                }
            }
        }

        public string f_str_agregarUsuario(JObject p_job_usuario, out seg_usuario p_obj_registro)
        {
            // The out record is created before any check, so it is always assigned, even on a
            // "schema|" or "exist|" answer.
            p_obj_registro = new seg_usuario(m_int_idUsuario);
            string usuario = (string)p_job_usuario["usuario"];
            if (string.IsNullOrWhiteSpace(usuario) || string.IsNullOrEmpty((string)p_job_usuario["clave"]))
                return "schema|usuario y clave son obligatorios";
            // Duplicates are checked on the exact user name before any field is set. A clave in
            // the JSON is hashed by s_asignarCampos and never stored as sent.
            if (tablas.f_dtt_ejecutarParametros("select id from seg_usuario where usuario = @p0", usuario).Rows.Count > 0)
                return "exist|El usuario " + usuario + " ya existe";
            s_asignarCampos(p_job_usuario, p_obj_registro);
            string error = p_obj_registro.f_strInsertar(m_str_uid, m_str_eid);
            return error == "" ? "" : "error|" + error;
        }

        public string f_str_actualizarUsuario(JObject p_job_usuario, out seg_usuario p_obj_registro)
        {
            // An id in the JSON takes precedence; without it the user is found by usuario.
            DataTable fila = p_job_usuario["id"] != null
                ? tablas.f_dtt_ejecutarParametros("select id from seg_usuario where id = @p0", (int)p_job_usuario["id"])
                : tablas.f_dtt_ejecutarParametros("select id from seg_usuario where usuario = @p0", (string)p_job_usuario["usuario"]);
            if (fila.Rows.Count == 0)
            {
                p_obj_registro = new seg_usuario(m_int_idUsuario);
                return "noexist|El usuario no existe";
            }
            p_obj_registro = new seg_usuario(Convert.ToInt32(fila.Rows[0]["id"]), m_int_idUsuario);
            // s_asignarCampos sets only the fields present in the JSON before f_strActualizar
            // runs.
            s_asignarCampos(p_job_usuario, p_obj_registro);
            string error = p_obj_registro.f_strActualizar();
            // active is applied through f_strActivar as a separate step, and only after the update
            // succeeded. A failed update therefore never reaches the active change.
            if (error == "" && p_job_usuario["active"] != null)
            {
                p_obj_registro.a_bol_active = (bool)p_job_usuario["active"];
                error = p_obj_registro.f_strActivar();
            }
            return error == "" ? "" : "error|" + error;
        }

        /// <summary>Changes a password: the old one must match (unless it is a reset) and the new one its confirmation.</summary>
        public string f_str_cambiarClave(int p_int_idUsuario, string p_str_claveAntigua, string p_str_claveNueva, string p_str_confirmacion, bool p_bol_esReinicio)
        {
            var usuario = new seg_usuario(p_int_idUsuario, m_int_idUsuario);
            // An a_int_id of 0 after building the record is taken as no such user.
            if (usuario.a_int_id == 0)
                return "noexist|El usuario no existe";
            // A reset skips the old-password check. Otherwise the old text is hashed and compared
            // with the stored hash the same way as a login.
            if (!p_bol_esReinicio && !f_est_validarUsuario(usuario.a_str_usuario, p_str_claveAntigua, m_str_eid, usuario.a_str_clave).bln_autenticado)
                return "error|La clave actual no es correcta";
            if (string.IsNullOrEmpty(p_str_claveNueva))
                return "schema|La clave nueva es obligatoria";
            // The comparison is ordinal and case-sensitive, so "Abc" and "abc" do not match.
            if (p_str_claveNueva != p_str_confirmacion)
                return "error|La clave nueva y su confirmación no coinciden";
            usuario.a_str_clave = f_str_cifrarClave(p_str_claveNueva);
            string error = usuario.f_strActualizar();
            // Success answers the text of respuesta.ok followed by "|Clave actualizada", not the
            // empty string the other methods use.
            return error == "" ? respuesta.ok + "|Clave actualizada" : "error|" + error;
        }

        /// <summary>The third party of a client user (a user tied to a third party), else 0.</summary>
        public int f_int_terceroClienteAutenticado(int p_int_idUsuario, string p_str_eid)
        {
            // Reads a_int_id_tercero of the user built from p_int_idUsuario.
            return new seg_usuario(p_int_idUsuario, m_int_idUsuario).a_int_id_tercero;
        }

        public bool f_bol_esTecnico(int p_int_idUsuario)
        {
            return new seg_usuario(p_int_idUsuario, m_int_idUsuario).a_bol_esTecnico;
        }

        /// <summary>The permissions of the user's profile in one application.</summary>
        public JArray f_jar_obtenerPermisosXAplicacion(enu_nombreApp p_enu_app)
        {
            // Permissions come through the user's profile. Only active rows of that profile whose
            // aplicacion equals the enum name are kept, for example "appSamm", sorted by code. The
            // user is always m_int_idUsuario, not a parameter.
            DataTable permisos = tablas.f_dtt_ejecutarParametros(
                "select p.permiso_codigo, p.permiso from seg_permiso p join seg_usuario u on u.id_perfil = p.id_perfil where u.id = @p0 and p.aplicacion = @p1 and p.active = 1 order by p.permiso_codigo",
                m_int_idUsuario, p_enu_app.ToString());
            // Each row becomes {codigo, permiso} as text, so no rows give an empty array.
            return new JArray(permisos.Rows.Cast<DataRow>().Select(r => new JObject { { "codigo", r["permiso_codigo"].ToString() }, { "permiso", r["permiso"].ToString() } }));
        }
}
}
