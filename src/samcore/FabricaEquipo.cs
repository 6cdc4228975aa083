using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    public interface IEquipo
    {
        DataTable f_dta_ConsultarEquipo(string p_str_filtro, string p_str_orden, string p_str_campos, string p_str_eid);
        DataTable f_dtt_ConsultarInfoBasicaEquipo(int p_int_idEquipo);
        DataTable f_dtt_datosComponentesEquipo(int p_int_idEquipo);
        DataTable f_dtt_planesMttoEquipo(int p_int_idEquipo);
        DataTable f_dtt_serviciosEquipo(int p_int_idEquipo);
        DataTable f_dtt_InactivarEquipo(int p_int_idEquipo);
    }

    public static partial class FabricaEquipo
    {
        public static IEquipo f_str_CrearEquipo(int p_int_idUsuario, string p_str_eid)
        {
            return new Equipo(p_int_idUsuario, p_str_eid);
        }
    }

    /// <summary>The equipment (equ_equipo) and what hangs from it: components, maintenance plans and work orders.</summary>
    public partial class Equipo : IEquipo
    {
        private readonly int m_int_idUsuario;
        private readonly string m_str_eid;

        public Equipo(int p_int_idUsuario, string p_str_eid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
        }

        public DataTable f_dta_ConsultarEquipo(string p_str_filtro, string p_str_orden, string p_str_campos, string p_str_eid)
        {
            return tablas.f_dtt_consultar("equ_equipo", p_str_filtro, p_str_orden, p_str_campos);
        }

        public DataTable f_dtt_ConsultarInfoBasicaEquipo(int p_int_idEquipo)
        {
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, equipo, equipo_codigo, equipo_serial, ter_tercero_tercero tercero, ter_sucursal_sucursal sucursal, "
                + "ubicacion, nombreContacto, telefonoContacto, equ_estadoEquipo_estadoEquipo estado from view_equ_equipo where id = @p0", p_int_idEquipo);
            datos.TableName = "infoBasica";
            return datos;
        }

        public DataTable f_dtt_datosComponentesEquipo(int p_int_idEquipo)
        {
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, equipo, equipo_codigo, equipo_serial, equ_estadoEquipo_estadoEquipo estado from view_equ_equipo "
                + "where id_equipo = @p0 and active = 1 order by equipo", p_int_idEquipo);
            datos.TableName = "componentes";
            return datos;
        }

        public DataTable f_dtt_planesMttoEquipo(int p_int_idEquipo)
        {
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, planMantenimiento, frecuenciaDias, ultimaEjecucion_fh from equ_planMantenimiento "
                + "where id_equipo = @p0 and active = 1 order by planMantenimiento", p_int_idEquipo);
            datos.TableName = "planesMtto";
            return datos;
        }

        public DataTable f_dtt_serviciosEquipo(int p_int_idEquipo)
        {
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, documento_codigo, fecha_fh, gen_tipoServicio_tipoServicio tipoServicio, "
                + "doc_estadoTipoDocumento_estadoTipoDocumento estado, motivoServicio from view_doc_documento_ot where id_equipo = @p0 order by fecha_fh desc", p_int_idEquipo);
            datos.TableName = "servicios";
            return datos;
        }

        /// <summary>Marks the equipment inactive and returns its row (id, active).</summary>
        public DataTable f_dtt_InactivarEquipo(int p_int_idEquipo)
        {
            tablas.f_lng_ejecutarNoConsulta("update equ_equipo set active = 0 where id = @p0", p_int_idEquipo);
            DataTable datos = tablas.f_dtt_ejecutarParametros("select id, active from equ_equipo where id = @p0", p_int_idEquipo);
            datos.TableName = "equipo";
            return datos;
        }
    }
}
