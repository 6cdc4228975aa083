namespace capadatos.samm_datos
{
    public class doc_itemDocumento : registro
    {
        public doc_itemDocumento(int idUsuario) : base("doc_itemDocumento", idUsuario) { }
        public doc_itemDocumento(int id, int idUsuario) : base("doc_itemDocumento", id, idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public string a_str_item_codigo { get { return f_str_valor("item_codigo"); } set { s_asignar("item_codigo", value); } }
        public string a_str_item { get { return f_str_valor("item"); } set { s_asignar("item", value); } }
        public decimal a_dec_cantidad { get { return f_dec_valor("cantidad"); } set { s_asignar("cantidad", value); } }
        public decimal a_dec_valorUnitario { get { return f_dec_valor("valorUnitario"); } set { s_asignar("valorUnitario", value); } }
        public decimal a_dec_valorTotal { get { return f_dec_valor("valorTotal"); } set { s_asignar("valorTotal", value); } }
    }
}
