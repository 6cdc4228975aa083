/*
 * Takes JSON messages from a remote field-service system and applies them to work orders (OT)
 * through the capadatos data classes: task reports, attached files, corrective plans that reopen
 * an OT, and confirmations of child OTs. f_str_reportar picks a handler from the name of the first
 * JSON property. f_str_crearReporte validates the task, gathers activities, checklist,
 * measurements and attributes, creates the technical report, then runs follow-up steps such as
 * state changes, failure traces and signing. Attachments are downloaded from an S3 bucket using
 * temporary credentials that f_str_consultarCredencialesClick stores in a_str_credencialesClick,
 * so that call must succeed before any download or delete. Almost every step returns an empty
 * string or text starting with "ok|" on success and error text otherwise, and callers stop at the
 * first error text.
 */
#pragma warning disable IDE1006 // Estilos de nombres
#pragma warning disable IDE0090 // Usar 'new(...)'
using Amazon.S3;
using Amazon.S3.Model;
using capadatos;
using capadatos.samm_datos;
using Controllers.Seguridad;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using samcore;
using samm_logica;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Configuration;

namespace Controllers.Servicios.Click
{
    /// <summary>
    /// Each instance carries the user, company and session identifiers that are passed to every
    /// data-layer query and insert; the constructor taking only a flag leaves them at the defaults
    /// 0 and null.
    /// </summary>
    public class Reporte : IReporte
    {
        /// <summary>
        /// User id written on every record this class creates or updates;
        /// f_str_procesarEstadoReporte also uses it to look up a stored session.
        /// </summary>
        public int m_int_idUsuario { get; set; }
        /// <summary>
        /// Company identifier passed as the last argument to most data-layer queries, so every
        /// lookup is limited to it.
        /// </summary>
        public string m_str_eid { get; set; }
        /// <summary>
        /// Session identifier passed to every f_strInsertar call together with m_str_eid.
        /// </summary>
        public string m_str_uid { get; set; }
        /// <summary>
        /// Raw response body of the token endpoint. The S3 helpers parse it as JSON and read
        /// Bucket, AccessKeyId, SecretAccessKey, Token and AWSRegion from it, so it stays empty
        /// until a credentials call succeeds.
        /// </summary>
        string a_str_credencialesClick = "";
        /// <summary>
        /// Attribute code that holds the expected number of attachments of an OT; f_bolEstanTodos
        /// compares the received files against this value.
        /// </summary>
        const string CS_TOTALARCHIVOS = "CS_TOTALARCHIVOS";
        /// <summary>
        /// Attribute code that holds the task Number sent with a completion report;
        /// f_str_requestCompleted reads it back to build the completion confirmation.
        /// </summary>
        const string CS_NUMBER = "CS_NUMBER";
        /// <summary>
        /// Constructor de la clase Reporte
        /// </summary>
        /// <param name="p_bol_activarCredenciales">Indica si se debe activar la funcionalidad de credenciales de Click</param>
        public Reporte(bool p_bol_activarCredenciales)
        {
            // Fetching credentials here lets f_str_guardarArchivoFromAWS be called directly
            // afterwards. The returned error text is discarded, so on failure
            // a_str_credencialesClick stays empty.
            if (p_bol_activarCredenciales)
            {
                f_str_consultarCredencialesClick(0);
            }
        }
        /// <summary>
        /// Constructor de la clase Reporte, donde se indica el usuario, la empresa y el usuario.
        /// </summary>
        /// <param name="p_int_idUsuario">Identificador de usuario</param>
        /// <param name="p_str_eid">Identificador de empresa</param>
        /// <param name="p_str_uid">Identificador de usuario (sesión)</param>
        public Reporte(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            // This constructor does not fetch S3 credentials; f_str_guardarArchivo and
            // f_str_cargarArchivos request them themselves before downloading.
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }
        /// <summary>
        /// Purpose: Este método controla la realización de los diferentes reportes de Click
        /// </summary>
        /// <param name="p_str_request">String con la informacion del reporte</param>
        /// <param name="p_str_codigo">Codigo de OT asociado al reporte</param>
        /// <returns>Respuesta del reporte</returns>
        public string f_str_reportar(string p_str_request, out string p_str_codigo)
        {
            string rta = "";
            // The whole request must be valid JSON; a parse failure throws to the caller instead
            // of returning an error string.
            JObject job_request = JObject.Parse(p_str_request);
            // The out parameter has to be assigned before the switch; only the report and
            // attachment handlers overwrite it, with an id and the CallID joined by a dash.
            p_str_codigo = "";
            // Only the first property's name selects the handler, so {"CompleteTask":{...}} goes
            // to f_str_crearReporte and any later top-level properties are ignored; an empty
            // object leaves First null and the cast's Name access throws.
            switch (((JProperty)job_request.First).Name)
            {
                // Four wrapper names share f_str_crearReporte, which tells them apart only by what
                // the Task contains, not by the wrapper.
                case "UpdateAsset":
                    rta = f_str_crearReporte(JObject.Parse(job_request.SelectToken("UpdateAsset").ToString()), out p_str_codigo);
                    break;
                case "AttachDL":
                    // The stored file name comes back by ref, but this dispatcher does not use it.
                    string p_str_nomArchivo = "";
                    rta = f_str_guardarArchivo(JObject.Parse(job_request.SelectToken("AttachDL").ToString()), ref p_str_nomArchivo, out p_str_codigo);
                    break;
                case "PlanCorrectivo":
                    rta = f_str_crearOT(JObject.Parse(job_request.SelectToken("PlanCorrectivo").ToString()));
                    break;
                case "CreateTaskSAMM":
                    rta = f_str_confirmarCreacionOT(JObject.Parse(job_request.SelectToken("CreateTaskSAMM").ToString()));
                    break;
                case "UpdateGuarantee":
                    rta = f_str_crearReporte(JObject.Parse(job_request.SelectToken("UpdateGuarantee").ToString()), out p_str_codigo);
                    break;
                case "CompleteTask":
                    rta = f_str_crearReporte(JObject.Parse(job_request.SelectToken("CompleteTask").ToString()), out p_str_codigo);
                    break;
                case "IncompleteTask":
                    rta = f_str_crearReporte(JObject.Parse(job_request.SelectToken("IncompleteTask").ToString()), out p_str_codigo);
                    break;
                // Unknown wrappers return a plain message without the "ok|" prefix and leave
                // p_str_codigo empty.
                default:
                    rta = "La estructura JSON no se reconoce.";
                    break;
            }
            return rta;
        }
        /// <summary>
        /// Enviar adjuntos al share point.
        /// </summary>
        /// <param name="t_int_idOT">id de la ot</param>
        private void s_enviarAdjuntoshare(int t_int_idOT)
        {
            Controllers.Clientes.Sincronizacion.AsistenciaWelvelio_Claro clase = new Controllers.Clientes.Sincronizacion.AsistenciaWelvelio_Claro(m_int_idUsuario, m_str_eid, m_str_uid, m_int_idUsuario.ToString(), "", "", 0);
            string ticketnumber = "";
            // Integration point 6 supplies the project identifier sent along with the files.
            string idProyecto = new syn_puntoIntegracion(6).a_str_puntoIntegracion;
           
            // Loads the document the OT hangs from (its a_int_id_documento), not the OT itself.
            doc_documento doc = new doc_documento(new doc_documento(t_int_idOT).a_int_id_documento);
            if (doc.a_int_id_tipodocumento() == (int)enu_tipoDocumento.SOLICITUD)
            {
                ticketnumber = doc.a_str_documento_codigo;
            }

            // If the parent is not a request, the code steps one level further up and tests again;
            // it searches no deeper than that.
            if (ticketnumber == "")
            {
                doc = new doc_documento(doc.a_int_id_documento);
            }

            if (doc.a_int_id_tipodocumento() == (int)enu_tipoDocumento.SOLICITUD)
            {
                ticketnumber = doc.a_str_documento_codigo;
            }

            // Files go out only when a request code was found and the document's client third
            // party has id 107.
            if (ticketnumber != "" && doc.a_int_id_tercero_cliente ==107)
            {
                clase.s_enviarArchivos(ticketnumber, idProyecto, t_int_idOT);
            }
        }
        /// <summary>
        /// Validates Task, CallID, the assignment dates and Status, finds the single matching OT
        /// and, unless the OT is closed, turns the task into a technical report plus related
        /// records. Returns the first error text it meets, or the report result, whose second pipe
        /// segment is joined with CallID into p_str_codigoRespuesta.
        /// </summary>
        private string f_str_crearReporte(JObject p_job_request, out string p_str_codigoRespuesta)
        {
            p_str_codigoRespuesta = "";
            string rta = "";
            // A missing Task and an empty Task give the same message, and the method returns
            // before touching the database.
            if (p_job_request.SelectToken("Task") == null || (p_job_request.SelectToken("Task").ToString() == ""))
            {
                return "No existe el campo Task o vacio/null";
            }
            JObject task = JObject.Parse(p_job_request.SelectToken("Task").ToString());
            //CallID
            if (task.SelectToken("CallID") == null || task.SelectToken("CallID").ToString() == "")
            {
                return "Falta el campo CallID en Task o vacio/null";
            }
            // CallID is the prefix of the OT code; it is escaped before it goes into the LIKE
            // filter below.
            string job_callId = task.SelectToken("CallID").ToString();
            //AssignmentStart
            if (task.SelectToken("AssignmentStart") == null || task.SelectToken("AssignmentFinish") == null || task.SelectToken("AssignmentStart").ToString() == "" || task.SelectToken("AssignmentFinish").ToString() == "")
            {
                return "Falta el campo AssignmentStart y/o AssignmentFinish en Task o vacio/null";
            }

            // DateTime.Parse uses the current culture and throws on text it cannot read, so bad
            // dates escape as an exception rather than an error string.
            DateTime p_dat_fechaI = DateTime.Parse(task.SelectToken("AssignmentStart").ToString());
            DateTime p_dat_fechaF = DateTime.Parse(task.SelectToken("AssignmentFinish").ToString());
            // Service hours are taken from the dates as sent, before s_ajustarFechas moves them:
            // 08:00 to 10:30 gives 2.5 even if both dates are later shifted into the past.
            TimeSpan t_ts_diferencia = p_dat_fechaF.Subtract(p_dat_fechaI);
            double p_dbl_tiempoServicio = t_ts_diferencia.TotalHours; s_ajustarFechas(ref p_dat_fechaI, ref p_dat_fechaF);
            //Status
            if (task.SelectToken("Status") == null || task.SelectToken("Status").ToString() == "")
            {
                return "Falta el campo Status en Task o es vacio/null";
            }

            // Status must itself be a JSON object; only its Name is read.
            JObject job_status = JObject.Parse(task.SelectToken("Status").ToString());
            //Status -> Name
            if (job_status.SelectToken("Name") == null || job_status.SelectToken("Name").ToString() == "")
            {
                return "Falta el campo Name en Status";
            }

            string job_statusName = job_status.SelectToken("Name").ToString();
            
            //Validar que la OT exista
            DataTable dtt_OT = doc_documento.f_dttdoc_documentos("documento_codigo like '" + f_str_escaparSql(job_callId) + "-%' and doc_estadoTipoDocumento_id_tipoDocumento = 2", "", "", m_str_eid);
            if (dtt_OT.Rows.Count != 1)
            {
                return "No se encontro o está repetida la OT: " + job_callId;
            }

            // A state code of CER, in any case, marks the OT as closed; in that case only
            // CostoTotalAtencion is applied further down.
            string p_estado = dtt_OT.Rows[0]["doc_estadoTipoDocumento_estadoTipoDocumento_codigo"].ToString();
            // p_arr_actividades collects catalog codes reported as done, while the No and NA lists
            // collect codes reported otherwise. p_arr_checklist ends up holding the engineer's
            // user id or the literal superadministrador.
            ArrayList p_arr_actividades = new ArrayList();
            ArrayList p_arr_checklist = new ArrayList();
            ArrayList p_arr_actividadesNo = new ArrayList();
            ArrayList p_arr_actividadesNA = new ArrayList();
            ArrayList p_arr_estaciones = new ArrayList();
            // The OT id is the only station passed to the report, and the follow-up steps read it
            // back from index 0.
            p_arr_estaciones.Add(dtt_OT.Rows[0]["id"].ToString());
            // Target OT state that f_str_accionesPostReporte applies after the report; it stays
            // empty when no state change is wanted.
            string est_OT_P = "";
            if (p_estado.ToUpper().Equals("CER") == false)
            {
                // The remote status On-Site is renamed to the local name that the report and the
                // state check further down expect.
                if (job_statusName == "On-Site")
                {
                    job_statusName = "En Sitio";
                }

                if (task.SelectToken("PlanReparacion") != null && task.SelectToken("PlanReparacion").ToString() != "")
                {
                    // bool.Parse accepts only true or false text in any case; any other value
                    // throws.
                    bool t_plr = bool.Parse(task.SelectToken("PlanReparacion").ToString());
                    // A completed task that still needs a repair plan is reported as Incompleted
                    // and the OT moves to COTICLICK. A completed task without one goes to EJE when
                    // all four attachment lists carry items, and to CERINC otherwise.
                    if (t_plr && job_statusName == "Completed")
                    {
                        job_statusName = "Incompleted";
                        est_OT_P = "COTICLICK";
                    }
                    else if (!t_plr && job_statusName == "Completed")
                    {
                        est_OT_P = f_bol_hayArchivosEnTodos(task) ? "EJE" : "CERINC";
                    }
                }

                //GuaranteeReason
                if (task.SelectToken("GuaranteeReason") != null)
                {
                    // Warranty reason and observations are stored as document attributes before
                    // any activity work, so an error here stops the method before the report is
                    // created.
                    rta = f_str_agregarRazonesGarantia(JObject.Parse(task.SelectToken("GuaranteeReason").ToString()), int.Parse(dtt_OT.Rows[0]["id"].ToString()));
                    if (rta != "")
                    {
                        return rta;
                    }
                }
                //GuaranteeObservations
                if (task.SelectToken("GuaranteeObservations") != null)
                {
                    rta = f_str_agregarObservacionessGarantia(task.SelectToken("GuaranteeObservations").ToString(), int.Parse(dtt_OT.Rows[0]["id"].ToString()));
                    if (rta != "")
                    {
                        return rta;
                    }
                }
                //MaintenanceRoutine
                if (task.SelectToken("MaintenanceRoutine") != null)
                {
                    // Maintenance routines count only for Completed or Incompleted tasks; for
                    // other statuses the activity lists stay empty.
                    if (job_statusName == "Completed" || job_statusName == "Incompleted")
                    {
                        JArray jar_MaintenanceRoutine = JArray.Parse(task.SelectToken("MaintenanceRoutine").ToString());
                        if (jar_MaintenanceRoutine.Count > 0)
                        {
                            // On success f_str_procesarRutinasMtto always leaves at least one
                            // entry in p_arr_actividades, so the defaults below only apply when no
                            // routine was processed.
                            rta = f_str_procesarRutinasMtto(jar_MaintenanceRoutine, ref p_arr_actividades, ref p_arr_actividadesNo, ref p_arr_actividadesNA);
                            if (rta != "")
                            {
                                return rta;
                            }
                        }
                    }
                }
                //PlanMediciones
                int checklist = 0;

                if (task.SelectToken("PlanMediciones") != null)
                {
                    JObject job_PlanMediciones = JObject.Parse(task.SelectToken("PlanMediciones").ToString());
                    rta = f_str_procesarActividades(job_PlanMediciones, int.Parse(dtt_OT.Rows[0]["id"].ToString()), ref checklist);
                    if (rta != "")
                    {
                        return rta;
                    }
                }

                //PrincipalAsset
                if (task.SelectToken("PrincipalAsset") != null && rta != "")
                {
                    return rta;
                }

                //Measurements
                if (task.SelectToken("Measurements") != null)
                {
                    JArray jar_Measurements = JArray.Parse(task.SelectToken("Measurements").ToString());
                    rta = f_str_procesarVariables(jar_Measurements, int.Parse(dtt_OT.Rows[0]["id"].ToString()), checklist);
                    if (rta != "")
                    {
                        return rta;
                    }
                }

                // When no routine results arrived at all, a completed or incomplete task counts as
                // done every OT item whose catalog subtype is 5.
                if (p_arr_actividades.Count == 0 && p_arr_actividadesNA.Count == 0 && p_arr_actividadesNo.Count == 0)
                {
                    if (job_statusName == "Completed" || job_statusName == "Incompleted")
                    {
                        DataTable docits = doc_itemDocumento.f_dttdoc_itemDocumentos("id_documento = " +
                            dtt_OT.Rows[0]["id"].ToString() + " and cat_catalogo_id_subTipoCatalogo = 5", "",
                            "cat_catalogo_codigoInventario", m_str_eid);
                        foreach (System.Data.DataRow dr in docits.Rows)
                        {
                            p_arr_actividades.Add(dr["cat_catalogo_codigoInventario"].ToString());
                        }
                    }
                }

                if (p_arr_actividades.Count == 0)
                {
                    // If nothing counts as done but some activities were reported No or NA, the
                    // on-site catalog entry must exist and is used as the done activity; if it is
                    // missing, the report is refused.
                    if (p_arr_actividadesNA.Count > 0 || p_arr_actividadesNo.Count > 0)
                    {

                        DataTable Actividad = cat_catalogo.f_dttcat_catalogos("codigoInventario = 'on-site'",
                            "", "codigoInventario", m_str_eid);
                        if (Actividad.Rows.Count == 0)
                        {
                            return "No existe el catalogo con codigoInventario: on-site";
                        }

                        p_arr_actividades.Add(Actividad.Rows[0]["codigoInventario"].ToString());
                    }
                }

                // For any other empty case, such as an En Sitio report, the literal on-site code
                // is used without checking the catalog.
                if (p_arr_actividades.Count == 0)
                {
                    p_arr_actividades.Add("on-site");
                }

                //AssignedEngineer
                if (task.SelectToken("AssignedEngineer") != null && task.SelectToken("AssignedEngineer").ToString() != "")
                {
                    JObject job_AssignedEngineer = JObject.Parse(task.SelectToken("AssignedEngineer").ToString());
                    if (job_AssignedEngineer.SelectToken("ID") != null && job_AssignedEngineer.SelectToken("ID").ToString() != "")
                    {
                        // Looks the engineer up by user code; only the first matching user id is
                        // kept, even if several rows come back.
                        DataTable Tecnico = seg_usuario.f_dttseg_usuarios("usuario_codigo = '" + f_str_escaparSql(job_AssignedEngineer.SelectToken("ID").ToString())
                            + "'", "", "id,usuario", m_str_eid);
                        foreach (System.Data.DataRow dr in Tecnico.Rows)
                        {
                            if (p_arr_checklist.Count == 0)
                            {
                                p_arr_checklist.Add(dr["id"].ToString());
                            }
                        }
                    }
                }

                // Without a matched engineer, the report is attributed to the superadministrador
                // entry.
                if (p_arr_checklist.Count == 0)
                {
                    p_arr_checklist.Add("superadministrador");
                }


                //ObservationsAsset
                string p_str_observaciones = "";
                if ((task.SelectToken("ObservationsAsset") != null) && task.SelectToken("ObservationsAsset").ToString() != "")
                {
                    p_str_observaciones = task.SelectToken("ObservationsAsset").ToString();
                    // Complementarios only annotates the observations when ObservationsAsset is
                    // present: "Cambio filtro" with true becomes "Cambio filtro (REALIZÓ
                    // OBSERVACIONES: Sí)".
                    if (task.SelectToken("Complementarios") != null && task.SelectToken("Complementarios").ToString() != "")
                    {
                        bool _complementarios = bool.Parse(task.SelectToken("Complementarios").ToString());
                        p_str_observaciones += _complementarios == true ? " (REALIZÓ OBSERVACIONES: Sí)" : " (REALIZÓ OBSERVACIONES: No)";
                    }
                }
                //OBSERVACIONES OTs Externas
                string p_str_observacionesOTExt = "";
                //Observaciones
                if (task.SelectToken("Observaciones") != null && task.SelectToken("Observaciones").ToString() != "")
                {
                    p_str_observacionesOTExt = task.SelectToken("Observaciones").ToString();
                }

                //ObservacionesCotizacion
                if (task["ObservacionesCotizacion"] != null)
                {
                    task["ObservacionesCotizacion"].ToString();
                }

                int p_int_idOt = (int)dtt_OT.Rows[0]["id"];
                // The OT's existing attributes are loaded once and shared by all the calls below,
                // so s_atributosReporteClick can choose update over insert without one query per
                // attribute.
                DataTable p_dt_tablaAtr = doc_documentoAtributo.f_dttdoc_documentoAtributos("id_documento=" + p_int_idOt.ToString(), "", "id ,cat_atributo_atributo_codigo ,id_atributo", m_str_eid);
                //atributos complentarios
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "FirstOnSiteDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "Latitude", "LocationInfo", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "Longitude", "LocationInfo", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "EngineerLatitude", "LocationInfo", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "EngineerLongitude", "LocationInfo", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "CalculatedDistance", "LocationInfo", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "OnsiteChangeResult", "LocationInfo", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "OpenDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "ScheduleDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "DispatchDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "AcknowledgeDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "TravelDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "CompletionDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "CancellationDate", "", p_dt_tablaAtr);
                s_atributosReporteClick(task, (int)dtt_OT.Rows[0]["id"], "IncompleteDate", "", p_dt_tablaAtr);

                //crear reporte tecnico
                rta = samcore.FabricaDiarioTecnico.f_obj_obtenerDiario(m_int_idUsuario, m_str_eid, m_str_uid).f_str_crearReporteTecnico(p_arr_estaciones, p_arr_actividades, p_arr_checklist,
                    p_dat_fechaI, p_dbl_tiempoServicio, p_str_observaciones, p_str_observacionesOTExt, "", false, false,
                    job_statusName, dtt_OT.Rows[0]["id"].ToString(), "",
                    "", "");

                //confirmar cierre a click
                if (job_statusName.Contains("ompleted") && f_bln_confirmarClick(m_tipoConfirmacion.CONF_COMPLETO))
                {
                    s_marcarCantidadAdjuntos(task, (int)dtt_OT.Rows[0]["id"]);
                    s_marcarNumberCS(task, (int)dtt_OT.Rows[0]["id"]);
                    EnvioClick envio = new EnvioClick();
                    envio.m_str_mensaje = p_job_request.ToString();
                    envio.s_envioConfirmacion(m_tipoConfirmacion.CONF_SERVICIO, p_job_request.ToString());
                }

                // Only successful Completed or En Sitio reports change the origin document's
                // state, and the result text of that change is appended to rta.
                if (rta.StartsWith("ok|") && ((job_statusName.ToLower() == "completed") || (job_statusName.ToLower() == "en sitio")))
                {
                    // The origin is the OT's parent document; if that parent is not a request, the
                    // parent's own parent is used instead, one level only.
                    int p_int_idOrigen = int.Parse(dtt_OT.Rows[0]["id_documento"].ToString());
                    doc_documento doc = new doc_documento(p_int_idOrigen, m_int_idUsuario);
                    if (doc.a_int_id_tipodocumento() != (int)enu_tipoDocumento.SOLICITUD)
                    {
                        p_int_idOrigen = doc.a_int_id_documento;
                    }
                    rta = rta + f_str_procesarEstadoReporte(job_statusName, p_int_idOrigen);
                }
                // Scheduled reports skip the follow-up steps; every other status runs them with
                // the lists built above.
                if (job_statusName != "Scheduled")
                {
                    rta = f_str_accionesPostReporte(rta, p_job_request, int.Parse(p_arr_estaciones[0].ToString()), p_arr_actividadesNo, p_arr_actividadesNA, est_OT_P);

                }
                
                //Guardar fallas de servicio por acceso
                int p_int_idReporte = 0;
                // The report id comes from the second pipe segment, so "ok|57|..." gives 57; if
                // that segment is not a number, no failures are saved and nothing is signed.
                bool t_bol_reporteCreado = rta.ToLower().StartsWith("ok|") && int.TryParse(rta.Split('|')[1], out p_int_idReporte);
                if (t_bol_reporteCreado)
                {
                    s_guardarFallas(task["FallasServicio"], p_int_idReporte, p_int_idOt);
                }

                //firmar reporte segun firma digital
                JToken jtk_fullSignature = task["FullSignature"];
                // Signing happens only for a created report with a non-empty FullSignature. A
                // signing result not starting with "ok|" replaces rta, so the caller sees the
                // signing error even though the report exists.
                if (t_bol_reporteCreado && jtk_fullSignature != null && jtk_fullSignature.ToString() != string.Empty)
                {
                    string respuestaFirma = FabricaFirmas.f_obj_obtenerFirma(m_str_eid, m_int_idUsuario)
                        .f_str_firmarReporteTecnico(p_int_idReporte, jtk_fullSignature.ToString(), false, "Click-Software");

                    if(!respuestaFirma.StartsWith("ok|"))
                    {
                        rta = respuestaFirma;
                    }
                }
            }
            else if (task.SelectToken("CostoTotalAtencion") != null)
            {
                // For a closed OT only the attention cost is updated; an empty result from that
                // update falls through with rta still empty.
                rta = f_str_asignarCostoAtencion(task.SelectToken("CostoTotalAtencion").ToString(), dtt_OT.Rows[0]["id"].ToString());
                if (rta != "")
                {
                    return rta;
                }
            }
            // Builds the response code from the second pipe segment and CallID, so "ok|57" with
            // CallID 1234 gives 57-1234; results without a pipe leave the code empty.
            if (rta.Contains("|"))
                p_str_codigoRespuesta = rta.Split('|')[1] + '-' + job_callId;
            return rta;
        }

