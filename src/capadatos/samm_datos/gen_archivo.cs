/*
 * Maps a file attached to any record, located by tabla and idObjeto. It lists files, or the files
 * of a work order attached from a given state onward, with a relative path built in SQL.
 */
using System.Data;

namespace capadatos.samm_datos
{
    public class gen_archivo : registro
    {
        public gen_archivo(int idUsuario) : base("gen_archivo", idUsuario) { }
        public gen_archivo(int id, int idUsuario) : base("gen_archivo", id, idUsuario) { }

        public int a_int_idObjeto { get { return f_int_valor("idObjeto"); } set { s_asignar("idObjeto", value); } }
        public string a_str_tabla { get { return f_str_valor("tabla"); } set { s_asignar("tabla", value); } }
        public string a_str_archivo { get { return f_str_valor("archivo"); } set { s_asignar("archivo", value); } }
        public string a_str_descripcion { get { return f_str_valor("descripcion"); } set { s_asignar("descripcion", value); } }
        public bool a_bol_esPrincipal { get { return f_bol_valor("esPrincipal"); } set { s_asignar("esPrincipal", value); } }

        public static DataTable f_dttgen_archivos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("gen_archivo", where, orden, columnas);
        }

        public string a_str_archivo_codigo { get { return f_str_valor("archivo_codigo"); } set { s_asignar("archivo_codigo", value); } }
        public int a_int_id_tipoArchivo { get { return f_int_valor("id_tipoArchivo"); } set { s_asignar("id_tipoArchivo", value); } }
        /// <summary>The files of a document attached while it was in the state of that code, with their path under the
        /// main site (column ruta: \archivos\&lt;tabla&gt;\&lt;id&gt;\&lt;archivo&gt;).</summary>
        public static DataTable f_dtt_obtenerArchivosXEstadoDocumento(int p_int_idDocumento, string p_str_estadoCodigo, int p_int_idUsuario)
        {
            // C# turns each quadruple backslash into two, which MySQL reads as one, so document 15
            // with file foto.jpg gives \archivos\doc_documento_ot\15\foto.jpg. A file counts when
            // it was created at or after a time the document entered that state. The group by
            // keeps one row per file even when the history holds the state more than once.
            DataTable l_dtt = tablas.f_dtt_ejecutarParametros("select concat('\\\\archivos\\\\', a.tabla, '\\\\', a.idObjeto, '\\\\', a.archivo) as ruta from gen_archivo a"
                + " join doc_documento_estadoTipoDocumento h on h.id_documento = a.idObjeto join doc_estadoTipoDocumento e on e.id = h.id_estadoTipoDocumento"
                + " where a.tabla = 'doc_documento_ot' and a.idObjeto = @p0 and e.estadoTipoDocumento_codigo = @p1 and a.active = 1"
                + " and a.fechaCreacion >= h.fecha_creo group by a.id, a.tabla, a.idObjeto, a.archivo", p_int_idDocumento, p_str_estadoCodigo);
            // Clears ReadOnly on every column so callers can change values, such as ruta, in the
            // returned rows.
            foreach (DataColumn l_dtc in l_dtt.Columns) l_dtc.ReadOnly = false;
            return l_dtt;
        }
    }
}
