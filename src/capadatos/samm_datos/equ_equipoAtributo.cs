using System;
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A value of an attribute of an equipment: the inventory ([id_documento.ot] = 0, id_reporteTecnico = 0)
    /// or a work order's copy.</summary>
    public class equ_equipoAtributo : registro
    {
        public equ_equipoAtributo(int idUsuario) : base("equ_equipoAtributo", idUsuario) { }
        public equ_equipoAtributo(int id, int idUsuario) : base("equ_equipoAtributo", id, idUsuario) { }

        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public int a_int_id_atributo { get { return f_int_valor("id_atributo"); } set { s_asignar("id_atributo", value); } }
        public string a_str_equipoAtributo { get { return f_str_valor("equipoAtributo"); } set { s_asignar("equipoAtributo", value); } }
        public int a_int_id_opcionAtributo { get { return f_int_valor("id_opcionAtributo"); } set { s_asignar("id_opcionAtributo", value); } }
        public int a_int_id_pruebaCheckList { get { return f_int_valor("id_pruebaCheckList"); } set { s_asignar("id_pruebaCheckList", value); } }
        public int a_int_id_reporteTecnico { get { return f_int_valor("id_reporteTecnico"); } set { s_asignar("id_reporteTecnico", value); } }
        public int a_int_id_documento_ot { get { return f_int_valor("id_documento.ot"); } set { s_asignar("id_documento.ot", value); } }
        public DateTime a_dat_fecha_ff { get { return f_dat_valor("fecha_ff"); } set { s_asignar("fecha_ff", value); } }

        public static DataTable f_dttequ_equipoAtributos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("equ_equipoAtributo", where, orden, columnas);
        }

        /// <summary>The checklist attributes of an equipment for the asset survey, ordered by section and (cpt) by
        /// component: id_atributo, id_equipo, equ_equipo_equipo, familia, id_familia, cat_atributo_id_seccionAtributo,
        /// seccion, seccion_codigo.</summary>
        public static DataTable f_dtt_equipoAtributoLevantamientoActivos(int idEquipo, int idCheckList, string codSeccion, string eid, int idSucursal)
        {
            return tablas.f_dtt_ejecutarParametros("call equ_equipoAtributo_levantamientoActivos(@p0, @p1, @p2, @p3, @p4)", idEquipo, idCheckList, codSeccion, eid, idSucursal);
        }

        /// <summary>Keeps for a work order a copy of the inventory values of the equipments (ids comma separated).</summary>
        public static DataTable f_dtt_generarHistoriaEquipoAtributo(string idsEquipos, int idOT, int idReporteTecnico, int idUsuario)
        {
            return tablas.f_dtt_ejecutarParametros("call equ_equipoAtributo_generarHistoria(@p0, @p1, @p2, @p3)", idsEquipos, idOT, idReporteTecnico, idUsuario);
        }
    }
}
