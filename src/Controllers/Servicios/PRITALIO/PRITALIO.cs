/*
 * Turns call records into solicitud documents. The request JSON holds an array "llamada", and each
 * record is matched by its "id" against existing solicitudes with prefix SOL. If a match exists
 * and "fin" is present, the call duration in minutes is stored in the PT_DURACION attribute. If a
 * match exists without "fin", its id is simply reported. Otherwise a new solicitud is created: the
 * tercero is found by nit (falling back to PIVOT), the sucursal by phone, and the department by
 * extension (falling back to VERIFICA), with ALTA priority and NUE state. Lookup tables are cached
 * in locals through ref helpers, so each is queried at most once per request. Each record's
 * outcome goes into "llamadas" in the response.
 */
using capadatos.samm_datos;
using Controllers.Miscelanea;
using Newtonsoft.Json.Linq;
using samcore;
using samm_logica;
using System;
using System.Data;
using System.Data.Common;

namespace Controllers.Servicios.PRITALIO
{
    public class PRITALIO: IPRITALIO
    {
        #region atributos
        private IMiscelaneaWS a_miscelanea;
        #endregion

        #region propiedades
        /// <summary>
        /// The eid is used for every lookup and the uid for inserts. They are public and settable,
        /// so they can change after construction.
        /// </summary>
        public Int32 m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        #endregion

        #region constructores
        public PRITALIO( Int32 p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;

            a_miscelanea = new MiscelaneaWS();
        }
        #endregion

