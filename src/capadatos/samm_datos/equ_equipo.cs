/*
 * Maps one equipment row of equ_equipo to typed properties, each read and written through the base
 * registro's column helpers. These cover its parent, identity, catalogue entry, branch, third
 * party, zone, system, state, location, contact and hour-meter reading. A static query lists
 * equipment, and a second method inactivates one through a stored procedure.
 */
using System;
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>An equipment; id_equipo is its parent (0 for the main equipment of a branch).</summary>
    public class equ_equipo : registro
    {
        public equ_equipo(int idUsuario) : base("equ_equipo", idUsuario) { }
        public equ_equipo(int id, int idUsuario) : base("equ_equipo", id, idUsuario) { }

        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public string a_str_equipo { get { return f_str_valor("equipo"); } set { s_asignar("equipo", value); } }
        public string a_str_equipo_serial { get { return f_str_valor("equipo_serial"); } set { s_asignar("equipo_serial", value); } }
        public string a_str_equipo_codigo { get { return f_str_valor("equipo_codigo"); } set { s_asignar("equipo_codigo", value); } }
        public int a_int_id_catalogo_equipo { get { return f_int_valor("id_catalogo_equipo"); } set { s_asignar("id_catalogo_equipo", value); } }
        public int a_int_id_sucursal { get { return f_int_valor("id_sucursal"); } set { s_asignar("id_sucursal", value); } }
        public int a_int_id_tercero { get { return f_int_valor("id_tercero"); } set { s_asignar("id_tercero", value); } }
        public int a_int_id_zona { get { return f_int_valor("id_zona"); } set { s_asignar("id_zona", value); } }
        public int a_int_id_sistema { get { return f_int_valor("id_sistema"); } set { s_asignar("id_sistema", value); } }
        public int a_int_id_estadoEquipo { get { return f_int_valor("id_estadoEquipo"); } set { s_asignar("id_estadoEquipo", value); } }
        public string a_str_ubicacion { get { return f_str_valor("ubicacion"); } set { s_asignar("ubicacion", value); } }
        public string a_str_nombreContacto { get { return f_str_valor("nombreContacto"); } set { s_asignar("nombreContacto", value); } }
        public string a_str_telefonoContacto { get { return f_str_valor("telefonoContacto"); } set { s_asignar("telefonoContacto", value); } }
        /// <summary>
        /// The current hour-meter reading and the time it was taken are separate columns, so
        /// setting one leaves the other as it was; equ_trazabilidad entries keep their own
        /// horometro.
        /// </summary>
        public double a_dbl_horometroActual { get { return f_dbl_valor("horometroActual"); } set { s_asignar("horometroActual", value); } }
        public DateTime a_dat_ultimaLectura_fh { get { return f_dat_valor("ultimaLectura_fh"); } set { s_asignar("ultimaLectura_fh", value); } }

        public DateTime a_dat_fechaPuestaMarcha_fh { get { return f_dat_valor("fechaPuestaMarcha_fh"); } set { s_asignar("fechaPuestaMarcha_fh", value); } }

        /// <summary>
        /// where, orden and columnas go unchanged to tablas.f_dtt_consultar on equ_equipo.
        /// </summary>
        public static DataTable f_dttequ_equipos(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("equ_equipo", where, orden, columnas);
        }

        /// <summary>Inactivates the equipment and, for a main one, its components.</summary>
        public static DataTable f_dtt_inactivarEquipo(int idEquipo)
        {
            // The work is done by the stored procedure equ_equipo_inactivarEquipo through a MySQL
            // call statement. The returned table holds whatever rows that procedure selects, and
            // the id goes in as parameter @p0 rather than in the text.
            return tablas.f_dtt_ejecutarParametros("call equ_equipo_inactivarEquipo(@p0)", idEquipo);
        }
    }
}
