namespace capadatos.samm_datos
{
    public class doc_documentoAtributo : registro
    {
        public doc_documentoAtributo(int idUsuario) : base("doc_documentoAtributo", idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }
        public string a_str_valor { get { return f_str_valor("valor"); } set { s_asignar("valor", value); } }
    }
}
