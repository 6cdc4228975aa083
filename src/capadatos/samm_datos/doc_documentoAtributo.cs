/*
 * Maps one row of doc_documentoAtributo, the value an attribute takes on one document, to typed
 * properties. Each getter reads its named column and each setter assigns it through the base
 * registro's helpers. The static query returns rows of the same table.
 */
using System.Data;
namespace capadatos.samm_datos
{
    public class doc_documentoAtributo : registro
    {
        public doc_documentoAtributo(int idUsuario) : base("doc_documentoAtributo", idUsuario) { }
        public doc_documentoAtributo(int id, int idUsuario) : base("doc_documentoAtributo", id, idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }
        public string a_str_valor { get { return f_str_valor("valor"); } set { s_asignar("valor", value); } }
        public string a_str_documentoAtributo { get { return f_str_valor("documentoAtributo"); } set { s_asignar("documentoAtributo", value); } }
        public string a_str_documentoAtributo_codigo { get { return f_str_valor("documentoAtributo_codigo"); } set { s_asignar("documentoAtributo_codigo", value); } }
        public int a_int_id_opcionAtributo { get { return f_int_valor("id_opcionAtributo"); } set { s_asignar("id_opcionAtributo", value); } }

        /// <summary>
        /// where, orden and columnas go unchanged to tablas.f_dtt_consultar for this table, so
        /// their syntax and effect are whatever that helper accepts.
        /// </summary>
        public static DataTable f_dttdoc_documentoAtributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documentoAtributo", where, orden, columnas);
        }
    }
}
