/*
 * Maps one link between a work order and a checklist test to typed properties, and lists such
 * links through tablas.f_dtt_consultar.
 */
using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class doc_documento_ot_pruebaCheckList : registro
    {
        public doc_documento_ot_pruebaCheckList(int idUsuario) : base("[doc_documento.ot_pruebaCheckList]", idUsuario) { }
        public doc_documento_ot_pruebaCheckList(int id, int idUsuario) : base("[doc_documento.ot_pruebaCheckList]", id, idUsuario) { }

        /// <summary>
        /// The column name itself contains a dot, so it is passed exactly as written.
        /// </summary>
        public int a_int_id_documento_ot { get { return f_int_valor("id_documento.ot"); } set { s_asignar("id_documento.ot", value); } }
        public int a_int_id_pruebaCheckList { get { return f_int_valor("id_pruebaCheckList"); } set { s_asignar("id_pruebaCheckList", value); } }

        public static DataTable f_dttdoc_documento_ot_pruebaCheckListes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento.ot_pruebaCheckList", where, orden, columnas);
        }
    }
}
