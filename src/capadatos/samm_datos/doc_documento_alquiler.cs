namespace capadatos.samm_datos
{
    /// <summary>The documents of kind alquiler (view doc_documento_alquiler of doc_documento).</summary>
    public class doc_documento_alquiler : doc_documento
    {
        public doc_documento_alquiler(int idUsuario) : base("doc_documento_alquiler", idUsuario) { }
        public doc_documento_alquiler(int id, int idUsuario) : base("doc_documento_alquiler", id, idUsuario) { }
    }
}
