using System;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using samcore;

namespace samm_logica
{
    /// <summary>The documents a maintenance contract gives rise to: the OT of a fixed visit and the service request that groups OTs.</summary>
    public class Contrato
    {
        public Contrato() { }

        /// <summary>-1 when an OT can be created for the visit; else the OT it already has, or 0 when its contract is inactive or has no OT subtype.</summary>
        public static int f_bol_validarCrear_OT(cnt_visitaFija p_cnt_visita)
        {
            if (p_cnt_visita.a_int_id_documento_ot > 0)
                return p_cnt_visita.a_int_id_documento_ot;
            DataTable contrato = tablas.f_dtt_ejecutarParametros("select c.active, c.id_subtipoDocumento from cnt_contratoEquipo ce join cnt_contrato c on c.id = ce.id_contrato where ce.id = @p0",
                p_cnt_visita.a_int_id_contratoEquipo);
            if (contrato.Rows.Count == 0 || !Convert.ToBoolean(contrato.Rows[0]["active"]) || Convert.ToInt32(contrato.Rows[0]["id_subtipoDocumento"]) <= 0)
                return 0;
            return -1;
        }

        /// <summary>Creates the OT of a visit with the contract's OT subtype and the equipment's data; null when it could not.</summary>
        public static doc_documento_ot f_OT_nuevaOT(cnt_visitaFija p_cnt_visita, int p_int_idUsuario, string p_str_uid, string p_str_eid, string p_str_eid2, string p_str_eidVisita)
        {
            var contratoEquipo = new cnt_contratoEquipo(p_cnt_visita.a_int_id_contratoEquipo, p_int_idUsuario);
            var contrato = new cnt_contrato(contratoEquipo.a_int_id_contrato, p_int_idUsuario);
            var ot = new doc_documento_ot(p_int_idUsuario);
            if (!f_bol_llenarDocumento(ot, enu_tipoDocumento.OT, contrato.a_int_id_subtipoDocumento, p_cnt_visita, contratoEquipo))
                return null;
            ot.a_str_documento_ot = "Visita del contrato " + contrato.a_str_contrato;
            return ot.f_strInsertar(p_str_uid, p_str_eid) == "" ? new doc_documento_ot(ot.a_int_id, p_int_idUsuario) : null;
        }

        /// <summary>Creates a service request of the subtype given for the visit's equipment.</summary>
        public static doc_documento_solicitud f_SOL_nuevaSOL(cnt_visitaFija p_cnt_visita, int p_int_idUsuario, int p_int_idSubtipo, string p_str_uid, string p_str_eid, string p_str_eid2, string p_str_eid3)
        {
            var contratoEquipo = new cnt_contratoEquipo(p_cnt_visita.a_int_id_contratoEquipo, p_int_idUsuario);
            var solicitud = new doc_documento_solicitud(p_int_idUsuario);
            if (!f_bol_llenarDocumento(solicitud, enu_tipoDocumento.SOLICITUD, p_int_idSubtipo, p_cnt_visita, contratoEquipo))
                throw new ApplicationException("error|No existe el subtipo de solicitud " + p_int_idSubtipo);
            string error = solicitud.f_strInsertar(p_str_uid, p_str_eid);
            if (error != "")
                throw new ApplicationException("error|" + error);
            return new doc_documento_solicitud(solicitud.a_int_id, p_int_idUsuario);
        }

        /// <summary>The planning of an OT done by the database (procedure cnt_planearOT): the items of its visits.</summary>
        public void s_planearOT(int p_int_idOT)
        {
            tablas.f_dtt_ejecutarParametros("call cnt_planearOT(@p0)", p_int_idOT);
        }

        /// <summary>The reason of the OT: the contract and the dates of the visits it covers.</summary>
        public void s_setMotivoServicio(doc_documento_ot p_doc_ot)
        {
            DataTable visitas = tablas.f_dtt_ejecutarParametros("select c.contrato, v.fecha_ff from cnt_visitaFija v join cnt_contratoEquipo ce on ce.id = v.id_contratoEquipo "
                + "join cnt_contrato c on c.id = ce.id_contrato where v.[id_documento.ot] = @p0 and v.active = 1 order by v.fecha_ff", p_doc_ot.a_int_id);
            if (visitas.Rows.Count == 0)
                return;
            p_doc_ot.a_str_motivoServicio = "Mantenimiento preventivo del contrato " + visitas.Rows[0]["contrato"] + ", visitas: "
                + string.Join(", ", visitas.Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["fecha_ff"]).ToString("yyyy-MM-dd")));
            p_doc_ot.f_strActualizar();
        }

        /// <summary>Type, subtype, prefix, first state, dates and the equipment's data of a new document.</summary>
        private static bool f_bol_llenarDocumento(doc_documento p_doc, enu_tipoDocumento p_enu_tipo, int p_int_idSubtipo, cnt_visitaFija p_cnt_visita, cnt_contratoEquipo p_cnt_contratoEquipo)
        {
            DataTable subtipo = tablas.f_dtt_ejecutarParametros("select prefijo from doc_subtipoDocumento where id = @p0 and id_tipoDocumento = @p1", p_int_idSubtipo, (int)p_enu_tipo);
            if (subtipo.Rows.Count == 0)
                return false;
            DataTable estado = tablas.f_dtt_ejecutarParametros("select id from doc_estadoTipoDocumento where id_tipoDocumento = @p0 and active = 1 order by orden, id limit 1", (int)p_enu_tipo);
            var equipo = new equ_equipo(p_cnt_contratoEquipo.a_int_id_equipo, -1);
            p_doc.a_int_id_subtipoDocumento = p_int_idSubtipo;
            p_doc.a_str_prefijo = subtipo.Rows[0]["prefijo"].ToString();
            p_doc.a_int_id_estadoTipoDocumento = estado.Rows.Count == 0 ? 0 : Convert.ToInt32(estado.Rows[0][0]);
            p_doc.a_dat_fecha_fh = p_cnt_visita.a_dat_fecha_ff;
            p_doc.a_dat_fechaSugerida_fh = p_cnt_visita.a_dat_fecha_ff;
            p_doc.a_int_id_equipo = equipo.a_int_id;
            p_doc.a_int_id_sucursal = equipo.a_int_id_sucursal;
            p_doc.a_int_id_tercero_cliente = equipo.a_int_id_tercero;
            p_doc.a_int_id_zona = equipo.a_int_id_zona;
            p_doc.a_int_id_sistema = equipo.a_int_id_sistema;
            p_doc.a_str_direccionUbicacion = equipo.a_str_ubicacion;
            p_doc.a_str_contacto = equipo.a_str_nombreContacto;
            p_doc.a_str_telefono = equipo.a_str_telefonoContacto;
            return true;
        }
    }
}
