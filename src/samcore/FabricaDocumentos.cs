using System.Data;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>The documents' services, each for the caller (idUsuario, eid, uid) it is made for.</summary>
    public static class FabricaDocumentos
    {
        public static DocumentoServicio obtenerSolicitud(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static DocumentoServicio obtenerOrdenTrabajo(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static DocumentoServicio obtenerCotizacion2(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static DocumentoServicio obtenerEntrada(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static DocumentoServicio obtenerDocumentoSalida(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static DocumentoServicio obtenerDocumentoGasto(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static DocumentoServicio obtenerAlquiler(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static IDocumentoCotizable obtenerCotizacion(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
        public static IDocumentoServicio obtenerDocumentoServicio(int idUsuario, string eid, string uid) { return new DocumentoServicio(idUsuario, eid, uid); }
    }

    public interface IDocumentoServicio
    {
        /// <summary>The documents of a subtype in a state (codes), with their items: tables doc_documento and doc_itemDocumento.</summary>
        DataSet f_dts_documentosAEnviar(string p_str_subtipo, string p_str_estado);
        /// <summary>The docSAMM of the one document with that code; "" when none or several have it.</summary>
        string f_str_buscarDocumentoXcod(string p_str_codigo);
        /// <summary>Moves the document (docSAMM parts) to the state of that code; "" when done, else the error.</summary>
        string f_str_cambiarEstadoDocumento(string p_str_tipo, string p_str_subtipo, string p_str_numero, string p_str_mensaje, string p_str_codigoEstado, string p_str_documentoCodigo, string p_str_motivoEstadoCodigo, DataTable p_dtt_email);
        /// <summary>The id of the document of those docSAMM parts; "" when found, else the error.</summary>
        string f_str_buscarDocumento(out int p_int_idDocumento, string p_str_tipo, string p_str_subtipo, string p_str_numero);
        /// <summary>The fields (attributes) of a subtype's documents.</summary>
        JObject f_job_listarCamposXSubtipo(int p_int_subtipo);
        /// <summary>The state the OT moves to for the activities done ([{id, orden}]); 0 when none.</summary>
        int f_int_obtenerIdEstadoDocumentoXOrdenUltimoCatalogo(int p_int_idOT, string p_str_actividades);
        /// <summary>The documents whose current state puts them up for an integration point (syn_puntoIntegracion_estadoTipoDocumento
        /// with idRolEstado 0; 1 and 2 are the states after a good or failed send).</summary>
        System.Collections.Generic.List<Modelos.Documentos.DocumentosASincronizar> f_objV_obtenerDocumentosASincronizar();
    }

    public interface IDocumentoCotizable
    {
        /// <summary>The quote's fields shown by the API; empty when there is no such quote.</summary>
        JObject f_job_obtenerDocumento_CamposMostrarApi(string p_str_id);
        /// <summary>The quote's attributes under doc_documentoAtributo.</summary>
        JObject f_job_atributosCotizacion(string p_str_id);
    }
}
