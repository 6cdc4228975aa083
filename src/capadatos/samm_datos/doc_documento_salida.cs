namespace capadatos.samm_datos
{
    /// <summary>The documents of kind salida (view doc_documento_salida of doc_documento).</summary>
    public class doc_documento_salida : doc_documento
    {
        public doc_documento_salida(int idUsuario) : base("doc_documento_salida", idUsuario) { }
        public doc_documento_salida(int id, int idUsuario) : base("doc_documento_salida", id, idUsuario) { }
    }
}
