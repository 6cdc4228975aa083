using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A solicitud: a doc_documento of type 1 (its own columns are on doc_documento).</summary>
    public class doc_documento_solicitud : doc_documento
    {
        public doc_documento_solicitud(int id) : base(id) { }
    }
}
