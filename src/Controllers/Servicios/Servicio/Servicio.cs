/*
 * Wraps the services object for one caller and adapts its checklist calls to strings or arrays for
 * the controller. The constructor fixes the caller id, eid and uid, and fetches the services
 * object from FServicios once, so every method runs against that same instance.
 */
using Controllers.Miscelanea;
using Newtonsoft.Json.Linq;
using samcore;
using System;

namespace Controllers.Servicios.Servicio
{
    public class Servicio : IServicio
    {
        private int a_int_idUsuario { get; }
        private string a_str_eid { get; }
        private string a_str_uid { get; }
        private IServicios a_servicios { get; }

        public Servicio(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            a_int_idUsuario = p_int_idUsuario;
            a_str_eid = p_str_eid;
            a_str_uid = p_str_uid;

            a_servicios = FServicios.getServicios(a_str_eid, a_str_uid, a_int_idUsuario);
        }

        public string f_str_guardarChecklistInicio(string p_str_request)
        {
            // p_str_request must be JSON object text; JObject.Parse throws on anything else, and
            // that exception reaches the caller.
            var resultado = a_servicios.f_str_guardarListaChequeoInicio(JObject.Parse(p_str_request));

            // A non-empty result from the save means failure. Null or empty counts as success, and
            // the failure is rethrown with an "error|" prefix in its message.
            if (!string.IsNullOrEmpty(resultado))
            {
                throw new Exception("error|" + resultado);
            }

            return MiscelaneaWS.f_job_armarRespuestaExitosa("ok|Guardado exitoso").ToString();
        }

        public string f_str_obtenerChecklistInicio()
        {
            return a_servicios.f_jar_listaChequeoInicio().ToString();
        }

        public JArray f_jar_obtenerChecklists()
        {
            return a_servicios.f_jar_obtenerListasChequeo();
        }
    }
}
