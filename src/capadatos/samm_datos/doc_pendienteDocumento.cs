/*
 * Maps one pending item of a document to typed properties: its document type, catalogue entry,
 * technical report, quantity and text, read and written through the base registro. Unlike most
 * classes here it offers no static query, so rows are reached one by one through the id
 * constructor.
 */
namespace capadatos.samm_datos
{
    public class doc_pendienteDocumento : registro
    {
        public doc_pendienteDocumento(int idUsuario) : base("doc_pendienteDocumento", idUsuario) { }
        public doc_pendienteDocumento(int id, int idUsuario) : base("doc_pendienteDocumento", id, idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public int a_int_id_tipoDocumento { get { return f_int_valor("id_tipoDocumento"); } set { s_asignar("id_tipoDocumento", value); } }
        public int a_int_id_catalogo { get { return f_int_valor("id_catalogo"); } set { s_asignar("id_catalogo", value); } }
        public int a_int_id_reporteTecnico { get { return f_int_valor("id_reporteTecnico"); } set { s_asignar("id_reporteTecnico", value); } }
        public double a_dbl_cantidad { get { return f_dbl_valor("cantidad"); } set { s_asignar("cantidad", value); } }
        public string a_str_pendienteDocumento { get { return f_str_valor("pendienteDocumento"); } set { s_asignar("pendienteDocumento", value); } }
    }
}
