/*
 * Maps a document subtype with its prefijo and document type, hands out the subtype's next
 * document number, and lists subtypes.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class doc_subtipoDocumento : registro
    {
        public doc_subtipoDocumento(int idUsuario) : base("doc_subtipoDocumento", idUsuario) { }
        public doc_subtipoDocumento(int id, int idUsuario) : base("doc_subtipoDocumento", id, idUsuario) { }

        public string a_str_prefijo { get { return f_str_valor("prefijo"); } set { s_asignar("prefijo", value); } }
        public int a_int_id_tipoDocumento { get { return f_int_valor("id_tipoDocumento"); } set { s_asignar("id_tipoDocumento", value); } }

        /// <summary>The number of the subtype's next document: its consecutivo, raised by one in the same statement.</summary>
        public static int f_int_siguienteNumero(int p_int_idSubtipo)
        {
            // MySQL's last_insert_id(expr) writes consecutivo + 1 and also stores that value as
            // the connection's last insert id. So a consecutivo of 41 becomes 42, and 42 is the
            // number cast to int here. An id with no matching row updates nothing.
            return (int)tablas.f_lng_ejecutarNoConsulta("update doc_subtipoDocumento set consecutivo = last_insert_id(consecutivo + 1) where id = @p0", p_int_idSubtipo);
        }

        public static DataTable f_dttdoc_subtipoDocumentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_subtipoDocumento", where, orden, columnas);
        }
    }
}
