/*
 * Maps one traceability entry of equ_trazabilidad to typed properties. An entry ties an equipment
 * to a document or technical report, with its hour-meter reading, equipment state, event, trace
 * type, third party, branch and date. There is no static query, so entries are built or loaded one
 * at a time.
 */
using System;

namespace capadatos.samm_datos
{
    public class equ_trazabilidad : registro
    {
        public equ_trazabilidad(int idUsuario) : base("equ_trazabilidad", idUsuario) { }
        public equ_trazabilidad(int id, int idUsuario) : base("equ_trazabilidad", id, idUsuario) { }

        public int a_int_id_documento { get { return f_int_valor("id_documento"); } set { s_asignar("id_documento", value); } }
        public int a_int_id_reporteTecnico { get { return f_int_valor("id_reporteTecnico"); } set { s_asignar("id_reporteTecnico", value); } }
        /// <summary>
        /// The hour-meter value is stored on the entry itself, apart from equ_equipo's
        /// horometroActual, so both must be written for them to agree.
        /// </summary>
        public double a_dbl_horometro { get { return f_dbl_valor("horometro"); } set { s_asignar("horometro", value); } }
        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public int a_int_id_estadoEquipo { get { return f_int_valor("id_estadoEquipo"); } set { s_asignar("id_estadoEquipo", value); } }
        public int a_int_id_evento { get { return f_int_valor("id_evento"); } set { s_asignar("id_evento", value); } }
        public int a_int_id_tipoTrazabilidad { get { return f_int_valor("id_tipoTrazabilidad"); } set { s_asignar("id_tipoTrazabilidad", value); } }
        public int a_int_id_tercero { get { return f_int_valor("id_tercero"); } set { s_asignar("id_tercero", value); } }
        public int a_int_id_sucursal { get { return f_int_valor("id_sucursal"); } set { s_asignar("id_sucursal", value); } }
        public DateTime a_dat_fecha_ff { get { return f_dat_valor("fecha_ff"); } set { s_asignar("fecha_ff", value); } }
    }
}
