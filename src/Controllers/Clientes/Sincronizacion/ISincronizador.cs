/*
 * Declares a state change that returns a code through an out parameter, and two sync calls, one
 * naming an integration point, that update a codes string by reference. Also declares a document
 * sync that returns JSON.
 */
using Newtonsoft.Json.Linq;

namespace Controllers.Clientes.Sincronizacion
{
    /// <summary>Entry points of the synchronisation with partner systems (api/syn).</summary>
    public interface ISincronizador
    {
        string f_str_cambiarEstado(string p_str_request, out string p_str_cod);
        string f_str_sincronizar(string p_str_request, ref string p_str_codigos);
        string f_str_sincronizar(string p_str_codigoPuntoIntegracion, string p_str_request, ref string p_str_codigos);
        JObject f_job_sincronizarDocumentos();
    }
}