        /// <summary>
        /// Records access failures sent with the service. Each FallasServicio entry whose
        /// Aplicafalla.Name is SI (any case) becomes an event plus a trace row linking report, OT,
        /// equipment and event. A token that is not an array is ignored.
        /// </summary>
        private void s_guardarFallas(JToken p_jtk_fallasServicio, int p_int_idReporte, int p_int_idOT)
        {
            if (p_jtk_fallasServicio == null || p_jtk_fallasServicio.Type != JTokenType.Array)
                return;
            const string si = "SI";
            ConsultaBD conBD = new ConsultaBD();
            // The OT's equipment is read once and attached to every trace written below.
            DataTable dtt_equipoIdOT = conBD.f_dtt_datosXtabla("doc_documento.ot", $"id = {p_int_idOT}", "id_equipo", m_str_eid);
            int p_int_idEquipo = (int?)dtt_equipoIdOT?.Rows[0]["id_equipo"] ?? 0;
            JArray jar_fallasServicio = JArray.Parse(p_jtk_fallasServicio.ToString());
            // Entries must be JSON objects; any other element makes the foreach cast throw.
            foreach (JObject objFalla in jar_fallasServicio)
            {
                //Solo guarda las fallas en que el acceso haya sido "SI"
                if (objFalla["Aplicafalla"]?.SelectToken("Name")?.ToString()?.ToUpper() != si)
                    continue;
                dis_evento def_evento = new dis_evento(m_int_idUsuario) {
                    a_str_evento = objFalla["Falla"]?.ToString(),
                    a_int_id_falla = conBD.f_int_buscarValor("falla_codigo", objFalla["CodigoFalla"]?.ToString(), "equ_falla")
                };
                string a_str_rtaFallaEvento = def_evento.f_strInsertar(m_str_uid, m_str_eid);
                // The trace is written only when the event insert returned an empty string; a
                // fixed trace type of 7 is used for all of them.
                if (string.IsNullOrEmpty(a_str_rtaFallaEvento))
                {
                    new equ_trazabilidad(m_int_idUsuario)
                    {
                        a_int_id_reporteTecnico = p_int_idReporte,
                        a_int_id_documento = p_int_idOT,
                        a_int_id_equipo = p_int_idEquipo,
                        a_int_id_evento = def_evento.a_int_id,
                        a_int_id_tipoTrazabilidad = 7
                    }.f_strInsertar(m_str_uid, m_str_eid);
                }
            }
        }
        /// <summary>
        /// Inserts or updates the OT's CS_NUMBER attribute with the Task's Number; it does nothing
        /// when that attribute code is not defined exactly once.
        /// </summary>
        private void s_marcarNumberCS(JObject p_job_request, int p_intIdOT)
        {
            // Here p_job_request is the Task object passed in by f_str_crearReporte, not the whole
            // request.
            string p_str_numberCS = p_job_request.SelectToken("Number").ToString();
            int a_intIdAtributo = f_idAtributo(CS_NUMBER);
            if (a_intIdAtributo == 0)
            { return; }

            DataTable TablaAtributo = doc_documentoAtributo.f_dttdoc_documentoAtributos("id_documento="
                + p_intIdOT.ToString() + " and id_atributo=" + a_intIdAtributo.ToString(), "", "id", m_str_eid);

            // With no existing row a new attribute is inserted with id 0; otherwise the first
            // existing row is overwritten.
            if (TablaAtributo.Rows.Count == 0)
            {
                doc_documentoAtributo doc_documentoAtributo = new doc_documentoAtributo(0, m_int_idUsuario);
                doc_documentoAtributo.a_str_documentoAtributo = p_str_numberCS;
                doc_documentoAtributo.a_int_id_documento = p_intIdOT;
                doc_documentoAtributo.a_int_id_atributo = a_intIdAtributo;
                doc_documentoAtributo.f_strInsertar(m_str_uid, m_str_eid);
            }
            else
            {
                doc_documentoAtributo doc_documentoAtributoBD = new doc_documentoAtributo((int)TablaAtributo.Rows[0]["id"], m_int_idUsuario);
                {
                    doc_documentoAtributoBD.a_str_documentoAtributo = p_str_numberCS;
                    doc_documentoAtributoBD.a_int_id_documento = p_intIdOT;
                    doc_documentoAtributoBD.a_int_id_atributo = a_intIdAtributo;
                }

                doc_documentoAtributoBD.f_strActualizar();
            }
        }
        /// <summary>
        /// Counts the entries across the four attachment lists of the Task and stores the total in
        /// CS_TOTALARCHIVOS: two Attachments, one AttachmentsOpen and no other lists store "3".
        /// </summary>
        private void s_marcarCantidadAdjuntos(JObject p_job_request, int p_intIdOT)
        {
            int contArchivo = 0;
            foreach (string j in new string[] { "Attachments", "AttachmentsOpen", "AttachmentClose", "AttachmentsOC" })
            {
                if (p_job_request.SelectToken(j) != null)
                {
                    JArray jar_procesarAttachments = JArray.Parse(p_job_request.SelectToken(j).ToString());
                    foreach (JToken job_attachment in jar_procesarAttachments)
                    {
                        JObject objAtt = (JObject)job_attachment;
                        contArchivo += 1;
                    }
                }
            }

            // Storage is skipped when the attribute code is missing or duplicated, which also
            // leaves f_bolEstanTodos without a count to compare against.
            int a_intIdAtributo = f_idAtributo(CS_TOTALARCHIVOS);
            if (a_intIdAtributo == 0)
            { return; }

            DataTable TablaAtributo = doc_documentoAtributo.f_dttdoc_documentoAtributos("id_documento="
                + p_intIdOT.ToString() + " and id_atributo=" + a_intIdAtributo.ToString(), "", "id", m_str_eid);

            if (TablaAtributo.Rows.Count == 0)
            {
                doc_documentoAtributo doc_documentoAtributo = new doc_documentoAtributo(0, m_int_idUsuario);
                doc_documentoAtributo.a_str_documentoAtributo = contArchivo.ToString();
                doc_documentoAtributo.a_int_id_documento = p_intIdOT;
                doc_documentoAtributo.a_int_id_atributo = a_intIdAtributo;
                doc_documentoAtributo.f_strInsertar(m_str_uid, m_str_eid);
            }
            else
            {
                doc_documentoAtributo doc_documentoAtributoBD = new doc_documentoAtributo((int)TablaAtributo.Rows[0]["id"], m_int_idUsuario);
                {
                    doc_documentoAtributoBD.a_str_documentoAtributo = contArchivo.ToString();
                    doc_documentoAtributoBD.a_int_id_documento = p_intIdOT;
                    doc_documentoAtributoBD.a_int_id_atributo = a_intIdAtributo;
                }

                doc_documentoAtributoBD.f_strActualizar();
            }

        }
        /// <summary>
        /// Meodo que evalúa el tipo de atributo que le enta y válida la manera en la cual se válida.
        /// </summary>
        /// <param name="p_job_request">Json con el Request del JST q se va a procesar segun el tipo de Json que de.</param>
        /// <param name="p_intIdOT"> Id del la Orden de trabajo.</param>
        /// <param name="valorJs">Valor a extraer del Json y que tambien concuerde con codigo del atributo.</param>
        /// <param name="llaveJs">Llave del JS con la cual poder extraer la llave.</param>
        /// <param name="docAtr">Conjunto de datos donde se encuentran los atributos.</param>
        private void s_atributosReporteClick(JObject p_job_request, int p_intIdOT, string valorJs, string llaveJs, DataTable docAtr)
        {
            // The existing row is matched by attribute code in the preloaded table; valorJs only
            // ever receives fixed names from f_str_crearReporte.
            DataRow[] atributo = docAtr.Select("cat_atributo_atributo_codigo='" + valorJs + "'");
            string valor;
            // Catalog attribute id, used only when the OT has no row yet; it is 0 when the code is
            // undefined or duplicated, and then nothing is inserted.
            int id_atributo = f_idAtributo(valorJs);
            if (llaveJs == "")
            {
                valor = p_job_request.SelectToken(valorJs)?.ToString();
            }
            else
            {
                valor = null;
                // A missing array is treated as empty, and when several objects carry the key the
                // last one wins: [{"Latitude":"4.6"},{"Latitude":"4.7"}] stores 4.7.
                JArray jar_procesarAtributo = JArray.Parse(p_job_request.SelectToken(llaveJs)?.ToString() ?? "[]");
                foreach (JObject atrib in jar_procesarAtributo)
                {
                    if (atrib.SelectToken(valorJs) != null)
                    {
                        valor = atrib.SelectToken(valorJs).ToString();
                    }
                }

            }
            // Null or empty values never overwrite or create an attribute.
            if (valor != null && valor != "")
            {
                if (atributo.Length > 0)
                {
                    id_atributo = (int)atributo[0]["id_atributo"];
                    new doc_documentoAtributo((int)atributo[0]["id"], m_int_idUsuario)
                    {

                        a_str_documentoAtributo = valor,
                        a_int_id_documento = p_intIdOT,
                        a_int_id_atributo = id_atributo,
                    }.f_strActualizar();
                }
                else
                {
                    if (id_atributo > 0)
                    {
                        new doc_documentoAtributo(0, m_int_idUsuario)
                        {
                            a_str_documentoAtributo = valor,
                            a_int_id_documento = p_intIdOT,
                            a_int_id_atributo = id_atributo
                        }.f_strInsertar(m_str_uid, m_str_eid);
                    }
                }
            }
        }
        /// <summary>
        /// Purpose: Cabiar el estado del documento origen
        /// </summary>
        /// <param name="p_str_estadoReporte">Estado nuevo</param>
        /// <param name="p_int_id">Id del documento original</param>
        /// <returns>Vacio si todo salio bien, del caso contrario error</returns>
        private string f_str_procesarEstadoReporte(string p_str_estadoReporte, int p_int_id)
        {
            // Maps the status text to an enum state code, finds that state's id and changes the
            // document's state through the API-style state change once a session value is
            // available; returns an empty string when the state code does not exist.
            ConsultaBD config = new ConsultaBD();
            string rta = "";
            string p_str_estado = "";
            // COMPLETED comes from reports, while SI and NO come from the Cumple_Contrato answer
            // in f_str_crearOT; everything else, including En Sitio, maps to EN_EJECUCION.
            switch (p_str_estadoReporte.ToUpper())
            {
                case "COMPLETED":
                    p_str_estado = enu_estadosSharepointCLARO.FINALIZADO_EJECUTADO.ToString();
                    break;
                case "SI":
                    p_str_estado = enu_estadosSharepointCLARO.EN_EJECUCION.ToString();
                    break;
                case "NO":
                    p_str_estado = enu_estadosSharepointCLARO.PENDIENTE_POR_APROBAR_COTIZACION_CLARO.ToString();
                    break;
                default:
                    p_str_estado = enu_estadosSharepointCLARO.EN_EJECUCION.ToString();
                    break;
            }

            DataTable est = config.f_dtt_datosXtabla("doc_estadoTipoDocumento", "estadoTipoDocumento_codigo = '" + p_str_estado + "'", "id, estadoTipoDocumento", m_str_eid);
            if (est.Rows.Count > 0)
            {
                doc_documento p_doc_objeto = new doc_documento(p_int_id, m_int_idUsuario);
                Documento logicaDocumento = new Documento();
                //validar la sesion activa
                DataTable dtt_Sesion = config.f_dtt_datosXtabla("seg_sesion", "sesion <> 'ok' and id_usuario_creo = " + m_int_idUsuario, "id, sesion");
                string p_str_sesionActiva;
                if (dtt_Sesion.Rows.Count == 0)
                {
                    //Crear una sesion si no hay sesion activa.
                    samcore.IUsuario p_obj_usuario = samcore.FabricaUsuario.f_obtenerUsuario();
                    p_str_sesionActiva = JWTConversor.f_jwt_obtenerSesionActiva();
                    p_obj_usuario.f_est_validarUsuario(HttpContext.Current.User.Identity.Name, Thread.CurrentPrincipal.Identity is BasicAuthenticationIdentity identity ? identity.Password : null, m_str_eid, p_str_sesionActiva);
                }
                else
                {
                    p_str_sesionActiva = dtt_Sesion.Rows[0]["sesion"].ToString();
                }

                // The date argument is 1900/01/01, the same floor value s_ajustarFechas applies to
                // service dates.
                rta = logicaDocumento.f_str_cambiarEstadoDocumentoAPI(ref p_doc_objeto, int.Parse(est.Rows[0]["id"].ToString()),
                    m_str_eid, m_str_uid, m_int_idUsuario, m_str_eid, m_str_eid, false, "", DateTime.Parse("1900/01/01"), true, null, null, null, true, "", p_str_sesionActiva);
            }
            return rta;
        }
      
