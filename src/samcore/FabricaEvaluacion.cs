using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    /// <summary>The evaluations (questions with their answer options) a subtype's documents carry.</summary>
    public static class FabricaEvaluacion
    {
        public static IEvaluacion f_obtenerEvaluacion(int idUsuario, string eid, string uid) { return new Evaluacion(); }
    }

    public interface IEvaluacion
    {
        /// <summary>Tables doc_pregunta (with their evaluation) and doc_opcionRespuesta of the subtype's active evaluations.</summary>
        DataSet f_dts_consultarEvaluacionesXsubtipoDocumento(int p_int_idSubtipoDocumento);
    }

    public class Evaluacion : IEvaluacion
    {
        public DataSet f_dts_consultarEvaluacionesXsubtipoDocumento(int p_int_idSubtipoDocumento)
        {
            const string evaluaciones = " from doc_evaluacion ev join doc_pregunta p on p.id_evaluacion = ev.id and p.active = 1 where ev.id_subtipoDocumento = @p0 and ev.active = 1";
            DataTable preguntas = tablas.f_dtt_ejecutarParametros("select ev.id as id_evaluacion, ev.evaluacion as doc_evaluacion_evaluacion, ev.evaluacion_codigo as doc_evaluacion_evaluacion_codigo,"
                + " p.id as id_pregunta, p.pregunta, p.pregunta_codigo, p.orden, p.valor" + evaluaciones, p_int_idSubtipoDocumento);
            preguntas.TableName = "doc_pregunta";
            DataTable opciones = tablas.f_dtt_ejecutarParametros("select o.id_pregunta, o.id as id_opcionRespuesta, o.opcionRespuesta, o.opcionRespuesta_codigo, o.orden, o.valor"
                + " from doc_opcionRespuesta o join (select p.id" + evaluaciones + ") p on p.id = o.id_pregunta where o.active = 1", p_int_idSubtipoDocumento);
            opciones.TableName = "doc_opcionRespuesta";
            var datos = new DataSet();
            datos.Tables.Add(preguntas);
            datos.Tables.Add(opciones);
            return datos;
        }
    }
}
