using System;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>The client's evaluation of a service (ort_evaluacion).</summary>
    public interface IEvaluacion
    {
        string f_str_guardarEvaluacion(JObject p_job_evaluacion, int p_int_idOT, DateTime p_dat_fecha);
    }

    public static class FabricaEvaluacion
    {
        public static IEvaluacion f_obtenerEvaluacion(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            return new Evaluacion(p_int_idUsuario, p_str_eid, p_str_uid);
        }
    }

    public class Evaluacion : IEvaluacion
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;
        private readonly string m_str_uid;

        public Evaluacion(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>Saves {calificacion, observacion, …} for the OT; the whole object is kept as sent. "" when it worked.</summary>
        public string f_str_guardarEvaluacion(JObject p_job_evaluacion, int p_int_idOT, DateTime p_dat_fecha)
        {
            int calificacion;
            if (p_job_evaluacion["calificacion"] != null && !int.TryParse(p_job_evaluacion["calificacion"].ToString(), out calificacion))
                return "schema|El campo calificacion en evaluacion debe ser entero";
            try
            {
                tablas.f_lng_ejecutarNoConsulta("insert into ort_evaluacion ([id_documento.ot], fecha, calificacion, observacion, evaluacion, id_usuario_creo) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                    p_int_idOT, p_dat_fecha, (int?)p_job_evaluacion["calificacion"], (string)p_job_evaluacion["observacion"], p_job_evaluacion.ToString(), m_int_idUsuario);
                return "";
            }
            catch (Exception ex)
            {
                return "error|" + ex.Message;
            }
        }
    }
}
