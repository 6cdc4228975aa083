using System;

namespace capadatos.samm_datos
{
    /// <summary>The documents of kind ot (view doc_documento_ot of doc_documento).</summary>
    public class doc_documento_ot : doc_documento
    {
        public doc_documento_ot(int idUsuario) : base("doc_documento_ot", idUsuario) { }
        public doc_documento_ot(int id, int idUsuario) : base("doc_documento_ot", id, idUsuario) { }

        public int a_int_id_zona { get { return f_int_valor("id_zona"); } set { s_asignar("id_zona", value); } }
        public int a_int_id_sistema { get { return f_int_valor("id_sistema"); } set { s_asignar("id_sistema", value); } }
        public string a_str_telefono { get { return f_str_valor("telefono"); } set { s_asignar("telefono", value); } }
        public string a_str_direccionUbicacion { get { return f_str_valor("direccionUbicacion"); } set { s_asignar("direccionUbicacion", value); } }
        public string a_str_contacto { get { return f_str_valor("contacto"); } set { s_asignar("contacto", value); } }
        public DateTime a_dat_fechaSugerida_fh { get { return f_dat_valor("fechaSugerida_fh"); } set { s_asignar("fechaSugerida_fh", value); } }
        public DateTime a_dat_fechaLimite_fh { get { return f_dat_valor("fechaLimite_fh"); } set { s_asignar("fechaLimite_fh", value); } }
        public string a_str_documento_ot { get { return f_str_valor("documento_ot"); } set { s_asignar("documento_ot", value); } }
    }
}
