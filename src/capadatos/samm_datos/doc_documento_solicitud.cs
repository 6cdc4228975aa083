/*
 * Maps the request documents by extending doc_documento under the name doc_documento_solicitud,
 * adding no columns of its own.
 */
namespace capadatos.samm_datos
{
    /// <summary>The documents of kind solicitud (view doc_documento_solicitud of doc_documento).</summary>
    public class doc_documento_solicitud : doc_documento
    {
        public doc_documento_solicitud(int idUsuario) : base("doc_documento_solicitud", idUsuario) { }
        public doc_documento_solicitud(int id, int idUsuario) : base("doc_documento_solicitud", id, idUsuario) { }

        /// <summary>The requests through view_doc_documento_solicitud.</summary>
        public static System.Data.DataTable f_dttdoc_documento_solicitudes(string where, string orden, string columnas, string codExec)
        {
            // The name passed is doc_documento_solicitud, the same one the constructors give the
            // base.
            return tablas.f_dtt_consultar("doc_documento_solicitud", where, orden, columnas);
        }
    }
}
