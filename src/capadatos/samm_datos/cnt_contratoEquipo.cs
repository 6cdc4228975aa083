/*
 * Maps a cnt_contratoEquipo row that ties a contract to an equipment and a catalogue entry. It
 * holds period type, period length, working-day and day strings, a strategy number and a value,
 * each read and written by column name through the registro base. A static query passes where,
 * order and columns to tablas.f_dtt_consultar.
 */
using System;
using System.Data;

namespace capadatos.samm_datos
{
    public class cnt_contratoEquipo : registro
    {
        public cnt_contratoEquipo(int idUsuario) : base("cnt_contratoEquipo", idUsuario) { }
        public cnt_contratoEquipo(int id, int idUsuario) : base("cnt_contratoEquipo", id, idUsuario) { }

        public int a_int_id_contrato { get { return f_int_valor("id_contrato"); } set { s_asignar("id_contrato", value); } }
        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public int a_int_id_catalogo { get { return f_int_valor("id_catalogo"); } set { s_asignar("id_catalogo", value); } }
        public string a_str_tipoPeriodo { get { return f_str_valor("tipoPeriodo"); } set { s_asignar("tipoPeriodo", value); } }
        /// <summary>
        /// periodo is a double while tipoPeriodo, diaHabil and dia are strings, so callers must
        /// convert between them themselves.
        /// </summary>
        public double a_dbl_periodo { get { return f_dbl_valor("periodo"); } set { s_asignar("periodo", value); } }
        public string a_str_diaHabil { get { return f_str_valor("diaHabil"); } set { s_asignar("diaHabil", value); } }
        public string a_str_dia { get { return f_str_valor("dia"); } set { s_asignar("dia", value); } }
        public int a_int_estrategia { get { return f_int_valor("estrategia"); } set { s_asignar("estrategia", value); } }
        public decimal a_dec_valor { get { return f_dec_valor("valor"); } set { s_asignar("valor", value); } }

        public static DataTable f_dttcnt_contratoEquipos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("cnt_contratoEquipo", where, orden, columnas);
        }
    }
}
