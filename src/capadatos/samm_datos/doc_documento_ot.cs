namespace capadatos.samm_datos
{
    /// <summary>The documents of kind ot (view doc_documento_ot of doc_documento).</summary>
    public class doc_documento_ot : doc_documento
    {
        public doc_documento_ot(int idUsuario) : base("doc_documento_ot", idUsuario) { }
        public doc_documento_ot(int id, int idUsuario) : base("doc_documento_ot", id, idUsuario) { }
    }
}
