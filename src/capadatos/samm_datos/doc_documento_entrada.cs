namespace capadatos.samm_datos
{
    /// <summary>The documents of kind entrada (view doc_documento_entrada of doc_documento).</summary>
    public class doc_documento_entrada : doc_documento
    {
        public doc_documento_entrada(int idUsuario) : base("doc_documento_entrada", idUsuario) { }
        public doc_documento_entrada(int id, int idUsuario) : base("doc_documento_entrada", id, idUsuario) { }
    }
}
