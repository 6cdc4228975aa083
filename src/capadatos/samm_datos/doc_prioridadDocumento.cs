/*
 * Maps a document priority, with its document type and tiempoRespuesta, and lists priorities.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class doc_prioridadDocumento : registro
    {
        public doc_prioridadDocumento(int idUsuario) : base("doc_prioridadDocumento", idUsuario) { }
        public doc_prioridadDocumento(int id, int idUsuario) : base("doc_prioridadDocumento", id, idUsuario) { }

        /// <summary>
        /// doc_documento_gasto.f_str_crearGasto looks a priority up by its code together with this
        /// column, so one code can name a different row for each document type.
        /// </summary>
        public int a_int_id_tipoDocumento { get { return f_int_valor("id_tipoDocumento"); } set { s_asignar("id_tipoDocumento", value); } }

        public int a_int_tiempoRespuesta { get { return f_int_valor("tiempoRespuesta"); } set { s_asignar("tiempoRespuesta", value); } }
        public static DataTable f_dttdoc_prioridadDocumentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_prioridadDocumento", where, orden, columnas);
        }
    }
}
