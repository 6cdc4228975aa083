using System;
using System.Data;

namespace capadatos.samm_datos
{
    /// <summary>A work order (OT): a row of doc_documento whose subtype is of tipoDocumento 2; read through view_doc_documento_ot.</summary>
    public class doc_documento_ot : registro
    {
        public doc_documento_ot(int idUsuario) : base("doc_documento", idUsuario) { }
        public doc_documento_ot(int id, int idUsuario) : base("doc_documento", id, idUsuario) { }

        public string a_str_documento_codigo { get { return f_str_valor("documento_codigo"); } set { s_asignar("documento_codigo", value); } }
        public string a_str_prefijo { get { return f_str_valor("prefijo"); } set { s_asignar("prefijo", value); } }
        public int a_int_documento_numero { get { return f_int_valor("documento_numero"); } set { s_asignar("documento_numero", value); } }
        public DateTime a_dat_fecha_fh { get { return f_dat_valor("fecha_fh"); } set { s_asignar("fecha_fh", value); } }
        public int a_int_id_subtipoDocumento { get { return f_int_valor("id_subtipoDocumento"); } set { s_asignar("id_subtipoDocumento", value); } }
        public int a_int_id_estadoTipoDocumento { get { return f_int_valor("id_estadoTipoDocumento"); } set { s_asignar("id_estadoTipoDocumento", value); } }
        public int a_int_id_prioridadDocumento { get { return f_int_valor("id_prioridadDocumento"); } set { s_asignar("id_prioridadDocumento", value); } }
        public int a_int_id_tercero_cliente { get { return f_int_valor("id_tercero_cliente"); } set { s_asignar("id_tercero_cliente", value); } }
        public int a_int_id_sucursal { get { return f_int_valor("id_sucursal"); } set { s_asignar("id_sucursal", value); } }
        public int a_int_id_equipo { get { return f_int_valor("id_equipo"); } set { s_asignar("id_equipo", value); } }
        public string a_str_telefono { get { return f_str_valor("telefono"); } set { s_asignar("telefono", value); } }
        public string a_str_direccion { get { return f_str_valor("direccion"); } set { s_asignar("direccion", value); } }
        public int a_int_id_departamentoSolicitud { get { return f_int_valor("id_departamentoSolicitud"); } set { s_asignar("id_departamentoSolicitud", value); } }
        public int a_int_id_tipoServicio { get { return f_int_valor("id_tipoServicio"); } set { s_asignar("id_tipoServicio", value); } }
        public string a_str_motivoServicio { get { return f_str_valor("motivoServicio"); } set { s_asignar("motivoServicio", value); } }
        public int a_int_id_zona { get { return f_int_valor("id_zona"); } set { s_asignar("id_zona", value); } }
        public int a_int_id_contrato { get { return f_int_valor("id_contrato"); } set { s_asignar("id_contrato", value); } }
        public int a_int_id_documento_origen { get { return f_int_valor("id_documento_origen"); } set { s_asignar("id_documento_origen", value); } }

        public int a_int_id_sistema { get { return f_int_valor("id_sistema"); } set { s_asignar("id_sistema", value); } }
        public string a_str_direccionUbicacion { get { return f_str_valor("direccionUbicacion"); } set { s_asignar("direccionUbicacion", value); } }
        public string a_str_contacto { get { return f_str_valor("contacto"); } set { s_asignar("contacto", value); } }
        public DateTime a_dat_fechaSugerida_fh { get { return f_dat_valor("fechaSugerida_fh"); } set { s_asignar("fechaSugerida_fh", value); } }
        public DateTime a_dat_fechaLimite_fh { get { return f_dat_valor("fechaLimite_fh"); } set { s_asignar("fechaLimite_fh", value); } }
        public string a_str_documento_ot { get { return f_str_valor("documento_ot"); } set { s_asignar("documento_ot", value); } }
        public static DataTable f_dttdoc_documento_otes(string where, string orden, string columnas, string codExec)
        {
            return tablas.f_dtt_consultar("doc_documento_ot", where, orden, columnas);
        }
    }
}
