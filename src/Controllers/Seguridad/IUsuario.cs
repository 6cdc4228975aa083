/*
 * Declares access to the current user's id, eid and uid, creating and updating users from request
 * strings, changing a password, and reading permissions as JSON.
 */
using Newtonsoft.Json.Linq;

namespace Controllers.Seguridad
{
    public interface IUsuario
    {
        int f_int_obtenerIdUsuario();
        string f_str_obtenerEid();
        string f_str_obtenerUid();
        string f_str_crearUsuario(string p_str_request);
        string f_str_actualizarUsuario(string p_str_request);
        JObject f_job_cambiarClave(BRIVINEX.Models.Request.CambiarClaveRequest request);
        JObject f_job_obtenerPermisos();
    }
}
