/*
 * Declares uploading an attachment, app definitions, a download's state by key, attachment size
 * totals, and resource texts read by file and key.
 */
using Newtonsoft.Json.Linq;

namespace Controllers.Utilitario
{
    public interface IUtilitario
    {
        string f_str_subirAdjunto(string p_str_request);
        string f_str_definiciones(string p_str_app);
        string f_str_estadoDescarga(string keyGen);
        JObject f_job_calcularTamanoAdjuntos();
        JObject f_job_obtenerTextoRecurso(string p_str_archivo, string p_str_key);
        JObject f_job_obtenerRecursosXArchivo(string p_str_archivo);
    }
}
