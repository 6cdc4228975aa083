/*
 * Reads the states a document type can go through by id, and lists them; gen_archivo matches these
 * states by estadoTipoDocumento_codigo.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class doc_estadoTipoDocumento : registro
    {
        /// <summary>
        /// The only constructor loads an existing row and passes 0 as the user id, so this class
        /// offers no way to build a new state.
        /// </summary>
        public doc_estadoTipoDocumento(int id) : base("doc_estadoTipoDocumento", id, 0) { }

        public int a_int_id_tipoDocumento { get { return f_int_valor("id_tipoDocumento"); } set { s_asignar("id_tipoDocumento", value); } }
        public string a_str_estadoTipoDocumento_codigo { get { return f_str_valor("estadoTipoDocumento_codigo"); } set { s_asignar("estadoTipoDocumento_codigo", value); } }

        public static DataTable f_dttdoc_estadoTipoDocumentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_estadoTipoDocumento", where, orden, columnas);
        }
    }
}