        /// <summary>
        /// Runs only after a successful report: adds No/NA activities as items, then sets the
        /// provider, the attention cost and the pending OT state. The first failing step's text
        /// replaces the report result; otherwise the original "ok|..." text is returned.
        /// </summary>
        private string f_str_accionesPostReporte(string p_str_rta, JObject p_job_request, int p_int_idOt,
            ArrayList p_arr_actividadesNo, ArrayList p_arr_actividadesNA, string p_str_estadoOT)
        {
            if (p_str_rta.ToLower().StartsWith("ok|"))
            {
                // Task is parsed again from the full request because only the wrapper object is
                // passed in.
                JObject task = JObject.Parse(p_job_request.SelectToken("Task").ToString());

                //Actividades Plan Mantenimiento
                string p_str_asginacionActividades = f_str_agregarActividades(p_int_idOt, p_arr_actividadesNo, p_arr_actividadesNA);
                if (p_str_asginacionActividades != "")
                {
                    return p_str_asginacionActividades;
                }

                //Proveedor
                if (task.SelectToken("Proveedor") != null)
                {
                    // The provider is matched by document number among third parties flagged as
                    // providers; a missing or unknown number stops the remaining steps.
                    JObject job_Proveedor = JObject.Parse(task.SelectToken("Proveedor").ToString());
                    if (job_Proveedor.SelectToken("NumeroDocumento") == null || job_Proveedor.SelectToken("NumeroDocumento").ToString() == "")
                    {
                        return "Falta el campo NumeroDocumento en Proveedor";
                    }

                    string job_NumeroDocumento = job_Proveedor.SelectToken("NumeroDocumento").ToString();
                    DataTable proveedor = ter_tercero.f_dttter_terceros("tercero_codigo = '" + f_str_escaparSql(job_NumeroDocumento) +
                        "' and esProveedor = 1 ", "", "id", m_str_eid);
                    if (proveedor.Rows.Count == 0)
                    {
                        return "No existe el proveedor con codigo: " + job_NumeroDocumento;
                    }

                    doc_documento_ot DocOT = new doc_documento_ot(p_int_idOt, m_int_idUsuario)
                    {
                        a_int_id_tercero_proveedor = int.Parse(proveedor.Rows[0]["id"].ToString())
                    };

                    p_str_asginacionActividades = DocOT.f_strActualizar();
                    if (p_str_asginacionActividades != "")
                    {
                        return p_str_asginacionActividades;
                    }
                }
                if (task.SelectToken("CostoTotalAtencion") != null)
                {
                    p_str_asginacionActividades = f_str_asignarCostoAtencion(task.SelectToken("CostoTotalAtencion").ToString(), p_int_idOt.ToString());
                    if (p_str_asginacionActividades != "")
                    {
                        return p_str_asginacionActividades;
                    }
                }

                // The state change runs last, and any exception from it is discarded, so a failed
                // transition does not change the returned report result.
                if (p_str_estadoOT != "")
                {
                    try
                    {
                        f_str_cambiarEstadoDocumento(p_int_idOt, p_str_estadoOT);
                    }
                    catch (Exception)
                    {

                    }
                }

            }

            return p_str_rta;
        }

