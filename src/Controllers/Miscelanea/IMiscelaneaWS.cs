/*
 * Declares web-service helpers: the caller's IP, a reply built from code, description and optional
 * id, a DataRow as JSON, file reading with an error out parameter, and request logging.
 */
using System.Data;
using Newtonsoft.Json.Linq;

namespace Controllers.Miscelanea
{
    public interface IMiscelaneaWS
    {
        string GetUserIP();
        JObject f_job_armarRespuesta(string p_str_codigo, string p_str_descripcion, int p_int_id = 0);
        JObject f_job_dataRowToJObject(DataRow p_dtr_registro);
        string f_str_leerArchivo(string p_str_rutaArchivo, out string p_str_error);
        bool RegistrarPeticion(string p_str_metodo);
    }
}
