/*
 * Maps one row of doc_documento_estadoTipoDocumento to typed properties: a history entry that ties
 * a document to a state, with its message, reason, email and notes. The properties are read and
 * written through the base registro's column helpers, and the static query lists such rows.
 */
using System.Data;
namespace capadatos.samm_datos
{
    /// <summary>A state a document went through.</summary>
    public class doc_documento_estadoTipoDocumento : registro
    {
        public doc_documento_estadoTipoDocumento(int idUsuario) : base("doc_documento_estadoTipoDocumento", idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public int a_int_id_estadoTipoDocumento { get { return f_int_valor("id_estadoTipoDocumento"); } set { s_asignar("id_estadoTipoDocumento", value); } }
        public string a_str_mensaje { get { return f_str_valor("mensaje"); } set { s_asignar("mensaje", value); } }
        public string a_str_motivoEstado_codigo { get { return f_str_valor("motivoEstado_codigo"); } set { s_asignar("motivoEstado_codigo", value); } }
        public string a_str_email { get { return f_str_valor("email"); } set { s_asignar("email", value); } }
        /// <summary>
        /// gen_archivo.f_dtt_obtenerArchivosXEstadoDocumento compares each file's fechaCreacion
        /// with this column, so this value decides which attachments count for the state.
        /// </summary>
        public System.DateTime a_dat_fecha_creo { get { return f_dat_valor("fecha_creo"); } set { s_asignar("fecha_creo", value); } }
        public doc_documento_estadoTipoDocumento(int id, int idUsuario) : base("doc_documento_estadoTipoDocumento", id, idUsuario) { }
        /// <summary>
        /// The reason is kept both as this id and as motivoEstado_codigo above; nothing here keeps
        /// the two in step.
        /// </summary>
        public int a_int_id_motivoestado { get { return f_int_valor("id_motivoestado"); } set { s_asignar("id_motivoestado", value); } }
        public string a_str_notas { get { return f_str_valor("notas"); } set { s_asignar("notas", value); } }

        public static System.Data.DataTable f_dttdoc_documento_estadoTipoDocumentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento_estadoTipoDocumento", where, orden, columnas);
        }
    }
}