        #region interfaz objeto
        public string f_str_crearSolicitudLlamada(string p_str_request)
        {
            // Collects one result object per call record, in input order.
            JArray t_arr_respuesta = new JArray();
            // Invalid JSON throws out of this method, and the controller turns it into an error
            // response.
            JObject t_job_llamadas = JObject.Parse(p_str_request);
            int t_int_idSucursal = 0;
            string t_str_prefijo = "SOL";
            string t_str_respuesta, t_str_telefono, t_str_direccion, t_str_contacto;
            // Tables left null here are filled on first use by the helper methods through ref and
            // then reused for later records.
            DataTable t_dtt_tercero, t_dtt_sucursal, t_dtt_departamento = null, t_dtt_atributo = null;
            DataTable t_dtt_terceroDefecto = null, t_dtt_departamentoXDefecto = null, t_dtt_prioridad = null, t_dtt_estadoTipoDocumento = null;
            // The SOL subtype id is read once. If no subtype has that prefix, Rows[0] throws
            // before any record is processed and the whole request fails.
            int t_int_idTipoDocSolicitud = Int32.Parse(doc_subtipoDocumento.f_dttdoc_subtipoDocumentos($"prefijo = '{t_str_prefijo}'", "", "top 1 id, subtipoDocumento", m_str_eid).Rows[0]["id"].ToString());
            doc_documento_solicitud objSolicitud = null;

            // A missing "llamada" key throws before the loop. Each array item must be a JSON
            // object.
            foreach (JObject element in JArray.Parse(t_job_llamadas["llamada"].ToString()))
            {
                t_str_respuesta = "";
                try
                {
                    // A match means the solicitud already exists. If "fin" is absent, the existing
                    // solicitud is reported unchanged, so a repeated call id never creates a
                    // second solicitud.
                    DataTable t_dtt_solicituRegistrada = doc_documento.f_dttdoc_documentos($"documento_codigo = '{f_str_escaparValor(element["id"].ToString())}' and id_subtipoDocumento = {t_int_idTipoDocSolicitud}", "", "id, documento_codigo, fecha_fh", m_str_eid);
                    
                    //Si ya existe la llamada como registro en la bd, actualiza el atributo.
                    if (t_dtt_solicituRegistrada.Rows.Count > 0 && element["fin"] != null)
                    {
                        // A "fin" that cannot be parsed raises "error|Fecha fin invalida" for this
                        // record only.
                        if (DateTime.TryParse(element["fin"].ToString(), out DateTime t_dat_fechaFin))
                        {
                            objSolicitud = new doc_documento_solicitud(Int32.Parse(t_dtt_solicituRegistrada.Rows[0]["id"].ToString()), m_int_idUsuario);
                            // The duration is fin minus the stored fecha_fh. For example, 10:00 to
                            // 10:07:30 gives TotalMinutes 7.5, which is stored as text in the
                            // current culture's number format.
                            TimeSpan t_tp_tiempoMinutos = t_dat_fechaFin - DateTime.Parse(t_dtt_solicituRegistrada.Rows[0]["fecha_fh"].ToString());
                            DataTable t_dtt_atributoCrear = doc_documentoAtributo.f_dttdoc_documentoAtributos("id_documento = " + objSolicitud.a_int_id.ToString()
                                                                                                               + " and id_atributo = " + f_int_obtenerAtributo(ref t_dtt_atributo).ToString()
                                                                                                               + " and active = 1", "", "", this.m_str_eid);
                            // An active attribute row is updated, so a later end event overwrites
                            // the earlier duration. Without one, a new row is inserted.
                            if (t_dtt_atributoCrear.Rows.Count > 0)
                            {
                                t_str_respuesta = new doc_documentoAtributo(Int32.Parse(t_dtt_atributoCrear.Rows[0]["id"].ToString()), m_int_idUsuario) { a_str_documentoAtributo = t_tp_tiempoMinutos.TotalMinutes.ToString() }
                                                                                      .f_strActualizar();
                            } 
                            else
                            {
                                t_str_respuesta = new doc_documentoAtributo(m_int_idUsuario) { a_int_id_atributo = Int32.Parse(t_dtt_atributo.Rows[0]["id"].ToString())
                                                                                             , a_int_id_documento = objSolicitud.a_int_id
                                                                                             , a_str_documentoAtributo = t_tp_tiempoMinutos.TotalMinutes.ToString()}
                                                                                .f_strInsertar(m_str_uid, m_str_eid);
                            }

                            // An update or insert reply that is not empty is turned into this
                            // record's error entry through the catch.
                            if (t_str_respuesta != "")
                                throw new ApplicationException(t_str_respuesta);                            

                        } else
                            throw new ApplicationException("error|Fecha fin invalida");
                    }
                    else if (t_dtt_solicituRegistrada.Rows.Count > 0)
                        objSolicitud = new doc_documento_solicitud(Int32.Parse(t_dtt_solicituRegistrada.Rows[0]["id"].ToString()), m_int_idUsuario);
                    //Caso contrario crear la solicitud e inserta los atributos necesarios.
                    else
                    {
                        //Definir tercero
                        t_dtt_tercero = ter_tercero.f_dttter_terceros($"tercero_nit = '{ f_str_escaparValor(element["nit"].ToString())}'", "", "id, tercero_nit, telefono, direccion, contacto", m_str_eid);
                        //Definir por defecto si no logra encontrar el tercero enviado.
                        if (t_dtt_tercero.Rows.Count == 0)
                        {
                            // The PIVOT tercero is loaded once and reused. If it does not exist
                            // either, Rows[0] throws below and the record gets an error entry.
                            f_definirTerceroXDefecto(ref t_dtt_terceroDefecto);
                            t_dtt_tercero = t_dtt_terceroDefecto;
                        }

                        //se define el telefono
                        t_str_telefono = element["origen"] != null && element["origen"].ToString() != "" ? element["origen"].ToString() : String.Empty;
                        //Definir sucursal
                        t_dtt_sucursal = ter_sucursal.f_dttter_sucursales($"id_tercero = { t_dtt_tercero.Rows[0]["id"].ToString()} and telefono = '{ f_str_escaparValor(t_str_telefono)}'", "", "id, sucursal, telefono, Direccion, contacto", m_str_eid);
                        //Si existe la sucursal para este tercero se define la informacion de este.
                        if (t_dtt_sucursal.Rows.Count > 0)
                        {
                            // The sucursal is matched on both the tercero and the phone. When no
                            // phone was sent, the tercero's phone is the usual fallback. Address
                            // and contact prefer the sucursal's values when they are non-empty and
                            // otherwise take the tercero's.
                            t_int_idSucursal =  Int32.Parse(t_dtt_sucursal.Rows[0]["id"].ToString());
                            //Si no se envio el teléfono y la sucursal tiene, se asigna el de la sucursal.
                            if (t_str_telefono == String.Empty && t_dtt_sucursal.Rows[0]["telefono"].ToString() != "")
                            { t_str_telefono = t_dtt_sucursal.Rows[0]["telefono"].ToString(); } 
                            //Si no se envio el teléfono y la sucursal no tiene, se asigna el que tenga el tercero
                            else if(t_str_telefono == String.Empty)
                            { t_str_telefono = t_dtt_tercero.Rows[0]["telefono"].ToString(); }
                            //se define la direccion
                            t_str_direccion = t_dtt_sucursal.Rows[0]["Direccion"].ToString() != "" ? t_dtt_sucursal.Rows[0]["Direccion"].ToString() : t_dtt_tercero.Rows[0]["direccion"].ToString();
                            //se define el contacto
                            t_str_contacto = t_dtt_sucursal.Rows[0]["contacto"].ToString() != "" ? t_dtt_sucursal.Rows[0]["contacto"].ToString() : t_dtt_tercero.Rows[0]["contacto"].ToString();
                        }
                        //Si la sucursal no se encuentra definida al tercero
                        else
                        {
                            // With no matching sucursal, the solicitud is stored with sucursal 0
                            // and phone, address and contact all come from the tercero.
                            t_int_idSucursal = 0;
                            //se define el telefono
                            if (t_str_telefono == String.Empty)
                            { t_str_telefono = t_dtt_tercero.Rows[0]["telefono"].ToString(); }                            
                            t_str_direccion = t_dtt_tercero.Rows[0]["direccion"].ToString();
                            t_str_contacto = t_dtt_tercero.Rows[0]["contacto"].ToString();
                        }

                        //Definir departamento.
                        //Consultar si mandaron el departamento para esa solicitud.
                        DataTable t_dtt_departamentoSolicitud = ort_departamentoSolicitud.f_dttort_departamentoSolicitudes($"departamentoSolicitud_codigo = '{f_str_escaparValor(element["extension"].ToString())}'", "", "id, departamentoSolicitud", m_str_eid);
                        // A record missing "extension", "nit", "inicio" or "id" fails in a
                        // ToString or Parse call and ends up in the catch as an error entry. An
                        // unknown extension falls back to the cached VERIFICA department.
                        int t_int_idDepartamento = t_dtt_departamentoSolicitud.Rows.Count > 0 ? Int32.Parse(t_dtt_departamentoSolicitud.Rows[0]["id"].ToString()) : f_int_obtenerDepartamentoXDefecto(ref t_dtt_departamento);
                        //Crear solicitud.
                        objSolicitud = new doc_documento_solicitud(m_int_idUsuario)
                        { a_dat_fecha_fh = DateTime.Parse(element["inicio"].ToString())
                        , a_int_id_subtipoDocumento = t_int_idTipoDocSolicitud
                        , a_int_id_prioridadDocumento = f_int_obtenerPrioridad(ref t_dtt_prioridad)
                        , a_int_id_tercero_cliente = Int32.Parse(t_dtt_tercero.Rows[0]["id"].ToString())
                        , a_int_id_sucursal = t_int_idSucursal
                        , a_int_id_equipo = 0
                        , a_str_telefono = t_str_telefono
                        , a_str_direccion = t_str_direccion
                        , a_str_documento_codigo = element["id"].ToString()
                        , a_int_id_departamentoSolicitud = t_int_idDepartamento
                        , a_str_prefijo = t_str_prefijo
                        , a_int_id_estadoTipoDocumento = f_int_obtenerEstadoTipoDocumento(ref t_dtt_estadoTipoDocumento)
                        , a_str_solicitante = t_str_contacto
                        };

                        // The insert reply is empty on success. Anything else is thrown so the
                        // catch records it.
                        t_str_respuesta = objSolicitud.f_strInsertar(m_str_uid, m_str_eid);

                        if (t_str_respuesta != "")
                            throw new ApplicationException(t_str_respuesta);
                    }

                    // A success entry pairs the call id with the solicitud id.
                    t_arr_respuesta.Add(a_miscelanea.f_job_armarRespuesta(element["id"].ToString(), "ok|", objSolicitud.a_int_id));
                } catch (Exception t_exception)
                {
                    // Only this record fails, with id 0 and the exception message. Later records
                    // are still processed.
                    t_arr_respuesta.Add(a_miscelanea.f_job_armarRespuesta(element["id"].ToString(), t_exception.Message, 0));
                }

            }

            // The overall status is always "ok|". Individual outcomes are read from the "llamadas"
            // array.
            JObject job_r = a_miscelanea.f_job_armarRespuesta(null, "ok|", 0);
            job_r.Add("llamadas", t_arr_respuesta);

            return job_r.ToString();
        }
        #endregion