        /// <summary>
        /// Writes the cost into both the planned and executed totals of the OT's first item that
        /// has a catalog. Without such an item nothing is written and the empty result counts as
        /// success. Empty cost text becomes 0, and other text is parsed with the current culture.
        /// </summary>
        private string f_str_asignarCostoAtencion(string p_str_costoAtencion, string p_str_idDoc)
        {
            string rta = "";
            DataTable itm = doc_itemDocumento.f_dttdoc_itemDocumentos("id_documento = " + p_str_idDoc + " and id_catalogo > 0", "",
                "top 1 id", m_str_eid);
            if (itm.Rows.Count > 0)
            {
                double p_dbl_totalEjecutado = p_str_costoAtencion != "" ? double.Parse(p_str_costoAtencion) : 0;
                rta = new doc_itemDocumento(int.Parse(itm.Rows[0]["id"].ToString()), m_int_idUsuario)
                {
                    a_dbl_totalPlaneado = p_dbl_totalEjecutado,
                    a_dbl_totalEjecutado = p_dbl_totalEjecutado
                }.f_strActualizar();
            }
            return rta;
        }
        /// <summary>
        /// Crear una reapertura de OT por si no existe algún documento padre o crear una OT antigua que viene de click.
        /// </summary>
        /// <param name="p_job_request">Json con el Request del JST q se va a procesar segun el tipo de Json que de.</param>
        /// <returns>ok| si todo salio bien, del caso contrario el error</returns>
        private string f_str_crearOT(JObject p_job_request)
        {
            string rta = "";
            
            if (p_job_request.SelectToken("Task") == null || p_job_request.SelectToken("Task").ToString() == "")
            {
                return "Falta el campo Task en PlanCorrectivo o vacio/null";
            }
            JObject task = JObject.Parse(p_job_request.SelectToken("Task").ToString());

            if (task.SelectToken("CallID") == null || task.SelectToken("CallID").ToString() == "")
            {
                return "Falta el campo CallID en Task";
            }
            string job_callId = task.SelectToken("CallID").ToString();
            //Validar si existe 
            DataTable dtt_OT = doc_documento.f_dttdoc_documentos("documento_codigo like '" + f_str_escaparSql(job_callId) + "-%' and doc_estadoTipoDocumento_id_tipoDocumento = 2", "", "", m_str_eid);
            if (dtt_OT.Rows.Count != 1)
            {
                return "No existe o se encuentra repetida la OT: " + job_callId;
            }

            int p_int_idOT = int.Parse(dtt_OT.Rows[0]["id"].ToString());

            // ObservacionesCotizacion becomes the OT's initial diagnosis. A Cumple_Contrato Name
            // of "no" (any case) clears the workshop flag and any other answer sets it; a missing
            // Cumple_Contrato leaves the flag as stored.
            if (task["ObservacionesCotizacion"] != null && task["ObservacionesCotizacion"].ToString() != "")
            {
                doc_documento_ot p_doc_documento_ot = new doc_documento_ot(p_int_idOT, m_int_idUsuario);
                p_doc_documento_ot.a_str_diagnosticoInicial = task["ObservacionesCotizacion"].ToString();

                if (task["Cumple_Contrato"] != null && task["Cumple_Contrato"].ToString() != "")
                {
                    JObject jOb_respuestaCumpleContrato = JObject.Parse(task["Cumple_Contrato"].ToString());
                    if (jOb_respuestaCumpleContrato["Name"] != null && jOb_respuestaCumpleContrato["Name"].ToString().ToLower() == "no")
                    {
                        p_doc_documento_ot.a_bol_enTaller = false;
                    }
                    else
                    {
                        p_doc_documento_ot.a_bol_enTaller = true;
                    }
                }

                p_doc_documento_ot.f_strActualizar();
            }

            
            // A database view decides per OT whether a child OT is created: a crear value of "si"
            // (any case) leads to a reopening, and anything else only loads files. A view with no
            // row for this OT is reported as a configuration error.
            DataTable dtt_data = tablas.f_dtt_ejecutarcomando("select * from v_crearOthijaclick where id = " + p_int_idOT.ToString());
            if (dtt_data.Rows.Count == 0)
            {
                return "Configurar la vista v_crearOthijaclick para que retorne si o no";
            }
            //Reapertura 
            if (dtt_data.Rows[0]["crear"].ToString().ToLower() == "si")
            {
                if (task.SelectToken("Proveedor") == null)
                {
                    return "Falta el campo Proveedor en Task";
                }

                JObject job_Proveedor = JObject.Parse(task.SelectToken("Proveedor").ToString());
                if (job_Proveedor.SelectToken("NumeroDocumento") == null)
                {
                    return "Falta el campo NumeroDocumento en Proveedor";
                }

                string job_NumeroDocumento = job_Proveedor.SelectToken("NumeroDocumento").ToString();
                DataTable proveedor = ter_tercero.f_dttter_terceros("tercero_codigo = '" + f_str_escaparSql(job_NumeroDocumento) + "' and esProveedor = 1",
                    "", "", m_str_eid);
                if (proveedor.Rows.Count == 0)
                {
                    return "El proveedor no existe: " + job_NumeroDocumento;
                }

                if (task.SelectToken("CausaCotizacion") == null)
                {
                    return "Falta el campo CausaCotizacion en Task";
                }

                string job_CausaCotizacion = task.SelectToken("CausaCotizacion").ToString();
                if (task.SelectToken("ClServCotizacion") == null)
                {
                    return "Falta el campo ClServCotizacion en Task";
                }

                string job_ClServCotizacion = task.SelectToken("ClServCotizacion").ToString();

                if (task.SelectToken("ServCotizacion") == null)
                {
                    return "Falta el campo ServCotizacion en Task";
                }

                string job_ServCotizacion = task.SelectToken("ServCotizacion").ToString();

                string job_AssignedEngineer = JObject.Parse(task.SelectToken("AssignedEngineer").ToString()).SelectToken("Name").ToString();
                // Only the existence of the AssignedEngineer attribute is checked; its code, not
                // its id, goes into the reopening payload.
                DataTable attr1 = cat_atributo.f_dttcat_atributos("atributo_codigo = 'AssignedEngineer'", "", "", m_str_eid);
                if (attr1.Rows.Count == 0)
                {
                    return "El atributo no existe: " + job_AssignedEngineer;
                }

                DateTime p_dat_fechaCreacion = DateTime.Now;
                // The creation date defaults to now when DateCotizacion is missing or empty.
                if (task.SelectToken("DateCotizacion") != null && task.SelectToken("DateCotizacion").ToString() != "")
                {
                    p_dat_fechaCreacion = DateTime.Parse(task.SelectToken("DateCotizacion").ToString());
                }

                if (task.SelectToken("Observaciones") == null)
                {
                    return "Falta el campo Observaciones en Task";
                }

                string job_Observaciones = task.SelectToken("Observaciones").ToString();
                string job_ObservacionesCotizacion = task["ObservacionesCotizacion"] != null ? task["ObservacionesCotizacion"].ToString() : "";

                JObject job_doc_documento_ot = new JObject();
                job_doc_documento_ot.Add("tipoServicio", job_CausaCotizacion);
                job_doc_documento_ot.Add("tercero_proveedor", proveedor.Rows[0]["tercero_codigo"].ToString());
                job_doc_documento_ot.Add("motivoServicio", job_Observaciones);
                job_doc_documento_ot.Add("fecha", p_dat_fechaCreacion);
                job_doc_documento_ot.Add("compromisos", job_ObservacionesCotizacion);

                JObject job_doc_itemDocumento = new JObject();
                // When the quotation's class or service is empty or 0, the catalog of the OT's
                // first item is reused; otherwise the catalog code is built as class-service, so
                // 12 and 305 give 12-305.
                if (job_ClServCotizacion == "" || job_ClServCotizacion == "0" || job_ServCotizacion == "" || job_ServCotizacion == "0")
                {
                    ConsultaBD ConsultaBD = new ConsultaBD();
                    DataTable ot = ConsultaBD.f_dtt_datosXtabla("doc_itemDocumento", "id_documento = " + p_int_idOT.ToString(), "cat_catalogo_codigoInventario");
                    if (ot.Rows.Count > 0)
                    {
                        job_doc_itemDocumento.Add("catalogo", ot.Rows[0]["cat_catalogo_codigoInventario"].ToString());
                    }
                }
                else
                {
                    job_doc_itemDocumento.Add("catalogo", job_ClServCotizacion + "-" + job_ServCotizacion);
                }

                JObject job_doc_documentoAtributo = new JObject();
                job_doc_documentoAtributo.Add("documentoAtributo", job_AssignedEngineer);
                job_doc_documentoAtributo.Add("id_atributo", attr1.Rows[0]["atributo_codigo"].ToString());

                // Payload for f_str_crearReaperturaOT: the OT id plus one section per table that
                // the reopening fills.
                JObject jOb_Reapertura = new JObject();
                jOb_Reapertura.Add("idOT", p_int_idOT);
                jOb_Reapertura.Add("doc_documento_ot", job_doc_documento_ot);
                jOb_Reapertura.Add("doc_itemDocumento", job_doc_itemDocumento);
                jOb_Reapertura.Add("doc_documentoAtributo", job_doc_documentoAtributo);
                rta = samcore.FabricaDocumentos.obtenerOrdenTrabajo(m_int_idUsuario, m_str_eid, m_str_uid).f_str_crearReaperturaOT(jOb_Reapertura.ToString());
                if (rta.ToLower().StartsWith("ok|"))
                {
                    string p_str_resp = "";
                    //Actualizar el costo de la cotizacion
                    string[] n_resp = rta.Split('|');
                    DataTable job_doc_itemDocs = doc_itemDocumento.f_dttdoc_itemDocumentos("id_documento = " + n_resp[2], "", "id", m_str_eid);
                    if (job_doc_itemDocs.Rows.Count > 0)
                    {
                        if (task.SelectToken("SubTotalCotizacion") == null || task.SelectToken("SubTotalCotizacion").ToString() == "")
                        {
                            return "Falta el campo SubTotalCotizacion en Task";
                        }

                        // The quotation subtotal becomes the unit value of a single planned unit.
                        double p_dbl_cotizacion = double.Parse(task.SelectToken("SubTotalCotizacion").ToString());
                        doc_itemDocumento item = new doc_itemDocumento(int.Parse(job_doc_itemDocs.Rows[0]["id"].ToString()), m_int_idUsuario)
                        {
                            a_dbl_cantidadPlaneado = 1,
                            a_dbl_valorUnitarioPlaneado = p_dbl_cotizacion,
                        };
                        p_str_resp = item.f_strActualizar();

                        if (p_str_resp != "")
                        {
                            return p_str_resp;
                        }

                        // The item is saved through the document logic twice, first with the flag
                        // true and then false; an error from either call stops the method.
                        p_str_resp = Documento.f_str_guardarItemDocumento(ref item, true, m_str_uid, m_str_eid, m_int_idUsuario, false, 0, "");
                        if (p_str_resp != "")
                        {
                            return p_str_resp;
                        }

                        p_str_resp = Documento.f_str_guardarItemDocumento(ref item, false, m_str_uid, m_str_eid, m_int_idUsuario, false, 0, "");
                        if (p_str_resp != "")
                        {
                            return p_str_resp;
                        }
                    }
                    // Cambiar a estado en ejecución
                    rta += f_str_cambiarEstadoDocumento(p_int_idOT, "EJE");
                    //Guardar Archivos
                    rta += f_str_cargarArchivos(p_job_request, p_int_idOT.ToString());
                }
            }
            else
            {
                //Guardar Archivos
                rta = f_str_cargarArchivos(p_job_request, p_int_idOT.ToString());
            }

            // The contract answer changes the state of the OT's parent only when every earlier
            // step returned no text. A successful reopening leaves "ok|..." in rta, so this runs
            // only on the files-only path.
            if (rta == "" && task["Cumple_Contrato"] != null && task["Cumple_Contrato"].ToString() != "")
            {
                JObject jOb_respuestaCumpleContrato = JObject.Parse(task["Cumple_Contrato"].ToString());
                if (jOb_respuestaCumpleContrato["Name"] != null && jOb_respuestaCumpleContrato["Name"].ToString() != "")
                {
                    rta = f_str_procesarEstadoReporte(jOb_respuestaCumpleContrato["Name"].ToString(), int.Parse(dtt_OT.Rows[0]["id_documento"].ToString()));
                }
            }

            // An empty result means success and is returned as "ok|".
            return rta == "" ? "ok|" : rta;
        }
        /// <summary>
        /// confirmar la OT externa con el número de llamada(numero la OT padre) y el número generado por short hand.
        /// </summary>
        /// <param name="p_job_request">Request con los datos</param>
        /// <returns>ok| si todo bien, caso contrario el error</returns>
        private string f_str_confirmarCreacionOT(JObject p_job_request)
        {
            string rta = "";
            //VALIDAR QUE NO LLEGUEN VACÍOS O NULOS
            //VALIDA QUE LLEGUE EL TASK
            if (p_job_request.SelectToken("Task") == null || p_job_request.SelectToken("Task").ToString() == "")
            {
                return "Falta el campo Task en CreateTaskSAMM o vacio/null";
            }

            JObject task = JObject.Parse(p_job_request.SelectToken("Task").ToString());
            //VALIDA EL TASK.CALLID
            if (task.SelectToken("CallID") == null || task.SelectToken("CallID").ToString() == "")
            {
                return "Falta el campo CallID en Task";
            }
            string job_CallId = task.SelectToken("CallID").ToString();
            //VALIDA EL TASK.NUMEROOT
            if (task.SelectToken("NumeroOT") == null || task.SelectToken("NumeroOT").ToString() == "")
            {
                return "Falta el campo NumeroOT en Task";
            }
            string job_NumeroOT = task.SelectToken("NumeroOT").ToString();

            //VALIDA EL TASK.NUMEROLLAMADA
            if (task.SelectToken("NumeroLlamada") == null || task.SelectToken("NumeroLlamada").ToString() == "")
            {
                return "Falta el campo NumeroLlamada en Task";
            }
            JObject job_NumeroLlamada = JObject.Parse(task.SelectToken("NumeroLlamada").ToString());
            //VALIDA QUE EL TASK.NUMEROLLAMADA.NOMBRE
            if (job_NumeroLlamada.SelectToken("Name") == null || job_NumeroLlamada.SelectToken("Name").ToString() == "")
            {
                return "Falta el campo Name en NumeroLlamada";
            }
            string job_NumeroLlamadaName = job_NumeroLlamada.SelectToken("Name").ToString();
            //validar que exista la OT hija
            string documentoCodigo = job_CallId + "-" + job_NumeroLlamadaName;
            ConsultaBD config = new ConsultaBD();
            // The result is read as a positive id when found, 0 when nothing matched and -1 when
            // several rows matched; the branches below depend on that.
            int t_int_idOtHija = config.f_int_buscarValor("documento_codigo = '" + f_str_escaparSql(documentoCodigo) + "' and documento_numero", job_NumeroOT, "doc_documento", true);
            if (t_int_idOtHija > 0)
            {
                doc_documento_estadoTipoDocumento historico;
                DataView dvw_historico = new DataView(config.f_dtt_datosXtabla("doc_documento_estadoTipoDocumento",
                    "id_documento = " + t_int_idOtHija.ToString(), "id, id_estadoTipoDocumento", m_str_eid));
                // NUEXITOSO must exist for the OT document type and carry the CREACLICK reason;
                // each missing piece produces its own message.
                int t_int_idEstado = Documento.f_int_estadoDocumento("NUEXITOSO", (int)enu_tipoDocumento.OT, m_str_eid);
                if (t_int_idEstado > 0)
                {
                    int t_int_idMotivo = config.f_int_buscarValor("motivoestado_codigo = 'CREACLICK' and id_estadoTipoDocumento", t_int_idEstado.ToString(), "doc_motivoestado", true);
                    if (t_int_idMotivo > 0)
                    {
                        //Validar que exista el estado en el historico
                        dvw_historico.RowFilter = "id_estadoTipoDocumento = " + t_int_idEstado.ToString();
                        dvw_historico.Sort = "id desc";
                        dvw_historico.RowStateFilter = DataViewRowState.CurrentRows;
                        if (dvw_historico.Count > 0)
                        {
                            //Asignar el motivo al estado NUEXITOSO
                            historico = new doc_documento_estadoTipoDocumento(int.Parse(dvw_historico.ToTable().Rows[0]["id"].ToString()), m_int_idUsuario);
                            historico.a_int_id_motivoestado = t_int_idMotivo;
                            rta = historico.f_strActualizar();
                            if (rta == "")
                            {
                                doc_documento_ot otHija = new doc_documento_ot(t_int_idOtHija, m_int_idUsuario);
                                otHija.a_int_id_motivoestado = t_int_idMotivo;
                                rta = otHija.f_strActualizar();
                            }
                        }
                        else
                        {
                            rta = "No existe el estado 'NUEXITOSO' en el historico de este documento";
                        }
                    }
                    else if (t_int_idMotivo == 0)
                    {
                        rta = "No existe el motivo estado: 'CREACLICK' para el estado 'NUEXITOSO'";
                    }
                    else if (t_int_idMotivo == -1)
                    {
                        rta = "El motivo estado: 'CREACLICK' se encuentra repetido para el estado 'NUEXITOSO'";
                    }
                }
                else
                {
                    rta = "No existe el estado con codigo 'NUEXITOSO' para el tipo documento OT";
                }

                // Any error is logged as a note on a new history row built from the latest entry,
                // with the insert's own text appended. Rows[0] requires the child to have at least
                // one history row.
                if (rta != "")
                {
                    //Registrar el error en el historico
                    dvw_historico.RowFilter = "";
                    dvw_historico.Sort = "id desc";
                    dvw_historico.RowStateFilter = DataViewRowState.CurrentRows;
                    historico = new doc_documento_estadoTipoDocumento(int.Parse(dvw_historico.ToTable().Rows[0]["id"].ToString()), m_int_idUsuario);
                    historico.a_str_notas = "Error: " + rta;
                    rta += historico.f_strInsertar(m_str_uid, m_str_eid);
                }
                else
                {
                    rta = "ok|";
                }
            }
            else if (t_int_idOtHija == 0)
            {
                rta = "No existe el documento OT con el numero: " + job_NumeroOT + " y/o con documento_codigo: " + documentoCodigo;
            }
            else if (t_int_idOtHija == -1)
            {
                rta = "El documento OT con el numero: " + job_NumeroOT + " y/o con documento_codigo: " + documentoCodigo + " se encuentra repetido";
            }

            return rta;
        }
        /// <summary>
        /// Adds OT items for activities reported No or NA, matched by catalog code. No items are
        /// inserted active with executed quantity 0; NA items are inserted and then deactivated.
        /// Codes without a catalog row are dropped without error.
        /// </summary>
        private string f_str_agregarActividades(int p_int_idDocumento, ArrayList p_arr_actividadesNo, ArrayList p_arr_actividadesNA)
        {
            string rta = "";
            //ejecutar cuando exista al menos 1 No
            if (p_arr_actividadesNo.Count > 0)
            {
                //actividades estan x separado por comas, puede tener un espacio.
                DataTable Actividad = cat_catalogo.f_dttcat_catalogos("codigoInventario in('" + string.Join("', '", p_arr_actividadesNo.ToArray()) + "')", "", "id, catalogo",
                    m_str_eid);
                foreach (DataRow dr in Actividad.Rows)
                {
                    doc_itemDocumento doc_ItemDocumento = new doc_itemDocumento(m_int_idUsuario)
                    {
                        a_int_id_documento = p_int_idDocumento,
                        a_int_id_catalogo = int.Parse(dr["id"].ToString()),
                        a_str_itemDocumento = dr["catalogo"].ToString(),
                        a_dbl_cantidadEjecutado = 0
                    };
                    rta += doc_ItemDocumento.f_strInsertar(m_str_uid, m_str_eid);
                }
            }
            //ejecutar cuando exista al menos 1 NA
            if (p_arr_actividadesNA.Count > 0)
            {
                //actividades estan x separado por comas, puede tener un espacio.
                DataTable Actividad = cat_catalogo.f_dttcat_catalogos("codigoInventario in('" + string.Join("', '", p_arr_actividadesNA.ToArray()) + "')", "", "id, catalogo",
                    m_str_eid);
                foreach (DataRow dr in Actividad.Rows)
                {
                    doc_itemDocumento docIt = new doc_itemDocumento(m_int_idUsuario)
                    {
                        a_int_id_documento = p_int_idDocumento,
                        a_int_id_catalogo = int.Parse(dr["id"].ToString()),
                        a_str_itemDocumento = dr["catalogo"].ToString(),
                        a_dbl_cantidadEjecutado = 0
                    };
                    // For NA items only the activation result is collected; the insert result is
                    // not.
                    docIt.f_strInsertar(m_str_uid, m_str_eid);
                    docIt.a_bol_active = false;
                    rta += docIt.f_strActivar();
                }
            }
            return rta;
        }
        /// <summary>
        /// Actualizar las fechas de servicio sino son según el estándar(valida si son días pasados).
        /// </summary>
        /// <param name="p_dat_fechaI">ref p_dat_fechaI</param>
        /// <param name="p_dat_fechaF">ref p_dat_fechaF</param>
        private static void s_ajustarFechas(ref DateTime p_dat_fechaI, ref DateTime p_dat_fechaF)
        {
            // Dates before 1900/01/01 are raised to it first, so the duration is measured between
            // the raised values.
            if (p_dat_fechaI < DateTime.Parse("1900/01/01"))
            {
                p_dat_fechaI = DateTime.Parse("1900/01/01");
            }

            if (p_dat_fechaF < DateTime.Parse("1900/01/01"))
            {
                p_dat_fechaF = DateTime.Parse("1900/01/01");
            }

            TimeSpan t_ts_diferencia = p_dat_fechaF.Subtract(p_dat_fechaI);
            double p_dbl_tiempoServicio = t_ts_diferencia.TotalHours;
            // A future start keeps its duration but is moved so the window ends one minute before
            // now: 10:00 to 12:00 tomorrow, with now at 15:00 today, becomes 12:59 to 14:59 today.
            if (p_dat_fechaI >= DateTime.Now)
            {
                if (p_dat_fechaF >= DateTime.Now)
                {
                    p_dat_fechaF = DateTime.Now.AddMinutes(-1);
                }

                p_dat_fechaI = p_dat_fechaF.AddHours(p_dbl_tiempoServicio * -1);
            }
            else
            {
                // A past start with a future finish ends one minute before now and keeps its
                // duration: 09:00 to 17:00 with now at 15:00 becomes 06:59 to 14:59.
                if (p_dat_fechaF >= DateTime.Now)
                {
                    p_dat_fechaF = DateTime.Now.AddMinutes(-1);
                    p_dat_fechaI = p_dat_fechaF.AddHours(p_dbl_tiempoServicio * -1);
                }
            }
        }

