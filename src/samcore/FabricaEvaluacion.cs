/*
 * Reads the active evaluations of a document subtype as two named tables, questions and answer
 * options. It also saves one filled-in evaluation of an OT as a row of ort_evaluacion.
 * FabricaEvaluacion builds an Evaluacion for a user. Both methods go straight to the tablas data
 * calls, and the only state they share is the user id, which is written as creator.
 */
using System;
using System.Data;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>The evaluations (questions with their answer options) a subtype's documents carry.</summary>
    public static class FabricaEvaluacion
    {
        public static IEvaluacion f_obtenerEvaluacion(int idUsuario, string eid, string uid) { return new Evaluacion(idUsuario, eid, uid); }
    }

    public interface IEvaluacion
    {
        /// <summary>Tables doc_pregunta (with their evaluation) and doc_opcionRespuesta of the subtype's active evaluations.</summary>
        DataSet f_dts_consultarEvaluacionesXsubtipoDocumento(int p_int_idSubtipoDocumento);
        string f_str_guardarEvaluacion(JObject p_job_evaluacion, int p_int_idOT, DateTime p_dat_fecha);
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

        public DataSet f_dts_consultarEvaluacionesXsubtipoDocumento(int p_int_idSubtipoDocumento)
        {
            // Shared FROM/WHERE tail. The questions query uses it directly and the options query
            // uses it as a subquery, so both tables cover the same active evaluations and active
            // questions. @p0 is the subtype in both.
            const string evaluaciones = " from doc_evaluacion ev join doc_pregunta p on p.id_evaluacion = ev.id and p.active = 1 where ev.id_subtipoDocumento = @p0 and ev.active = 1";
            DataTable preguntas = tablas.f_dtt_ejecutarParametros("select ev.id as id_evaluacion, ev.evaluacion as doc_evaluacion_evaluacion, ev.evaluacion_codigo as doc_evaluacion_evaluacion_codigo,"
                + " p.id as id_pregunta, p.pregunta, p.pregunta_codigo, p.orden, p.valor" + evaluaciones, p_int_idSubtipoDocumento);
            // Table names are set so callers can find each table in the DataSet by name. For
            // subtype 7 the set holds the doc_pregunta rows of its active evaluations and only the
            // active options of those same questions.
            preguntas.TableName = "doc_pregunta";
            DataTable opciones = tablas.f_dtt_ejecutarParametros("select o.id_pregunta, o.id as id_opcionRespuesta, o.opcionRespuesta, o.opcionRespuesta_codigo, o.orden, o.valor"
                + " from doc_opcionRespuesta o join (select p.id" + evaluaciones + ") p on p.id = o.id_pregunta where o.active = 1", p_int_idSubtipoDocumento);
            opciones.TableName = "doc_opcionRespuesta";
            var datos = new DataSet();
            datos.Tables.Add(preguntas);
            datos.Tables.Add(opciones);
            return datos;
        }

        /// <summary>Saves {calificacion, observacion, …} for the OT; the whole object is kept as sent. "" when it worked.</summary>
        public string f_str_guardarEvaluacion(JObject p_job_evaluacion, int p_int_idOT, DateTime p_dat_fecha)
        {
            int calificacion;
            // A missing calificacion passes and is stored as null. One that is present but is not
            // integer text is refused before any insert, such as "alto", or an explicit JSON null,
            // whose text is empty.
            if (p_job_evaluacion["calificacion"] != null && !int.TryParse(p_job_evaluacion["calificacion"].ToString(), out calificacion))
                return "schema|El campo calificacion en evaluacion debe ser entero";
            try
            {
                // The whole JSON object goes into the evaluacion column as text, next to the
                // extracted calificacion and observacion. Any failure of the insert comes back as
                // "error|" plus its message instead of an exception.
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
