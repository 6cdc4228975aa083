/*
 * Maps a doc_documento row onto properties shared by every document kind. These are subtype and
 * state, prefix and number, origin document, client, equipment, branch, service details, contact
 * data and dates, each read and written by column name through the registro base. Inserting draws
 * the subtype's next number when none is set, and the kind is resolved from the subtype. The
 * subtype must therefore be set before inserting or asking for the kind. The protected
 * constructors let derived classes give another table name while keeping these properties.
 */
using System;
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A document of any kind; its kind (enu_tipoDocumento) is the type of its subtype.</summary>
    public class doc_documento : registro
    {
        /// <summary>
        /// This constructor loads by id with user id 0, while the next one carries the acting user.
        /// </summary>
        public doc_documento(int id) : base("doc_documento", id, 0) { }
        public doc_documento(int id, int idUsuario) : base("doc_documento", id, idUsuario) { }
        /// <summary>
        /// Used by derived classes to name their own table; this one creates a new row with no id.
        /// </summary>
        protected doc_documento(string tabla, int idUsuario) : base(tabla, idUsuario) { }
        /// <summary>
        /// Used by derived classes to load a row by id from their own table.
        /// </summary>
        protected doc_documento(string tabla, int id, int idUsuario) : base(tabla, id, idUsuario) { }

        public int a_int_id_subtipoDocumento { get { return f_int_valor("id_subtipoDocumento"); } set { s_asignar("id_subtipoDocumento", value); } }
        public int a_int_id_estadoTipoDocumento { get { return f_int_valor("id_estadoTipoDocumento"); } set { s_asignar("id_estadoTipoDocumento", value); } }
        public string a_str_prefijo { get { return f_str_valor("prefijo"); } set { s_asignar("prefijo", value); } }
        public int a_int_documento_numero { get { return f_int_valor("documento_numero"); } set { s_asignar("documento_numero", value); } }
        /// <summary>
        /// id_documento and id_documento_origen are distinct columns, each read and set on its own.
        /// </summary>
        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public string a_str_documento_codigo { get { return f_str_valor("documento_codigo"); } set { s_asignar("documento_codigo", value); } }
        public int a_int_id_documento_origen { get { return f_int_valor("id_documento_origen"); } set { s_asignar("id_documento_origen", value); } }
        public int a_int_id_tercero_cliente { get { return f_int_valor("id_tercero_cliente"); } set { s_asignar("id_tercero_cliente", value); } }
        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public int a_int_id_sucursal { get { return f_int_valor("id_sucursal"); } set { s_asignar("id_sucursal", value); } }
        public string a_str_motivoServicio { get { return f_str_valor("motivoServicio"); } set { s_asignar("motivoServicio", value); } }
        public string a_str_observaciones { get { return f_str_valor("observaciones"); } set { s_asignar("observaciones", value); } }
        public string a_str_mensajeEstado { get { return f_str_valor("mensajeEstado"); } set { s_asignar("mensajeEstado", value); } }
        public int a_int_id_prioridadDocumento { get { return f_int_valor("id_prioridadDocumento"); } set { s_asignar("id_prioridadDocumento", value); } }
        /// <summary>
        /// The total is held as decimal, so sums keep exact decimal digits.
        /// </summary>
        public decimal a_dec_valorTotal { get { return f_dec_valor("valorTotal"); } set { s_asignar("valorTotal", value); } }
        public int a_int_id_zona { get { return f_int_valor("id_zona"); } set { s_asignar("id_zona", value); } }
        public int a_int_id_sistema { get { return f_int_valor("id_sistema"); } set { s_asignar("id_sistema", value); } }
        public string a_str_telefono { get { return f_str_valor("telefono"); } set { s_asignar("telefono", value); } }
        public string a_str_direccionUbicacion { get { return f_str_valor("direccionUbicacion"); } set { s_asignar("direccionUbicacion", value); } }
        public string a_str_contacto { get { return f_str_valor("contacto"); } set { s_asignar("contacto", value); } }
        public System.DateTime a_dat_fecha_fh { get { return f_dat_valor("fecha_fh"); } set { s_asignar("fecha_fh", value); } }
        public int a_int_id_departamentoSolicitud { get { return f_int_valor("id_departamentoSolicitud"); } set { s_asignar("id_departamentoSolicitud", value); } }
        public int a_int_id_tipoServicio { get { return f_int_valor("id_tipoServicio"); } set { s_asignar("id_tipoServicio", value); } }
        public string a_str_direccion { get { return f_str_valor("direccion"); } set { s_asignar("direccion", value); } }
        public string a_str_solicitante { get { return f_str_valor("solicitante"); } set { s_asignar("solicitante", value); } }
        public System.DateTime a_dat_fechaSugerida_fh { get { return f_dat_valor("fechaSugerida_fh"); } set { s_asignar("fechaSugerida_fh", value); } }

        /// <summary>Inserts the document; one with no number takes its subtype's next (doc_subtipoDocumento.f_int_siguienteNumero).</summary>
        public override string f_strInsertar(string uid, string eid)
        {
            // A number is drawn only when documento_numero reads as null and a subtype is set.
            // Otherwise the document keeps whatever number it has, which may be none.
            if (f_obj_valor("documento_numero") == null && a_int_id_subtipoDocumento > 0)
                a_int_documento_numero = doc_subtipoDocumento.f_int_siguienteNumero(a_int_id_subtipoDocumento);
            // The number is assigned before the base insert runs, so it is written in the same
            // insert.
            return base.f_strInsertar(uid, eid);
        }

        /// <summary>The kind of the document: the type of its subtype (0 when it has none).</summary>
        public int a_int_id_tipodocumento()
        {
            // The subtype's type is looked up with a parameterised query on every call; nothing is
            // cached.
            DataTable tipo = tablas.f_dtt_ejecutarParametros("select id_tipoDocumento from doc_subtipoDocumento where id = @p0", a_int_id_subtipoDocumento);
            // An unknown subtype returns no row and so gives 0.
            return tipo.Rows.Count == 0 ? 0 : System.Convert.ToInt32(tipo.Rows[0][0]);
        }

        /// <summary>
        /// Passes only where, order and columns on, with the table name fixed to doc_documento.
        /// </summary>
        public static DataTable f_dttdoc_documentos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento", where, orden, columnas);
        }
    }
}