        /// <summary>
        /// Purpose: Actividades en para las OT de Click
        /// </summary>
        /// <param name="p_job_PrincipalAsset">Objeto que trae las actividades.</param>
        /// <param name="p_int_idDocumento">Id del documento a adicionar la(s) actividad(es).</param>
        /// <param name="p_arr_actividades">Referencia de actividades que parsear</param>
        /// <param name="p_arr_actividadesNo">Referencia de actividades que parsear que llegaron en el JSON a las cuales NO se hicieron.</param>
        /// <param name="p_arr_actividadesNA">Referencia de actividades que parsear que llegaron en el JSON a las cuales están como NA.</param>
        /// <param name="p_str_codigoReporte">Codigo de reporte que viene de Click.</param>
        /// <param name="p_int_checklist">Id del checklist para adicionar esas pruebas/atributos.</param>
        /// <returns>Retorna vacio si se logro adicionar sin ningún problema y devuelve el error si lo hay.</returns>
        private string f_str_procesarPrincipalAsset(JObject p_job_PrincipalAsset, int p_int_idDocumento,
            ref ArrayList p_arr_actividades, ref ArrayList p_arr_actividadesNo, ref ArrayList p_arr_actividadesNA, string p_str_codigoReporte, int p_int_checklist)
        {
            string rta = "";
            // Acts only on codes other than On-Site. Measurements, when present, are saved and end
            // the method whatever the result; without them an empty activity list is filled with
            // every OT item whose catalog subtype is 5.
            if (p_str_codigoReporte.Equals("On-Site") == false)
            {
                if (p_job_PrincipalAsset.SelectToken("Measurements") != null)
                {
                    JArray jar_procesarVariables = JArray.Parse(p_job_PrincipalAsset.SelectToken("Measurements").ToString());
                    rta = f_str_procesarVariables(jar_procesarVariables, p_int_idDocumento, p_int_checklist);
                    if (rta != "")
                    {
                        return rta;
                    }

                    return rta;
                }
                if (p_arr_actividades != null)
                {
                    if (p_arr_actividades.Count == 0)
                    {
                        //no llegaron actividades por tanto pondra todas las que tiene de forma predeterminada.
                        DataTable docits = doc_itemDocumento.f_dttdoc_itemDocumentos("id_documento = " + p_int_idDocumento.ToString() + " and cat_catalogo_id_subTipoCatalogo = 5", "",
                            "cat_catalogo_codigoInventario", m_str_eid);
                        foreach (DataRow dr in docits.Rows)
                        {
                            p_arr_actividades.Add(dr["cat_catalogo_codigoInventario"].ToString());
                        }
                    }
                }
            }

            return rta;
        }
        /// <summary>
        ///  Purpose: Actividades en para las OT de Click
        /// </summary>
        /// <param name="p_jar_MaintenanceRoutine">Collecion de actividades que parsear.</param>
        /// <param name="p_arr_actividades">Vector referenciado con todas las actividades ya parceadas</param>
        /// <param name="p_arr_actividadesNo">Vector referenciado con todas las actividades que parcear pero ya se indico que no se hicieron.</param>
        /// <param name="p_arr_actividadesNA">Vector referenciado con todas las actividades que parcear pero ya se indico que están sin valor.</param>
        /// <returns>Retorna vacio si se logro adicionar sin ningún problema y devuelve el error si lo hay.</returns>
        private string f_str_procesarRutinasMtto(JArray p_jar_MaintenanceRoutine, ref ArrayList p_arr_actividades, ref ArrayList p_arr_actividadesNo, ref ArrayList p_arr_actividadesNA)
        {
            string rta = "";
            // Each routine's ID is looked up as catalog code CLICK-ID, and routines without such
            // an entry are skipped without error. The first routine missing Description, Result or
            // a valid Name stops the loop with a message.
            foreach (JObject jObjRutinaMtt in p_jar_MaintenanceRoutine)
            {
                if (jObjRutinaMtt.SelectToken("Description") == null || jObjRutinaMtt.SelectToken("Description").ToString() == "")
                {
                    return "Falta el campo Description en MaintenanceRoutine";
                }

                string job_Description = jObjRutinaMtt.SelectToken("Description").ToString();
                string job_id = jObjRutinaMtt.SelectToken("ID").ToString();

                DataTable Actividad = cat_catalogo.f_dttcat_catalogos("codigoInventario = 'CLICK-" + f_str_escaparSql(job_id) + "'", "", "codigoInventario", m_str_eid);
                if (Actividad.Rows.Count > 0)
                {
                    if (jObjRutinaMtt.SelectToken("Result") == null || jObjRutinaMtt.SelectToken("Result").ToString() == "")
                    {
                        return "Falta el campo Result en MaintenanceRoutine[]";
                    }

                    JObject job_Result = JObject.Parse(jObjRutinaMtt.SelectToken("Result").ToString());
                    // A Result carrying Key counts as not done whatever else it holds; otherwise
                    // Name si, no or na (any case) sends the code to the done, No or NA list.
                    if (job_Result.SelectToken("Key") != null)
                    {
                        p_arr_actividadesNo.Add(Actividad.Rows[0]["codigoInventario"].ToString());
                    }
                    else if (job_Result.SelectToken("Name") != null)
                    {
                        if (job_Result.SelectToken("Name") == null || job_Result.SelectToken("Name").ToString() == "")
                        {
                            return "Campo Name vacio en Result: " + job_Description;
                        }

                        switch (job_Result.SelectToken("Name").ToString().ToLower())
                        {
                            case "si":
                                p_arr_actividades.Add(Actividad.Rows[0]["codigoInventario"].ToString());
                                break;
                            case "no":
                                p_arr_actividadesNo.Add(Actividad.Rows[0]["codigoInventario"].ToString());
                                break;
                            case "na":
                                p_arr_actividadesNA.Add(Actividad.Rows[0]["codigoInventario"].ToString());
                                break;
                            default:
                                return "La opción Name en Result no existe (SI_NO_NA): " + job_Description;
                        }
                    }
                }
            }
            // Ensures there is a done activity on success, which is why f_str_crearReporte then
            // skips its own defaults.
            if (p_arr_actividades.Count == 0)
            {
                p_arr_actividades.Add("Click-ACL 0650");
            }
            return rta;
        }
        /// <summary>
        /// Procesar PlanMediciones de las OT de Click.
        /// </summary>
        /// <param name="p_job_PlanMediciones">Json con la info.</param>
        /// <param name="p_int_idDocumento">Id del documento al cual se asignara el checklist.</param>
        /// <param name="p_int_checklist">Checklist a trabajar</param>
        /// <returns>Retorna vacio si se logro adicionar sin ningún problema y devuelve el error si lo hay.</returns>
        private string f_str_procesarActividades(JObject p_job_PlanMediciones, int p_int_idDocumento, ref int p_int_checklist)
        {
            string rta = "";
            // A PlanMediciones with Key means no checklist was chosen: nothing is resolved and
            // p_int_checklist keeps its incoming value.
            if (p_job_PlanMediciones.SelectToken("Key") == null)
            {
                if (p_job_PlanMediciones.SelectToken("Name") == null || p_job_PlanMediciones.SelectToken("Name").ToString() == "")
                {
                    return "Falta campo Name en PlanMediciones";
                }

                string p_str_nombreChecklist = p_job_PlanMediciones.SelectToken("Name").ToString();
                DataTable chk = cat_pruebaCheckList.f_dttcat_pruebaCheckListes("pruebaCheckList = '" + f_str_escaparSql(p_str_nombreChecklist) + "'", "", "id", m_str_eid);
                if (chk.Rows.Count == 0)
                {
                    return "No existe el checklist: " + p_str_nombreChecklist;
                }

                // The checklist id is returned by ref even when the OT already has it linked; the
                // link itself is inserted only once.
                p_int_checklist = int.Parse(chk.Rows[0]["id"].ToString());
                if (doc_documento_ot_pruebaCheckList.f_dttdoc_documento_ot_pruebaCheckListes("[id_documento.ot] = " +
                    p_int_idDocumento.ToString() + " and id_pruebaCheckList = " + chk.Rows[0]["id"].ToString(), "", "id", m_str_eid).Rows.Count == 0)
                {
                    doc_documento_ot_pruebaCheckList checklist = new doc_documento_ot_pruebaCheckList(m_int_idUsuario)
                    {
                        a_int_id_pruebaCheckList = p_int_checklist,
                        a_int_id_documento_ot = p_int_idDocumento,
                    };
                    checklist.f_strInsertar(m_str_uid, m_str_eid);
                }
            }

            return rta;
        }
        /// <summary>
        /// Guardar los atributos en la tabla equ_equipoAtributo.
        /// </summary>
        /// <param name="p_jar_Measurements">Json con los datos a tomar.</param>
        /// <param name="p_int_idDocumento">id ot documento</param>
        /// <param name="p_int_checklist">id checklist utilizado</param>
        /// <returns>Mensje del método.</returns>
        private string f_str_procesarVariables(JArray p_jar_Measurements, int p_int_idDocumento, int p_int_checklist)
        {
            string rta = "";
            // Each measurement is matched to an attribute whose code equals its ID. An unknown ID
            // stops processing with the Description in the message, and measurements with an empty
            // Result are skipped.
            foreach (JObject jObjMeasurements in p_jar_Measurements)
            {
                if (jObjMeasurements.SelectToken("Description") == null || jObjMeasurements.SelectToken("Description").ToString() == "")
                {
                    return "Falta el campo Description en Measurements";
                }

                string job_Description = jObjMeasurements.SelectToken("Description").ToString();
                string job_ID = jObjMeasurements.SelectToken("ID").ToString();
                DataTable atributo = cat_atributo.f_dttcat_atributos("atributo_codigo = '" + f_str_escaparSql(job_ID) + "'", "", "id", m_str_eid);
                if (atributo.Rows.Count == 0)
                {
                    return "No existe el atributo/Description: " + job_Description;
                }

                if (jObjMeasurements.SelectToken("Result") != null && jObjMeasurements.SelectToken("Result").ToString() != "")
                {
                    // The equipment id is read from the OT for every stored value, and each value
                    // is stamped with the current time and the checklist id.
                    rta = new equ_equipoAtributo(m_int_idUsuario)
                    {
                        a_int_id_documento_ot = p_int_idDocumento,
                        a_int_id_atributo = int.Parse(atributo.Rows[0]["id"].ToString()),
                        a_int_id_equipo = new doc_documento_ot(p_int_idDocumento, m_int_idUsuario).a_int_id_equipo,
                        a_int_id_pruebaCheckList = p_int_checklist,
                        a_dat_fecha_ff = DateTime.Now,
                        a_str_equipoAtributo = jObjMeasurements.SelectToken("Result").ToString()
                    }.f_strInsertar(m_str_uid, m_str_eid);
                }
            }
            return rta;
        }

