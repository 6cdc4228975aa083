/*
 * Maps a fixed visit of a contract equipment: its date and the OT it is linked to. It also updates
 * visits in bulk, either linking listed visits to an OT or linking the visits of listed OTs to a
 * solicitud. Both bulk updates use one helper that turns a comma-separated id list into SQL
 * parameters.
 */
using System;
using System.Linq;
using System.Data;

namespace capadatos.samm_datos
{
    public class cnt_visitaFija : registro
    {
        public cnt_visitaFija(int idUsuario) : base("cnt_visitaFija", idUsuario) { }
        public cnt_visitaFija(int id, int idUsuario) : base("cnt_visitaFija", id, idUsuario) { }

        public int a_int_id_contratoEquipo { get { return f_int_valor("id_contratoEquipo"); } set { s_asignar("id_contratoEquipo", value); } }
        public DateTime a_dat_fecha_ff { get { return f_dat_valor("fecha_ff"); } set { s_asignar("fecha_ff", value); } }
        /// <summary>
        /// The column name holds a dot, id_documento.ot, which is why the update statements below
        /// bracket it.
        /// </summary>
        public int a_int_id_documento_ot { get { return f_int_valor("id_documento.ot"); } set { s_asignar("id_documento.ot", value); } }

        public string f_str_getEid() { return f_str_valor("eid"); }

        public static DataTable f_dttcnt_visitaFijas(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cnt_visitaFija", where, orden, columnas);
        }

        /// <summary>Links the visits of the ids given ("1,2,3") to the OT.</summary>
        public static string f_str_asignarOTVisitasFijas(int p_int_idOT, string p_str_idsVisitas, int p_int_idUsuario)
        {
            return f_str_actualizarPorIds("update cnt_visitaFija set [id_documento.ot] = @p0, id_usuario_modifico = @p1 where id in ", p_int_idOT, p_str_idsVisitas, p_int_idUsuario);
        }

        /// <summary>Links the visits whose OT is one of the ids given ("1, 2") to the request.</summary>
        public static string f_str_agruparOtsXSol(int p_int_idSolicitud, string p_str_idsOTs, int p_int_idUsuario)
        {
            return f_str_actualizarPorIds("update cnt_visitaFija set [id_documento.solicitud] = @p0, id_usuario_modifico = @p1 where [id_documento.ot] in ", p_int_idSolicitud, p_str_idsOTs, p_int_idUsuario);
        }

        private static string f_str_actualizarPorIds(string p_str_sql, int p_int_valor, string p_str_ids, int p_int_idUsuario)
        {
            try
            {
                // Pieces are trimmed and parsed, and empty ones such as a trailing comma are
                // skipped. A non-numeric or null list throws, and the catch returns that as its
                // message.
                var ids = p_str_ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => (object)int.Parse(i.Trim())).ToList();
                if (ids.Count == 0)
                    return "";
                // One placeholder per id, starting at @p2 because @p0 and @p1 hold the value and
                // the user. For example, "4, 7" gives "(@p2, @p3)" with parameters [value, user,
                // 4, 7].
                string lista = "(" + string.Join(", ", ids.Select((i, n) => "@p" + (n + 2))) + ")";
                tablas.f_lng_ejecutarNoConsulta(p_str_sql + lista, new object[] { p_int_valor, p_int_idUsuario }.Concat(ids).ToArray());
                return "";
            }
            catch (Exception ex)
            {
                // Both success and an empty list return "", so only error text is non-empty.
                return ex.Message;
            }
        }
    }
}
