using System.Data;

namespace capadatos.samm_datos
{
    public class doc_documento : registro
    {
        public doc_documento(int id, int idUsuario) : base("doc_documento", id, idUsuario) { }
        public doc_documento(int id) : base("doc_documento", id, 0) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public string a_str_documento_codigo { get { return f_str_valor("documento_codigo"); } set { s_asignar("documento_codigo", value); } }
        public int a_int_id_estadoTipoDocumento { get { return f_int_valor("id_estadoTipoDocumento"); } set { s_asignar("id_estadoTipoDocumento", value); } }
        public int a_int_id_subtipoDocumento { get { return f_int_valor("id_subtipoDocumento"); } set { s_asignar("id_subtipoDocumento", value); } }
        public string a_str_prefijo { get { return f_str_valor("prefijo"); } set { s_asignar("prefijo", value); } }
        public int a_int_documento_numero { get { return f_int_valor("documento_numero"); } set { s_asignar("documento_numero", value); } }

        /// <summary>The document type (1 solicitud, 2 OT), the type of its current state.</summary>
        public int a_int_id_tipodocumento()
        {
            return new doc_estadoTipoDocumento(a_int_id_estadoTipoDocumento).a_int_id_tipoDocumento;
        }

        public static DataTable f_dttdoc_documentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento", where, orden, columnas);
        }
    }
}