        /// <summary>
        /// A reason carrying Key is ignored. Otherwise Name must be one of the options of the
        /// GuaranteeReason attribute, and it is stored with both the attribute id and the option
        /// id.
        /// </summary>
        private string f_str_agregarRazonesGarantia(JObject p_job_GuaranteeReason, int p_int_idDocumento)
        {
            string rta = "";
            if (p_job_GuaranteeReason.SelectToken("Key") == null)
            {
                if (p_job_GuaranteeReason.SelectToken("Name") == null || p_job_GuaranteeReason.SelectToken("Name").ToString() == "")
                {
                    return "Falta el campo Name en GuaranteeReason o vacio/null";
                }

                string job_Name = p_job_GuaranteeReason.SelectToken("Name").ToString();
                DataTable opcAttr = equ_opcionAtributo.f_dttequ_opcionAtributos("cat_atributo_atributo_codigo = 'GuaranteeReason' and opcionAtributo = '" + f_str_escaparSql(job_Name) + "'",
                    "", "id, id_atributo", m_str_eid);
                if (opcAttr.Rows.Count == 0)
                {
                    return "No existe el atributo: GuaranteeReason o la opcionAtributo: " + job_Name;
                }

                rta = new doc_documentoAtributo(m_int_idUsuario)
                {
                    a_str_documentoAtributo = job_Name,
                    a_int_id_documento = p_int_idDocumento,
                    a_int_id_atributo = int.Parse(opcAttr.Rows[0]["id_atributo"].ToString()),
                    a_int_id_opcionAtributo = int.Parse(opcAttr.Rows[0]["id"].ToString()),
                }.f_strInsertar(m_str_uid, m_str_eid);
                if (rta != "")
                {
                    return rta;
                }
            }
            return rta;
        }

        /// <summary>
        /// Empty observations, or no GuaranteeObservations attribute, store nothing and count as
        /// success.
        /// </summary>
        private string f_str_agregarObservacionessGarantia(string p_str_GuaranteeObservations, int p_int_idDocumento)
        {
            string rta = "";
            if (p_str_GuaranteeObservations != "")
            {
                DataTable atributo = cat_atributo.f_dttcat_atributos("atributo_codigo = 'GuaranteeObservations'", "", "id", m_str_eid);
                if (atributo.Rows.Count > 0)
                {
                    rta = new doc_documentoAtributo(m_int_idUsuario)
                    {
                        a_str_documentoAtributo = p_str_GuaranteeObservations,
                        a_int_id_documento = p_int_idDocumento,
                        a_int_id_atributo = int.Parse(atributo.Rows[0]["id"].ToString()),
                        a_int_id_opcionAtributo = 0,
                    }.f_strInsertar(m_str_uid, m_str_eid);
                    if (rta != "")
                    {
                        return rta;
                    }
                }
            }
            return rta;
        }

        /// <summary>
        /// Resolves the state id by code for the OT document type and hands the state change the
        /// report paths that f_strV_reporteRegla computes from the document's current state.
        /// </summary>
        private string f_str_cambiarEstadoDocumento(int p_int_idDocumento, string p_str_estadoCodigo)
        {
            doc_documento p_doc_documento = new doc_documento(p_int_idDocumento, m_int_idUsuario);
            int p_int_idEstado = Documento.f_int_estadoDocumento(p_str_estadoCodigo, (int)enu_tipoDocumento.OT, m_str_eid);
            string[] arr_rutasReportes = f_strV_reporteRegla(p_doc_documento);
            return new Documento().f_str_cambiarEstadoDocumento(ref p_doc_documento, p_int_idEstado, m_str_eid,
                    m_str_uid, m_int_idUsuario, m_str_eid, m_str_eid, "Desde Click Software", DateTime.Parse("1900/01/01"), true, null, arr_rutasReportes);
        }

