/*
 * Maps the work-order documents by extending doc_documento under the name doc_documento_ot. It
 * adds the supplier, initial diagnosis, workshop flag, state reason, deadline and number columns
 * as typed properties, and the static query lists rows of that name.
 */
using System.Data;
namespace capadatos.samm_datos
{
    /// <summary>The documents of kind ot (view doc_documento_ot of doc_documento).</summary>
    public class doc_documento_ot : doc_documento
    {
        public doc_documento_ot(int idUsuario) : base("doc_documento_ot", idUsuario) { }
        public doc_documento_ot(int id, int idUsuario) : base("doc_documento_ot", id, idUsuario) { }
        public int a_int_id_tercero_proveedor { get { return f_int_valor("id_tercero_proveedor"); } set { s_asignar("id_tercero_proveedor", value); } }
        public string a_str_diagnosticoInicial { get { return f_str_valor("diagnosticoInicial"); } set { s_asignar("diagnosticoInicial", value); } }
        public bool a_bol_enTaller { get { return f_bol_valor("enTaller"); } set { s_asignar("enTaller", value); } }
        /// <summary>
        /// This is the same reason column as on the doc_documento_estadoTipoDocumento history rows;
        /// nothing here copies one into the other.
        /// </summary>
        public int a_int_id_motivoestado { get { return f_int_valor("id_motivoestado"); } set { s_asignar("id_motivoestado", value); } }

        public System.DateTime a_dat_fechaLimite_fh { get { return f_dat_valor("fechaLimite_fh"); } set { s_asignar("fechaLimite_fh", value); } }
        /// <summary>
        /// The number is read from column documento_ot, whereas doc_documento_gasto reads its
        /// number from column documento.
        /// </summary>
        public string a_str_documento_ot { get { return f_str_valor("documento_ot"); } set { s_asignar("documento_ot", value); } }

        public static System.Data.DataTable f_dttdoc_documento_otes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento_ot", where, orden, columnas);
        }
    }
}
