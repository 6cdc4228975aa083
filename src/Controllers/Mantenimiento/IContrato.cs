/*
 * Declares contract operations over request strings: creating a visit OT, changing a document's
 * state, grouping OTs under a solicitud, creating an OT from a schedule, and asynchronously
 * projecting periodic visits into a JObject.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Controllers.Mantenimiento
{
    public interface IContrato
    {
        string f_str_crearOTVisita(string request);
        string f_str_cambiarEstadoDocumentoAPI(string request);
        string f_str_agruparOTsXSol(string request);
        string f_str_postCrearOtCronograma(string request);
        Task<JObject> f_proyectarVisitasPeriodicas(List<BRIVINEX.Models.Request.ProyectarVisitasPeriodicasRequest> proyectarVisitasPeriodicasRequests);
    }
}