        private string[] f_strV_reporteRegla(doc_documento p_obj_documento)
        {
            // Selects mail rules for the document's current state and subtype whose code starts
            // with the OT_Nueva enum name plus an underscore and whose strategy and report are
            // positive.
            DataTable dtt_envioCorreo = gen_envioCorreo.f_dttgen_envioCorreos("id_estadoTipoDocumento=" + p_obj_documento.a_int_id_estadoTipoDocumento.ToString() +
                " and envioCorreo_codigo like '" + enu_envioCorreoTipodocumento.OT_Nueva.ToString() + "_%' and " +
                "id_subtipodocumento=" + p_obj_documento.a_int_id_subtipoDocumento.ToString() + " and estrategia>0 and id_reporte>0", "", "id, id_reporte", m_str_eid);
            var arrayRutasReportes = new System.Collections.ArrayList();
            foreach (DataRow dr in dtt_envioCorreo.Rows)
            {
                arrayRutasReportes.Add(f_str_consultarPathReporte(p_obj_documento.a_int_id, int.Parse(dr["id_reporte"].ToString())));
            }
            // Returns an empty array when no rule matches.
            return arrayRutasReportes.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// The path comes from a web service whose address is the sitioSammWeb setting plus a fixed
        /// relative path; any exception is returned as its message text in place of a path.
        /// </summary>
        private string f_str_consultarPathReporte(int p_int_idDoc, int p_int_idReporte)
        {
            string rta;
            try
            {
                BRIVINEX.SAMM_info.info_sammWeb svc_informacionServiciosWeb = new BRIVINEX.SAMM_info.info_sammWeb();
                string uri = WebConfigurationManager.AppSettings["sitioSammWeb"];
                svc_informacionServiciosWeb.Url = uri + "servicios/cli/info_sammWeb.asmx";
                rta = svc_informacionServiciosWeb.f_str_pathReporteDocumento(
                    p_int_idDoc,
                    p_int_idReporte,
                    m_str_eid);
            }
            catch (Exception ex)
            {
                rta = ex.Message;
            }
            return rta;
        }

        private bool f_bol_hayArchivosEnTodos(JToken p_jtk_task)
        {
            // True only when each of the four attachment keys is present, is an array and has at
            // least one element; two Attachments with an empty AttachmentClose give false.
            return !new string[] { "Attachments", "AttachmentsOpen", "AttachmentClose", "AttachmentsOC" }.Where(x =>
                p_jtk_task[x] == null ||
                p_jtk_task[x].Type != JTokenType.Array ||
                p_jtk_task[x]?.HasValues == false).Any();
        }

        /// <summary>
        /// Matches the stored file records of an OT to a task's attachment lists. Attachments
        /// without a record get one, and existing ones are renamed to list_id.ext both in
        /// gen_archivo and on disk. All four lists must be present in the task.
        /// </summary>
        private string f_str_escanearArchivos(JObject p_job_task, int p_int_idOT, string p_str_tabla)
        {
            string rta = "";
            string ubicacionArchivosOT = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"]
                + "\\archivos\\doc_documento_ot\\" + p_int_idOT.ToString();
            foreach (string attachmentTipo in new string[] { "Attachments", "AttachmentsOpen", "AttachmentClose", "AttachmentsOC" })
            {
                foreach (JToken att in JArray.Parse(p_job_task[attachmentTipo].ToString()))
                {
                    string t_str_ExternalKey_SO = ((JObject)att)["ExternalKey_SO"].ToString();
                    string t_str_nombreArchivoOriginal;
                    ConsultaBD config = new ConsultaBD();
                    DataTable dtt_archivo = config.f_dtt_datosXtabla("gen_archivo",
                        string.Format("idObjeto = {0} and archivo_codigo = '{1}' and tabla = '{2}'",
                        p_int_idOT, f_str_escaparSql(t_str_ExternalKey_SO), f_str_escaparSql(p_str_tabla)),
                        "id, archivo", m_str_eid);
                    if (dtt_archivo.Rows.Count == 0)
                    {
                        t_str_nombreArchivoOriginal = attachmentTipo;
                        rta += f_str_crearRegistroArchivo(p_str_tabla, t_str_ExternalKey_SO, ref t_str_nombreArchivoOriginal, p_int_idOT);
                    }
                    else
                    {
                        // The expected name is the list name plus the record id, with the key's
                        // extension: key x.jpg in AttachmentsOpen with record 9 gives
                        // AttachmentsOpen_9.jpg.
                        t_str_nombreArchivoOriginal = f_str_crearNombreArchivo(t_str_ExternalKey_SO, attachmentTipo,
                            int.Parse(dtt_archivo.Rows[0]["id"].ToString()));
                        if (dtt_archivo.Rows[0]["archivo"].ToString() != t_str_nombreArchivoOriginal)
                        {
                            rta += f_str_actualizarNombreArchivo(t_str_nombreArchivoOriginal,
                                int.Parse(dtt_archivo.Rows[0]["id"].ToString()));
                        }
                        string nombreArcExistente = ubicacionArchivosOT + "\\" + dtt_archivo.Rows[0]["archivo"].ToString();
                        string nombreArcNuevo = ubicacionArchivosOT + "\\" + t_str_nombreArchivoOriginal;
                        // The file is moved only when the old file exists and the new name is
                        // free, so repeating the scan overwrites nothing.
                        if (System.IO.File.Exists(nombreArcExistente))
                        {
                            if (!System.IO.File.Exists(nombreArcNuevo))
                            {
                                System.IO.File.Move(nombreArcExistente, nombreArcNuevo);
                            }
                        }
                    }
                }
            }
            return rta;
        }

        /// <summary>
        /// Metodo para guardar archivos por medio de la estructura de Click en Software
        /// </summary>
        /// <param name="p_job_request">Estructura del request del api.</param>
        /// <param name="p_str_nomArchivo">Nombre del archivo con el cual se guardo en sAMM</param>
        /// <param name="p_str_codigoRespuesta">Codigo de respuesta del API, en este caso es el CallID de la OT asociada.</param>
        /// <returns>ok| si se logro guardar el archivo, del caso contrario el error</returns>
        private string f_str_guardarArchivo(JObject p_job_request, ref string p_str_nomArchivo, out string p_str_codigoRespuesta)
        {
            string rta = "";
            ConsultaBD config = new ConsultaBD();
            p_str_codigoRespuesta = "";
            //VALIDAR QUE NO LLEGUEN VACÍOS O NULOS
            if (p_job_request.SelectToken("Attachment") == null || p_job_request.SelectToken("Attachment").ToString() == "")
            {
                return "Falta el campo Attachment";
            }

            JObject task = JObject.Parse(p_job_request.SelectToken("Attachment").ToString());
            if (task.SelectToken("ExternalKey_SO") == null || task.SelectToken("ExternalKey_SO").ToString() == "")
            {
                return "Falta CallID campo ExternalKey_SO en Attachment";
            }

            string p_str_ExternalKey_SO = task.SelectToken("ExternalKey_SO").ToString();
            if (task.SelectToken("CallID") == null || task.SelectToken("CallID").ToString() == "")
            {
                return "Falta CallID campo FileName en Attachment";
            }

            string p_str_codigo = task.SelectToken("CallID").ToString();
            p_str_codigoRespuesta = p_str_codigo;
            if (task["Label"] == null || task["Label"].ToString() == "")
            {
                return "Falta Label campo FileName en Attachment";
            }

            string p_str_nomReal = task["Label"].ToString();
            // The OT is located among active documents by CallID prefix; 0 and -1 mean not found
            // and repeated.
            int intIdOt = config.f_int_buscarValor("documento_codigo like '" +
                f_str_escaparSql(p_str_codigo) + "-%' and active", "1", "doc_documento", true);
            if (intIdOt == 0)
            {
                return "No existe la OT con el numAutorizacion: " + p_str_codigo;
            }

            if (intIdOt == -1)
            {
                return "Esta repetida la OT con el numAutorizacion: " + p_str_codigo;
            }

            string p_str_tabla = "doc_documento_ot";

            string t_str_nombreOriginal = p_str_nomReal;
            // The record is created or updated first because its id is part of the stored name.
            // t_str_nombreOriginal comes back as Label_id.ext, with the extension taken from
            // ExternalKey_SO.
            rta = f_str_crearRegistroArchivo(p_str_tabla, p_str_ExternalKey_SO,
                ref t_str_nombreOriginal, intIdOt);
            // Credentials are fetched on every call; their error text joins rta and prevents the
            // download.
            rta += f_str_consultarCredencialesClick(0);
            if (rta == "")
            {
                // The download runs only when both the record and the credentials succeeded; the
                // bucket object is deleted once it has been written to disk.
                rta = f_str_guardarArchivoFromAWS(p_str_ExternalKey_SO, p_str_tabla, intIdOt.ToString(), t_str_nombreOriginal, out string t_str_ruta);
                if (rta == "")
                {
                    rta = "ok|";
                    p_str_nomArchivo = t_str_nombreOriginal;
                    Controllers.Clientes.Sincronizacion.AsistenciaWelvelio_Claro clase = new Controllers.Clientes.Sincronizacion.AsistenciaWelvelio_Claro(m_int_idUsuario, m_str_eid, m_str_uid, m_int_idUsuario.ToString(), "", "", 0);
                    //Enviar share
                    bool t_bol_hayCompleted = false;
                    // True once the count stored in CS_TOTALARCHIVOS has been reached in both the
                    // records and the files on disk.
                    bool t_bol_hayENVIO = f_bolEstanTodos(intIdOt);
                    if (f_bln_confirmarClick(m_tipoConfirmacion.CONF_IMAGEN))
                    {
                        EnvioClick envio = new EnvioClick();
                        envio.s_envioConfirmacion(m_tipoConfirmacion.CONF_IMAGEN, p_job_request.ToString());
                        // The completion confirmation follows only when all files are in. The
                        // count attribute is then tagged SC, and the filter excludes rows already
                        // tagged, so this happens once per count attribute.
                        if (f_bln_confirmarClick(m_tipoConfirmacion.CONF_COMPLETO) && t_bol_hayENVIO)
                        {
                            envio.s_envioConfirmacion(m_tipoConfirmacion.CONF_COMPLETO, f_str_requestCompleted(intIdOt));
                            int i_idCantidadArchivos = f_idAtributo(CS_TOTALARCHIVOS);
                            DataTable dt_atributoPrecargado = doc_documentoAtributo.f_dttdoc_documentoAtributos(
                                "id_documento=" + intIdOt.ToString() +
                                " and id_atributo=" + i_idCantidadArchivos.ToString() + " and documentoAtributo_codigo !='SC'",
                                "", "id", m_str_eid);
                            if (dt_atributoPrecargado.Rows.Count == 1)
                            {
                                new doc_documentoAtributo((int)dt_atributoPrecargado.Rows[0]["id"], m_int_idUsuario)
                                {
                                    a_str_documentoAtributo_codigo = "SC",
                                }.f_strActualizar();

                                t_bol_hayCompleted = true;
                            }
                        }
                    }

                    // Attachments are forwarded only when completion was confirmed during this
                    // same call.
                    if (t_bol_hayENVIO && t_bol_hayCompleted)
                    {
                        s_enviarAdjuntoshare(intIdOt);
                    }
                }
            }

            // "ok|" splits into "ok" and an empty string, so CallID 1234 gives the code "-1234";
            // results without a pipe keep the CallID assigned earlier.
            if (rta.Contains("|"))
                p_str_codigoRespuesta = rta.Split('|')[1] + '-' + p_str_codigo;
            return rta;
        }

        /// <summary>
        /// Image confirmations depend on urlConfirmaArchivoClick and every other kind on
        /// urlConfirmaServicioClick; a missing or empty setting turns them off.
        /// </summary>
        private bool f_bln_confirmarClick(m_tipoConfirmacion p_tipo)
        {
            bool p_blnCumple = false;
            if (p_tipo == m_tipoConfirmacion.CONF_IMAGEN &&
                ConfigurationManager.AppSettings["urlConfirmaArchivoClick"] != null &&
                ConfigurationManager.AppSettings["urlConfirmaArchivoClick"] != "")
            {
                p_blnCumple = true;
            }
            else if (p_tipo != m_tipoConfirmacion.CONF_IMAGEN && ConfigurationManager.AppSettings["urlConfirmaServicioClick"] != null &&
                ConfigurationManager.AppSettings["urlConfirmaServicioClick"] != "")
            {
                p_blnCumple = true;
            }

            return p_blnCumple;
        }

        /// <summary>
        /// Compares three numbers: records of the four attachment types, files in the OT's folder
        /// and the count in CS_TOTALARCHIVOS. With a count of 3, three records and three files give
        /// true, while two files give false. A missing or non-numeric count gives false, and the
        /// folder is read only after the earlier checks pass.
        /// </summary>
        private bool f_bolEstanTodos(int p_intIdOT)
        {
            //validar que llegaron todos los adjuntos (Antes== cantidad de adjunos)
            bool blnAdjuntos = false;
            DataTable adjuntos = gen_archivo.f_dttgen_archivos("idObjeto=" + p_intIdOT.ToString() +
                " and tabla='doc_documento_ot' and gen_tipoArchivo_tipoArchivo_codigo" +
                " in('AttachmentsOC','Attachments','AttachmentsOpen','AttachmentClose')", "", "id", m_str_eid);
            DataTable cantAdjuntos = doc_documentoAtributo.f_dttdoc_documentoAtributos("id_documento=" + p_intIdOT.ToString() +
                " and cat_atributo_atributo_codigo='CS_TOTALARCHIVOS'", "", "documentoAtributo valor", m_str_eid);
            int intCantAdj = 0;
            if (cantAdjuntos.Rows.Count > 0 &&
                int.TryParse(cantAdjuntos.Rows[0]["valor"].ToString(), out intCantAdj) &&
                adjuntos.Rows.Count >= intCantAdj && Directory.GetFiles(ConfigurationManager.AppSettings["ubicacionSitioPrincipal"]
                + "\\archivos\\doc_documento_ot\\" + p_intIdOT.ToString()).Length >= intCantAdj)
            {
                blnAdjuntos = true;
            }
            return blnAdjuntos;
        }

        /// <summary>
        /// Rebuilds the minimal completion message from stored data: CallID is the OT code before
        /// its first dash, and Number is the stored CS_NUMBER written unquoted. Code 1234-2 with
        /// Number 7 gives {"Task":{"CallID":"1234","Number": 7}}.
        /// </summary>
        private string f_str_requestCompleted(int p_intIdOt)
        {
            string cs_callId = "";
            string cs_number = "";

            DataTable dt_NumberOT = doc_documentoAtributo.f_dttdoc_documentoAtributos("id_documento=" + p_intIdOt.ToString() +
                " and cat_atributo_atributo_codigo='CS_NUMBER'", "", "id,documentoAtributo Number,doc_documento_documento_codigo documentoCodigo", m_str_eid);

            if (dt_NumberOT.Rows.Count > 0)
            {
                cs_callId = dt_NumberOT.Rows[0]["documentoCodigo"].ToString().Split('-')[0];
                cs_number = dt_NumberOT.Rows[0]["Number"].ToString();
            }


            return "{ \"Task\":{\"CallID\":\"" + cs_callId + "\"," +
                "\"Number\": " + cs_number + "}}";
        }

        /// <summary>
        /// Renames a gen_archivo record and resets both its modification and creation times to the
        /// database's current time.
        /// </summary>
        private string f_str_actualizarNombreArchivo(string p_str_nombre, int p_int_id)
        {
            return tablas.f_str_actualizar("gen_archivo", "archivo = '" + f_str_escaparSql(p_str_nombre) + "', fechaModificacion = getdate(), fechaCreacion = getdate()",
                p_int_id);
        }

        /// <summary>
        /// The extension comes from the first argument and the base from the second: ("abc.pdf",
        /// "foto.jpg", 42) gives foto_42.pdf. An original without a dot uses its whole text as the
        /// extension, so ("abc", "foto", 42) gives foto_42.abc.
        /// </summary>
        private string f_str_crearNombreArchivo(string p_str_nombreOriginal, string p_str_nombreNuevo, int p_int_idArchivo)
        {
            string[] arr_aux = p_str_nombreOriginal.Split('.');
            if (p_str_nombreNuevo.Contains("."))
            {
                p_str_nombreNuevo = p_str_nombreNuevo.Substring(0, p_str_nombreNuevo.LastIndexOf('.'));
            }

            return p_str_nombreNuevo + "_" + p_int_idArchivo.ToString() + "." +
                arr_aux[arr_aux.Length - 1];
        }

        /// <summary>
        /// The file type is looked up by a code equal to the given text, such as an attachment list
        /// name; the result is 0 unless exactly one type matches.
        /// </summary>
        private int f_idTipoArchivo(string p_strCodigo)
        {
            DataTable t_tbl_tiposArchivos = gen_tipoArchivo.f_dttgen_tipoArchivos("tipoarchivo_codigo='" + f_str_escaparSql(p_strCodigo) + "'", "", "id", m_str_eid);
            if (t_tbl_tiposArchivos.Rows.Count == 1)
            {
                return (int)t_tbl_tiposArchivos.Rows[0]["id"];
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when the attribute code is missing or duplicated, and callers in this class
        /// treat 0 as a reason to skip.
        /// </summary>
        private int f_idAtributo(string p_strCodigo)
        {
            DataTable t_tbl_atributos = cat_atributo.f_dttcat_atributos("atributo_codigo='" + p_strCodigo + "'", "", "id", m_str_eid);
            if (t_tbl_atributos.Rows.Count == 1)
            {
                return (int)t_tbl_atributos.Rows[0]["id"];
            }
            return 0;
        }

        /// <summary>
        /// Finds the record by external key and OT. A new record is inserted with the given name;
        /// an existing one only has its type refreshed. Either way it is then renamed to
        /// name_id.ext, and the new name is returned through p_str_nombre.
        /// </summary>
        private string f_str_crearRegistroArchivo(string p_str_tabla, string p_str_ExternalKey_SO, ref string p_str_nombre, int p_int_idOT)
        {
            DataTable t_tbl_archivos = gen_archivo.f_dttgen_archivos("archivo_codigo='" + f_str_escaparSql(p_str_ExternalKey_SO) + "'" +
             " and idObjeto=" + p_int_idOT.ToString(), "", "id", m_str_eid);
            gen_archivo ar;
            if (t_tbl_archivos.Rows.Count == 0)
            {
                ar = new gen_archivo(m_int_idUsuario)
                {
                    a_str_archivo = p_str_nombre,
                    a_str_archivo_codigo = p_str_ExternalKey_SO,
                    a_str_tabla = p_str_tabla,
                    a_int_idObjeto = p_int_idOT,
                    a_str_descripcion = "Click-Software",
                    a_bol_esPrincipal = false,
                    a_int_id_tipoArchivo = f_idTipoArchivo(p_str_nombre)
                };
                ar.f_strInsertar(m_str_uid, m_str_eid);
            }
            else
            {
                ar = new gen_archivo((int)t_tbl_archivos.Rows[0]["id"], m_int_idUsuario)
                {
                    a_int_id_tipoArchivo = f_idTipoArchivo(p_str_nombre)
                };
                ar.f_strActualizar();
            }

            // Renaming comes after the insert or load because the record id is part of the name.
            p_str_nombre = f_str_crearNombreArchivo(p_str_ExternalKey_SO, p_str_nombre, ar.a_int_id);
            return f_str_actualizarNombreArchivo(p_str_nombre, ar.a_int_id);
        }

        private string f_str_cargarArchivos(JObject p_job_request, string p_str_idDoc)
        {
            string rta = f_str_consultarCredencialesClick(0);
            if (rta != "")
            {
                return rta;
            }

            string fileName = "FileName";
            string p_str_tabla = "doc_documento_ot";
            string targentFile = "\"@objectType\": \"Attachment\"";

            string[] t_checkKeys ={
                "ExternalURL_SO",
                "ExternalKey_SO"
            };

            string ruta = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
            int contPosJson = 0;
            // contPosJson only moves forward: f_str_obtenerArchivoJSON sets it past each match,
            // and to the text length when no match is left, which ends the loop.
            while (contPosJson < p_job_request.ToString().Length)
            {
                string archJson = f_str_obtenerArchivoJSON(p_job_request.ToString(), ref contPosJson, targentFile);
                if (archJson != "{}")
                {
                    JObject jar_archivo = JObject.Parse(archJson);
                    string p_str_ExternalKey_SO ="";
                    // ExternalURL_SO wins over ExternalKey_SO, and only the part after the last
                    // slash is kept as the object key, so .../folder/abc.jpg gives abc.jpg.
                    foreach (var iKey in t_checkKeys)
                    {
                        if (jar_archivo[iKey] != null && jar_archivo[iKey].ToString() != "")
                        {
                            string t_val = jar_archivo[iKey].ToString();
                            p_str_ExternalKey_SO = t_val;
                            if (t_val.Contains("/"))
                            {
                                p_str_ExternalKey_SO = t_val.Substring(t_val.LastIndexOf("/") + 1);
                            }
                            break;
                        }
                    }
                    string t_str_nombreOriginal;
                    // Without FileName, the key itself becomes the base name.
                    if (jar_archivo[fileName] != null && jar_archivo[fileName].ToString() != "")
                    {
                        t_str_nombreOriginal = jar_archivo[fileName].ToString();
                    }
                    else
                    {
                        t_str_nombreOriginal = p_str_ExternalKey_SO;
                    }
                    rta = f_str_crearRegistroArchivo(p_str_tabla, p_str_ExternalKey_SO,
                        ref t_str_nombreOriginal, int.Parse(p_str_idDoc));
                    if (rta == "")
                    {
                        rta = f_str_guardarArchivoFromAWS(p_str_ExternalKey_SO, p_str_tabla, p_str_idDoc, t_str_nombreOriginal, out _);
                    }
                }
            }
            return rta;
        }

        /// <summary>
        /// Extracts from the marker to the end of the enclosing object: the text from one character
        /// before the marker up to, but excluding, the character before the first following },
        /// wrapped in braces. Properties written before the marker are not included, and a match at
        /// position 0 counts as not found.
        /// </summary>
        private string f_str_obtenerArchivoJSON(string p_str_json, ref int p_int_posicion, string p_str_campo)
        {
            string rta = "";
            int p_int_posCampo = p_str_json.IndexOf(p_str_campo, p_int_posicion);
            if (p_int_posCampo > 0)
            {
                string subScrip = p_str_json.Substring(p_int_posCampo - 1);
                int p_int_posFinalCampos = subScrip.IndexOf("}", 0);
                rta = subScrip.Substring(0, p_int_posFinalCampos - 1);
                // The next search starts just after that closing brace.
                p_int_posicion = p_int_posCampo + p_int_posFinalCampos;
            }
            else
            {
                // With no further marker the position jumps to the end so the caller's loop stops,
                // and "{}" is returned, which the caller skips.
                p_int_posicion = p_str_json.Length;
            }
            return "{" + rta + "}";
        }
        public string f_str_guardarArchivoFromAWS(string p_str_nombreArchivoAWS, string t_str_carpeta,
            string p_str_idDoc, string p_str_nombreArchivo, out string p_str_ruta)
        {
            string respuesta = "";
            string t_str_ruta = "INIT";
            try
            {
                // Gets the object using the credentials held in a_str_credencialesClick. The
                // target path is ubicacionSitioPrincipal\archivos\folder\idDoc\name, or the same
                // without idDoc when it is null.
                GetObjectResponse obj_archivo_AWS = f_aws_consultarArchivoAWS(a_str_credencialesClick, p_str_nombreArchivoAWS);
                t_str_ruta = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
                string t_str_carpetaDestino;
                if (p_str_idDoc != null)
                {
                    t_str_carpetaDestino = t_str_ruta + "\\archivos\\" + t_str_carpeta + "\\" + p_str_idDoc;
                    t_str_ruta = t_str_ruta + "\\archivos\\" + t_str_carpeta + "\\" + p_str_idDoc + "\\"  + p_str_nombreArchivo;
                }
                else
                {
                    t_str_carpetaDestino = t_str_ruta + "\\archivos\\" + t_str_carpeta;
                    t_str_ruta = t_str_ruta + "\\archivos\\" + t_str_carpeta + "\\" + p_str_nombreArchivo;
                }
                // The normalized target must stay inside the destination folder; a name such as
                // ..\x.pdf fails the check and the method returns an error message.
                if (!f_bol_rutaDentroDeCarpeta(t_str_ruta, t_str_carpetaDestino))
                {
                    throw new ArgumentException("Nombre de archivo no valido: " + p_str_nombreArchivo);
                }
                obj_archivo_AWS.WriteResponseStreamToFile(t_str_ruta);
                p_str_ruta = t_str_ruta;
                // The bucket object is deleted only once the local file exists. S3 answers a
                // delete with NoContent, which is mapped to an empty, successful result.
                if (File.Exists(t_str_ruta))
                {
                    respuesta = f_aws_borrarArchivoAWS(a_str_credencialesClick, p_str_nombreArchivoAWS);
                }
                if (respuesta.ToLower() == "nocontent") { respuesta = ""; }
            }
            catch (Exception ex)
            {
                // The path in the message shows how far the method got; it still reads INIT if the
                // failure came before the settings were read.
                respuesta = "Error f_str_guardarArchivoFromAWS (" + t_str_ruta + "): " + ex.Message;
                p_str_ruta = null;
            }

            return respuesta;
        }
        private string f_str_consultarCredencialesClick(int p_int_contador)
        {
            string rta = "";
            try
            {
                string urlTokenClick = ConfigurationManager.AppSettings["urlTokenClick"];
                string user = ConfigurationManager.AppSettings["userClick"];
                string password = ConfigurationManager.AppSettings["passwordClick"];
                // Missing settings return at once, without retrying.
                if (string.IsNullOrEmpty(urlTokenClick) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
                {
                    return "Las credenciales del token para el AWS son vacias o null";
                }

                // Uses basic authentication with userClick:passwordClick encoded in Base64;
                // ServicePointManager switches the whole process to TLS 1.2.
                var request = (HttpWebRequest)WebRequest.Create(urlTokenClick);
                string authInfo = user + ":" + password;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                request.Headers["Authorization"] = "Basic " + authInfo;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using var response = (HttpWebResponse)request.GetResponse();
                new StreamReader(response.GetResponseStream(), Encoding.UTF8);

                var dataStream = response.GetResponseStream();
                var reader = new StreamReader(dataStream);
                // The body is kept as it is; its JSON shape is only checked when the S3 helpers
                // parse it.
                a_str_credencialesClick = reader.ReadToEnd();

                reader.Close();
                dataStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                // Retries by recursion: the first call with 0 plus three retries make four
                // attempts in all before the last exception message is returned.
                ++p_int_contador;
                if (p_int_contador <= 3)
                {
                    rta = f_str_consultarCredencialesClick(p_int_contador);
                }
                else
                {
                    rta = "Error f_str_consultarCredencialesClick: " + ex.Message;
                }
            }

            return rta;
        }

        private GetObjectResponse f_aws_consultarArchivoAWS(string p_str_credenciales, string p_str_nombreArchivo)
        {
            JObject jOb_credenciales = JObject.Parse(p_str_credenciales);
            var _bucket_name = jOb_credenciales["Bucket"];
            string _awsBucket = _bucket_name.ToString();
            var _awsAccessKeyId = jOb_credenciales["AccessKeyId"].ToString();
            var _awsSecretKey = jOb_credenciales["SecretAccessKey"].ToString();
            var _sessionToken = jOb_credenciales["Token"].ToString();
            var _SignerRegion = jOb_credenciales["AWSRegion"];

            // The object key is userClick/name with everything up to and including the first @
            // removed, so a user setting name@x with file abc.jpg gives x/abc.jpg; without an @,
            // the whole text is kept.
            var objKey = ConfigurationManager.AppSettings["userClick"] + "/" + p_str_nombreArchivo;
            var keyName = objKey.Substring(objKey.IndexOf('@') + 1);
   
            var directAccessUrl = "";
            try
            {
                var fileTransferUtility =
                new AmazonS3Client(_awsAccessKeyId, _awsSecretKey, _sessionToken, Amazon.RegionEndpoint.GetBySystemName(_SignerRegion.ToString()));


                var request = new GetPreSignedUrlRequest()
                {
                    BucketName = _awsBucket,
                    Expires = DateTime.Now.AddMinutes(5)
                };

                directAccessUrl = fileTransferUtility.GetPreSignedURL(request);
                // Returns the open GetObjectResponse, whose stream the caller writes to disk.
                return fileTransferUtility.GetObject(_bucket_name.ToString(), keyName);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the bucket, region and key details so the caller's
                // message shows which object was requested.
                throw new Exception ("f_aws_consultarArchivoAWS: " + ex.Message + "\nBucket: " + _awsBucket + "\nAccessKeyId: " + _awsAccessKeyId +
                    "\nAWSRegion: " + _SignerRegion + "\nAwsObjKey: " + keyName + "\nAwsObj: " + objKey);
            }
        }

        private string f_aws_borrarArchivoAWS(string p_str_credenciales, string p_str_nombreArchivo)
        {
            JObject jOb_credenciales = JObject.Parse(p_str_credenciales);
            var _bucket_name = jOb_credenciales["Bucket"];
            string _awsBucket = _bucket_name.ToString();
            var _awsAccessKeyId = jOb_credenciales["AccessKeyId"].ToString();
            var _awsSecretKey = jOb_credenciales["SecretAccessKey"].ToString();
            var _sessionToken = jOb_credenciales["Token"].ToString();
            var _SignerRegion = jOb_credenciales["AWSRegion"];

            var objKey = ConfigurationManager.AppSettings["userClick"] + "/" + p_str_nombreArchivo;
            var keyName = objKey.Substring(objKey.IndexOf('@') + 1);
            try
            {
                var clientAWS =
                new AmazonS3Client(_awsAccessKeyId, _awsSecretKey, _sessionToken, Amazon.RegionEndpoint.GetBySystemName(_SignerRegion.ToString()));

                DeleteObjectRequest deleteRequest = new DeleteObjectRequest { BucketName = _awsBucket, Key = keyName };
                DeleteObjectResponse resp = clientAWS.DeleteObject(deleteRequest);
                // Any status other than Accepted is returned as its name; NoContent is the usual
                // reply, and f_str_guardarArchivoFromAWS treats it as success.
                if (resp.HttpStatusCode != System.Net.HttpStatusCode.Accepted)
                {
                    return resp.HttpStatusCode.ToString();
                }
            }
            catch (AmazonS3Exception ex)
            {
                // A missing object becomes FileNotFoundException and other S3 errors are rethrown
                // with a prefix; both reach the catch in f_str_guardarArchivoFromAWS.
                if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new FileNotFoundException();
                }
                else
                {
                    throw new Exception("error en f_aws_borrarArchivoAWS: " + ex.Message);
                }
            }

            return "";
        }

        /// <summary>
        /// Appending a separator to the folder stops sibling names from matching as prefixes:
        /// folder C:\a\12 accepts C:\a\12\f.pdf but not C:\a\123\f.pdf. The comparison ignores
        /// case.
        /// </summary>
        internal static bool f_bol_rutaDentroDeCarpeta(string p_str_ruta, string p_str_carpeta)
        {
            string t_str_carpeta = Path.GetFullPath(p_str_carpeta).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            return Path.GetFullPath(p_str_ruta).StartsWith(t_str_carpeta, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, turning d'x into
        /// d''x; null is returned as null.
        /// </summary>
        private static string f_str_escaparSql(string p_str_valor)
        {
            return p_str_valor == null ? null : p_str_valor.Replace("'", "''");
        }
    }
}
#pragma warning restore IDE0090 // Usar 'new(...)'
#pragma warning restore IDE1006 // Estilos de nombres
