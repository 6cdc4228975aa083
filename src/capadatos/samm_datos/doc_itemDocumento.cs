/*
 * Maps one line of a document in doc_itemDocumento to typed properties: item code and text,
 * catalogue id, a quantity, unit value and total, and separate planned and executed figures. All
 * are read and written through the base registro's column helpers, and the static query lists
 * lines.
 */
using System.Data;
namespace capadatos.samm_datos
{
    public class doc_itemDocumento : registro
    {
        public doc_itemDocumento(int idUsuario) : base("doc_itemDocumento", idUsuario) { }
        public doc_itemDocumento(int id, int idUsuario) : base("doc_itemDocumento", id, idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public string a_str_item_codigo { get { return f_str_valor("item_codigo"); } set { s_asignar("item_codigo", value); } }
        public string a_str_item { get { return f_str_valor("item"); } set { s_asignar("item", value); } }
        /// <summary>
        /// Quantity, unit value and total are decimals, whereas the planned and executed figures
        /// below are doubles, so copying between the two sets needs a conversion.
        /// </summary>
        public decimal a_dec_cantidad { get { return f_dec_valor("cantidad"); } set { s_asignar("cantidad", value); } }
        public decimal a_dec_valorUnitario { get { return f_dec_valor("valorUnitario"); } set { s_asignar("valorUnitario", value); } }
        /// <summary>
        /// The total is stored as assigned and nothing here computes it from cantidad and
        /// valorUnitario, so changing either of those leaves it as it was.
        /// </summary>
        public decimal a_dec_valorTotal { get { return f_dec_valor("valorTotal"); } set { s_asignar("valorTotal", value); } }
        public int a_int_id_catalogo { get { return f_int_valor("id_catalogo"); } set { s_asignar("id_catalogo", value); } }
        public string a_str_itemDocumento { get { return f_str_valor("itemDocumento"); } set { s_asignar("itemDocumento", value); } }
        public double a_dbl_cantidadPlaneado { get { return f_dbl_valor("cantidadPlaneado"); } set { s_asignar("cantidadPlaneado", value); } }
        public double a_dbl_valorUnitarioPlaneado { get { return f_dbl_valor("valorUnitarioPlaneado"); } set { s_asignar("valorUnitarioPlaneado", value); } }
        public double a_dbl_totalPlaneado { get { return f_dbl_valor("totalPlaneado"); } set { s_asignar("totalPlaneado", value); } }
        /// <summary>
        /// The executed figures have a quantity and a total but no unit value counterpart in this
        /// class.
        /// </summary>
        public double a_dbl_cantidadEjecutado { get { return f_dbl_valor("cantidadEjecutado"); } set { s_asignar("cantidadEjecutado", value); } }
        public double a_dbl_totalEjecutado { get { return f_dbl_valor("totalEjecutado"); } set { s_asignar("totalEjecutado", value); } }

        public static DataTable f_dttdoc_itemDocumentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_itemDocumento", where, orden, columnas);
        }
    }
}
