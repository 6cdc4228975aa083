/*
 * Declares activating a licence from a request and returning the outcome as JSON.
 */
using BRIVINEX.Models.Request;
using Newtonsoft.Json.Linq;

namespace Controllers.Seguridad
{
    public interface ILicenciaApi
    {
        JObject f_job_activarLicencia(ActivarLicenciaRequest request);
    }
}
