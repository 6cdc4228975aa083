using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Controllers.Utilitario
{
    public interface IUtilitario
    {
        string f_str_obtenerReportePDF(string p_str_request);
        string f_str_obtenerDocumentoPDF(string p_str_request);
        string f_str_reenviarPeticiones();
        string f_str_subirAdjunto(string p_str_request);
        string f_str_definiciones(string p_str_app);
        void s_actualizarTRM();
        string f_str_ejecutarReporteMasivo(string p_str_request);
        Task<string> f_str_iniciarReporteMasivoAsync(string p_str_request);
        string f_str_estadoDescarga(string keyGen);
        JObject f_job_calcularTamanoAdjuntos();
        JObject f_job_obtenerTextoRecurso(string p_str_archivo, string p_str_key);
        JObject f_job_obtenerRecursosXArchivo(string p_str_archivo);
        JObject f_job_obtenerAdjuntosXtabla(string p_str_tabla, string p_str_id);
        void f_vd_logComprimir(string p_str_path, string fechaCompresion);
        void f_vd_eliminarTemp();
    }
}
