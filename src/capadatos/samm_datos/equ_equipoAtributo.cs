using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class equ_equipoAtributo : registro
    {
        public equ_equipoAtributo(int idUsuario) : base("equ_equipoAtributo", idUsuario) { }
        public equ_equipoAtributo(int id, int idUsuario) : base("equ_equipoAtributo", id, idUsuario) { }
        public string a_str_equipoAtributo { get { return f_str_valor("equipoAtributo"); } set { s_asignar("equipoAtributo", value); } }
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }
        public int a_int_id_documento_ot { get { return f_int_valor("id_documento.ot"); } set { s_asignar("id_documento.ot", value); } }
        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public int a_int_id_pruebaCheckList { get { return f_int_valor("id_pruebaCheckList"); } set { s_asignar("id_pruebaCheckList", value); } }
        public DateTime a_dat_fecha_ff { get { return f_dat_valor("fecha_ff"); } set { s_asignar("fecha_ff", value); } }

        public static DataTable f_dttequ_equipoAtributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("equ_equipoAtributo", where, orden, columnas);
        }
    }
}
