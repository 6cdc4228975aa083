namespace capadatos.samm_datos
{
    /// <summary>The documents of kind solicitud (view doc_documento_solicitud of doc_documento).</summary>
    public class doc_documento_solicitud : doc_documento
    {
        public doc_documento_solicitud(int idUsuario) : base("doc_documento_solicitud", idUsuario) { }
        public doc_documento_solicitud(int id, int idUsuario) : base("doc_documento_solicitud", id, idUsuario) { }
    }
}