        #region puente funciones locales
        /// <summary>
        /// Loads the id of the NUE state for the solicitud document type on first call and caches
        /// it in the caller's table. If no such state exists, Rows[0] throws.
        /// </summary>
        private int f_int_obtenerEstadoTipoDocumento(ref DataTable p_dtt_estadoTipoDocumento)
        {
            if (p_dtt_estadoTipoDocumento == null)
            {
                //1 es tipo documento Solicitud
                p_dtt_estadoTipoDocumento = doc_estadoTipoDocumento.f_dttdoc_estadoTipoDocumentos("id_tipoDocumento = "+(int)enu_tipoDocumento.SOLICITUD + " and estadoTipoDocumento_codigo = 'NUE'","", "id", m_str_eid);
            }

            return Int32.Parse(p_dtt_estadoTipoDocumento.Rows[0]["id"].ToString());
        }

        /// <summary>
        /// Loads the ALTA priority for solicitudes once and reuses it. The table must hold at least
        /// one row.
        /// </summary>
        private int f_int_obtenerPrioridad(ref DataTable p_dtt_prioridad)
        {
            if(p_dtt_prioridad == null)
            {
                p_dtt_prioridad = doc_prioridadDocumento.f_dttdoc_prioridadDocumentos("id_tipoDocumento = " + (int)enu_tipoDocumento.SOLICITUD + " and prioridadDocumento_codigo = 'ALTA'", "", "id, prioridadDocumento", m_str_eid);
            }

            return Int32.Parse(p_dtt_prioridad.Rows[0]["id"].ToString());
        }

