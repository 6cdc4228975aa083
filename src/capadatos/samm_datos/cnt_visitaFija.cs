using System;
using System.Data;
using System.Linq;

namespace capadatos.samm_datos
{
    /// <summary>A fixed visit of an equipment of a contract (cnt_contratoEquipo); [id_documento.ot] is the work order made for it (0 = none yet).</summary>
    public class cnt_visitaFija : registro
    {
        public cnt_visitaFija(int idUsuario) : base("cnt_visitaFija", idUsuario) { }
        public cnt_visitaFija(int id, int idUsuario) : base("cnt_visitaFija", id, idUsuario) { }

        public int a_int_id_contratoEquipo { get { return f_int_valor("id_contratoEquipo"); } set { s_asignar("id_contratoEquipo", value); } }
        public DateTime a_dat_fecha_ff { get { return f_dat_valor("fecha_ff"); } set { s_asignar("fecha_ff", value); } }
        public int a_int_id_documento_ot { get { return f_int_valor("id_documento.ot"); } set { s_asignar("id_documento.ot", value); } }

        public string f_str_getEid() { return f_str_valor("eid"); }

        public static DataTable f_dttcnt_visitaFijas(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cnt_visitaFija", where, orden, columnas);
        }

        /// <summary>Sets the work order of the visits of those ids ("1,2,3"). "" when it worked, else the error text.</summary>
        public static string f_str_asignarOTVisitasFijas(int p_int_idOT, string p_str_idsVisitas, int p_int_idUsuario)
        {
            try
            {
                foreach (int id in p_str_idsVisitas.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => int.Parse(v.Trim())))
                    tablas.f_lng_ejecutarNoConsulta("update cnt_visitaFija set [id_documento.ot] = @p0, id_usuario_modifico = @p1 where id = @p2", p_int_idOT, p_int_idUsuario, id);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
