/*
 * Declares saving and reading the start checklist, and listing checklists as a JArray.
 */
using Newtonsoft.Json.Linq;

namespace Controllers.Servicios.Servicio
{
    public interface IServicio
    {
        string f_str_guardarChecklistInicio(string p_str_request);
        string f_str_obtenerChecklistInicio();
        JArray f_jar_obtenerChecklists();
    }
}