        /// <summary>
        /// Fills the caller's table with the PIVOT tercero only when it is still null. The caller
        /// reads the id from that table itself.
        /// </summary>
        private void f_definirTerceroXDefecto(ref DataTable p_dtt_terceroXDefecto)
        {
            if (p_dtt_terceroXDefecto == null)
            {
                p_dtt_terceroXDefecto = ter_tercero.f_dttter_terceros("tercero_nit = 'PIVOT'", "", "id, tercero_nit, telefono, direccion, contacto", m_str_eid);
            }            
        }

        /// <summary>
        /// Returns the VERIFICA department id, queried at most once for each table the caller
        /// passes in.
        /// </summary>
        private int f_int_obtenerDepartamentoXDefecto(ref DataTable p_dtt_departamentoSOL)
        {
            if(p_dtt_departamentoSOL == null)
            {
                p_dtt_departamentoSOL = ort_departamentoSolicitud.f_dttort_departamentoSolicitudes("departamentoSolicitud_codigo = 'VERIFICA'", "", "id, departamentoSolicitud", m_str_eid);
            }

            return Int32.Parse(p_dtt_departamentoSOL.Rows[0]["id"].ToString());
        }

        private int f_int_obtenerAtributo(ref DataTable p_dtt_atributo)
        {
            if(p_dtt_atributo == null)
            {
                p_dtt_atributo = cat_atributo.f_dttcat_atributos("atributo_codigo = 'PT_DURACION'", "", "id, atributo_codigo", m_str_eid);
            }

            return Int32.Parse(p_dtt_atributo.Rows[0]["id"].ToString());
        }

        private string f_str_escaparValor(string p_str_valor)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal. For example,
            // a'b becomes a''b. Null stays null.
            return p_str_valor?.Replace("'", "''");
        }
        #endregion
    }
}
