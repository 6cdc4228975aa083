using System;
using System.Data;
using System.Linq;
using capadatos.samm_datos;

namespace samm_logica
{
    /// <summary>The rules of maintenance contracts (cnt_contrato): the work orders made from their fixed visits.</summary>
    public partial class Contrato
    {
        /// <summary>
        /// A new work order (OT) for a fixed visit: of the contract's OT subtype (cnt_contrato.id_subtipoDocumento) and service type, for
        /// the contract's client and the visit's equipment (its branch and zone), dated on the visit, in state NUE. Null when it could not be made.
        /// </summary>
        public static doc_documento_ot f_OT_nuevaOT(cnt_visitaFija p_visita, int p_int_idUsuario, string p_str_uid, string p_str_eid, string p_str_eidOrigen, string p_str_eidVisita)
        {
            DataTable datos = tablas.f_dtt_ejecutarParametros("select c.id id_contrato, c.id_tercero, c.id_subtipoDocumento, c.id_tipoServicio, s.prefijo, "
                + "e.id id_equipo, e.id_sucursal, e.id_zona, e.ubicacion, e.telefonoContacto from cnt_contratoEquipo ce "
                + "join cnt_contrato c on c.id = ce.id_contrato join doc_subtipoDocumento s on s.id = c.id_subtipoDocumento "
                + "join equ_equipo e on e.id = ce.id_equipo where ce.id = @p0", p_visita.a_int_id_contratoEquipo);
            if (datos.Rows.Count == 0)
                return null;
            DataRow fila = datos.Rows[0];
            int subtipo = Convert.ToInt32(fila["id_subtipoDocumento"]);
            int numero = Documento.f_int_siguienteNumero(subtipo);
            var ot = new doc_documento_ot(p_int_idUsuario)
            {
                a_int_id_subtipoDocumento = subtipo,
                a_str_prefijo = fila["prefijo"].ToString(),
                a_int_documento_numero = numero,
                a_str_documento_codigo = fila["prefijo"] + "-" + numero,
                a_dat_fecha_fh = p_visita.a_dat_fecha_ff,
                a_int_id_estadoTipoDocumento = Documento.f_int_estadoDocumento("NUE", (int)samcore.enu_tipoDocumento.OT, p_str_eid),
                a_int_id_tercero_cliente = Convert.ToInt32(fila["id_tercero"]),
                a_int_id_equipo = Convert.ToInt32(fila["id_equipo"]),
                a_int_id_sucursal = Convert.ToInt32(fila["id_sucursal"]),
                a_int_id_zona = Convert.ToInt32(fila["id_zona"]),
                a_int_id_tipoServicio = Convert.ToInt32(fila["id_tipoServicio"]),
                a_int_id_contrato = Convert.ToInt32(fila["id_contrato"]),
                a_str_direccion = fila["ubicacion"].ToString(),
                a_str_telefono = fila["telefonoContacto"].ToString()
            };
            return ot.f_strInsertar(p_str_uid, string.IsNullOrEmpty(p_str_eidVisita) ? p_str_eid : p_str_eidVisita) == "" ? ot : null;
        }

        /// <summary>Plans the OT: its suggested date is the first of the fixed visits assigned to it.</summary>
        public void s_planearOT(int p_int_idOT)
        {
            tablas.f_lng_ejecutarNoConsulta("update doc_documento set fechaSugerida_fh = (select min(fecha_ff) from cnt_visitaFija where [id_documento.ot] = @p0) where id = @p0", p_int_idOT);
        }

        /// <summary>The OT's reason: preventive maintenance of the contract, with the dates of its visits.</summary>
        public void s_setMotivoServicio(doc_documento_ot p_ot)
        {
            DataTable visitas = tablas.f_dtt_ejecutarParametros("select v.fecha_ff, c.contrato from cnt_visitaFija v join cnt_contratoEquipo ce on ce.id = v.id_contratoEquipo "
                + "join cnt_contrato c on c.id = ce.id_contrato where v.[id_documento.ot] = @p0 order by v.fecha_ff", p_ot.a_int_id);
            if (visitas.Rows.Count == 0)
                return;
            p_ot.a_str_motivoServicio = "Mantenimiento preventivo contrato " + visitas.Rows[0]["contrato"] + ", visitas "
                + string.Join(", ", visitas.Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["fecha_ff"]).ToString("yyyy-MM-dd")));
            p_ot.f_strActualizar();
        }
    }
}
