/*
 * Pushes the rows of a DataSet into a SharePoint Online list and, depending on each row's status,
 * attaches files to the matching list item. f_enviarInformacion matches each row of the first
 * table to a list item by its ID field and overwrites the item's other fields. It then calls
 * f_gestionSamm to resolve the related OT document before sp_enviarArchivos or s_enviarCotizacion
 * upload attachments. Both upload paths first call s_buscarCredenciales, which overwrites the
 * shared m_str_urlConsumir, m_str_usuario and m_str_clave fields, so later calls on the same
 * instance use those values. Errors are collected in m_str_resultadoEnvioDatos, and
 * f_manejarRespuesta turns a non-blank value into an exception.
 */
using capadatos.samm_datos;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Security;
using System.Threading;
using BRIVINEX.SAMM_info;
using System.Web.Configuration;
using samcore;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;

namespace Controllers.Clientes.Sincronizacion
{
    /// <summary>
    /// este método se estandarizó para que todos los ids en DATA,DT1... se llamen ID
    /// </summary>
    public class AsistenciaWelvelio_Claro : SistemaIntegrar
    {
        /// <summary>
        /// propiedad con el nombre del nombre fisico de la lista
        /// </summary>
        private string m_str_nombreLista { get; set; }

        private readonly int IDREPORTE = 1;

        /// <summary>
        /// Id of the integration point that f_pathPDFaShare loads with syn_puntoIntegracion.
        /// </summary>
        private readonly int IDPUNTOINTEGRACION = 6;

        /// <summary>
        /// Description stored with the generated PDF on the request; f_bln_existePDF filters on it,
        /// so a request that already has a file with this description does not get the PDF attached
        /// or sent again.
        /// </summary>
        private readonly string DESC_PDF = "Archivo enviado a SharePoint";

        /// <summary>
        /// Passes every argument straight to the base SistemaIntegrar constructor; the base
        /// supplies the URL, user, password and object id fields used here.
        /// </summary>
        public AsistenciaWelvelio_Claro(
            int p_int_idUsuario
            , string p_str_eid
            , string p_str_uid
            , string p_str_usuario, string p_str_clave, string p_str_urlConsumir, int p_int_idObjetoSAMM) : base(p_int_idUsuario, p_str_eid, p_str_uid, p_str_usuario, p_str_clave, p_str_urlConsumir, p_int_idObjetoSAMM)
        {
        }


        /// <summary>
        /// Only the first table is sent, and its name must equal the SharePoint list title. A
        /// missing list item only records a message and the loop goes on, but any exception ends
        /// the loop for the remaining rows.
        /// </summary>
        public override void f_enviarInformacion(DataSet p_dts_datos)
        {
            string s_id = "ID";

            // With no tables, or no ID column in the first table, nothing is sent, but the log at
            // the end is still written.
            if (p_dts_datos.Tables.Count > 0 && p_dts_datos.Tables[0].Columns.Contains(s_id))
            {
                DataTable dtt = p_dts_datos.Tables[0];
                string s_url = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
                try
                {
                    // SharePointOnlineCredentials takes the password as a SecureString, so the
                    // plain m_str_clave is copied into one character at a time.
                    SecureString ss_pwd = new SecureString();
                    // This sets the culture for the whole current thread, not just this call, and
                    // the old culture is not restored afterwards.
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    foreach (char c in m_str_clave)
                    {
                        ss_pwd.AppendChar(c);
                    }
                    using ClientContext ctx = new ClientContext(m_str_urlConsumir);
                    ctx.Credentials = new SharePointOnlineCredentials(m_str_usuario, ss_pwd);
                    // The list title is taken from DataTable.TableName; a table named differently
                    // from the list makes ExecuteQuery fail and lands in the catch.
                    List list = ctx.Web.Lists.GetByTitle(dtt.TableName);
                    foreach (DataRow dr in dtt.Rows)
                    {
                        // Escaping the ID keeps characters such as & or < from breaking the CAML
                        // XML; for ID 123 the value part is <Value Type='text'>123</Value>.
                        string s_qry = @"<View><Query><Where><Eq><FieldRef Name='" + s_id + "'/><Value Type='text'>" + SecurityElement.Escape(dr[s_id].ToString()) + "</Value></Eq></Where></Query></View>";
                        // s_estado is still empty here and is only filled from the estado column
                        // after the item is found, so the log sees "".
                        string s_estado = "";
                        f_generarLog("enviarABClaro", s_qry + Environment.NewLine + s_estado);
                        CamlQuery query = new CamlQuery
                        {
                            ViewXml = s_qry
                        };
                        ListItemCollection item = list.GetItems(query);
                        ctx.Load(item);
                        // This round trip runs the query; item.Count cannot be read before it.
                        ctx.ExecuteQuery();
                        if (item.Count > 0)
                        {
                            // If several items match, only the first one is updated.
                            ListItem listItem = item[0];
                            foreach (DataColumn col in dtt.Columns)
                            {
                                // The ID column is the lookup key and is not written back; every
                                // other column name must exist as a field on the list item.
                                if (col.ColumnName != s_id)
                                {
                                    listItem[col.ColumnName] = dr[col.ColumnName];
                                }
                                // The status column is found case-insensitively, so "Estado" and
                                // "ESTADO" both match; the value is read even though it is also
                                // copied into the item.
                                if (col.ColumnName.ToLower() == "estado")
                                {
                                    s_estado = dr[col.ColumnName].ToString();
                                }
                            }
                            // The field update is committed before any attachment work, so it
                            // stays in SharePoint even if the uploads below throw.
                            listItem.Update();
                            ctx.ExecuteQuery();
                            if (s_estado == "FINALIZADO EJECUTADO" || s_estado == "PENDIENTE POR APROBAR COTIZACION CLARO")
                            {
                                int id_OT;
                                // Returns whether the OT has the required state record and,
                                // through id_OT, the resolved OT id, which is 0 when none was
                                // found.
                                var b_existeFase = f_gestionSamm(dr[s_id].ToString(),out id_OT);
                                                                                                
                                // Process-file attachments need both the finished status and the
                                // state record from f_gestionSamm.
                                if (b_existeFase && s_estado == "FINALIZADO EJECUTADO")
                                {                                  
                                    sp_enviarArchivos(dr[s_id].ToString(), dtt.TableName, id_OT);
                                }
                                // The quote upload does not depend on b_existeFase; it runs for
                                // the pending-quote status alone.
                                if (s_estado == "PENDIENTE POR APROBAR COTIZACION CLARO")
                                {
                                    s_enviarCotizacion(dr[s_id].ToString(), dtt.TableName);
                                }
                            }
                        }
                        else
                        {
                            // Each missing item overwrites this message, so only the last missing
                            // ID is kept, and a later successful row does not clear it.
                            m_str_resultadoEnvioDatos = "La lista para el ID " + dr[s_id].ToString() + " retorna cero items";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The stack trace is stored with the message, and f_manejarRespuesta passes it
                    // on in the exception text.
                    m_str_resultadoEnvioDatos = ex.Message + Environment.NewLine + ex.StackTrace;
                }
            }

            // Written on every path, including when nothing was sent.
            f_generarLog("recibirABClaro", m_str_resultadoEnvioDatos);
        }


        /// <summary>
        /// Runs the base handling first and then fails the call whenever f_enviarInformacion left
        /// any non-blank result text.
        /// </summary>
        public override void f_manejarRespuesta(int p_int_idPuntoIntegracion)
        {
            base.f_manejarRespuesta(p_int_idPuntoIntegracion);

            //si la variable m_str_resultadoEnvioDatos viene vacia quiere que todo fue exitoso
            if (string.IsNullOrEmpty(m_str_resultadoEnvioDatos) || string.IsNullOrWhiteSpace(m_str_resultadoEnvioDatos))
            {
                return;
            }
            else
            { 
                // The "error|" prefix is put in front of the stored message, for example "error|La
                // lista para el ID 5 retorna cero items".
                throw new ApplicationException("error|"+m_str_resultadoEnvioDatos);
            }


        }

        /// <summary>
        /// Polls the request log until no request for that application is waiting for a response,
        /// or until the time limit runs out.
        /// </summary>
        private void s_esperarProcesamiento()
        { 
            long l_tiempoInicial = DateTime.Now.Ticks;
            //hay que esperar que se devuelva nuevamente la respuestatestado            
            bool b_ok = (seg_registroPeticion.f_dttseg_registroPeticiones("aplicacion='f_str_reportarArchivo-clickSoftware' and mensajerespuesta=''", "", "id,fechacreacion", "").Rows.Count == 0);

            // The loop queries the database on every pass without pausing.
            while (!b_ok)
            {
                if (seg_registroPeticion.f_dttseg_registroPeticiones("aplicacion='f_str_reportarArchivo-clickSoftware' and mensajerespuesta=''", "", "id,fechacreacion", "").Rows.Count == 0)
                {
                    b_ok = true;
                }
                // Ticks are 100 ns units, so 50000 ticks is 5 ms after the first check.
                if (DateTime.Now.Ticks > (l_tiempoInicial + 50000))
                {
                    b_ok = true;
                }
            }
        }

        /// <summary>
        /// Public entry point that gives outside callers the same upload as the status-driven path
        /// in f_enviarInformacion.
        /// </summary>
        public void s_enviarArchivos(string p_str_idClaro, string p_str_listaSharePoint, int p_id_OT)
        {
            this.sp_enviarArchivos(p_str_idClaro, p_str_listaSharePoint, p_id_OT);
        }

        /// <summary>
        /// Resolves the OT, optionally generates and registers a PDF, collects the OT's files for
        /// its current state and attaches all of them to the single list item whose ID equals
        /// p_str_idClaro.
        /// </summary>
        private void sp_enviarArchivos(string p_str_idClaro, string p_str_listaSharePoint, int p_id_OT)
        {
            string s_rdl = "";
            string s_pathPDF = "";
            int i_OTenvío = p_id_OT;
            // With no OT id supplied, the first doc_documento_ot row linked to m_int_idObjetoSAMM
            // is used.
            if (p_id_OT == 0)
            {
                DataTable dtt_documentos = doc_documento_ot.f_dttdoc_documento_otes("doc_documento_ot_id_documento=" + m_int_idObjetoSAMM.ToString(), "", "id", "");
                if (dtt_documentos.Rows.Count > 0) {
                    i_OTenvío = (int)dtt_documentos.Rows[0]["id"];
                }

            }
            // Fails before any file or SharePoint work when no OT could be found by either route.
            if (i_OTenvío == 0)
            {
                throw new Exception("no fue posible determinar el id_ot para enviar archivos a sharepoint al id claro " + p_str_idClaro);
            }
            // PDF generation happens only when the rdlEnvioSharePoint setting is not blank.
            if (f_bln_enviarPDF(out s_rdl))
            {
                s_pathPDF = f_pathPDFaShare(i_OTenvío, s_rdl);
            }            
            // The OT's current state code selects which stored files gen_archivo returns.
            string s_estado = new doc_estadoTipoDocumento(new doc_documento(i_OTenvío).a_int_id_estadoTipoDocumento).a_str_estadoTipoDocumento_codigo;
            DataTable dtt_archivos = gen_archivo.f_dtt_obtenerArchivosXEstadoDocumento(i_OTenvío, s_estado, m_int_idUsuario);
            // The generated PDF is added as one more row; only its ruta column is set, which is
            // the only column read below.
            if (s_pathPDF != "")
            {
                DataRow dr = dtt_archivos.NewRow();
                dr["ruta"] = s_pathPDF;
                dtt_archivos.Rows.Add(dr);
            }
            if (dtt_archivos.Rows.Count > 0)
            {
                string[] s_adjuntos = new string[dtt_archivos.Rows.Count];
                int idx = 0;
                // Each relative ruta is appended to this base location, so the final path is the
                // setting value followed directly by the stored path.
                string s_ruta = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
                foreach (DataRow dr in dtt_archivos.Rows)
                {
                    s_adjuntos[idx] = s_ruta + dr["ruta"].ToString();
                    idx++;
                }
                // Replaces the URL, user and password fields with those of the integration point
                // named like the list; if none is found, the current values stay.
                s_buscarCredenciales(p_str_listaSharePoint);
                // An empty URL skips the upload without an error or a log entry.
                if (m_str_urlConsumir != "")
                {

                    f_generarLog("enviarAdjClaro", "cantidad archivos:" + dtt_archivos.Rows.Count.ToString() + " - idsamm:" + m_int_idObjetoSAMM.ToString());

                    string s_query = @"<View><Query><Where><Eq><FieldRef Name='ID'/><Value Type='text'>" + SecurityElement.Escape(p_str_idClaro) + "</Value></Eq></Where></Query></View>";

                    SecureString ss_pwd = new SecureString();
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    foreach (char c in m_str_clave)
                    {
                        ss_pwd.AppendChar(c);
                    }
                    using ClientContext ctx = new ClientContext(m_str_urlConsumir);
                    ctx.Credentials = new SharePointOnlineCredentials(m_str_usuario, ss_pwd);
                    List list = ctx.Web.Lists.GetByTitle(p_str_listaSharePoint);
                    CamlQuery query = new CamlQuery
                    {
                        ViewXml = s_query
                    };
                    ListItemCollection item = list.GetItems(query);
                    ctx.Load(item);
                    ctx.ExecuteQuery();
                    // Exactly one matching item is required; zero or several matches throw with
                    // the query in the message.
                    if (item.Count == 1)
                    {
                        ListItem listItem = item[0];
                        foreach (string s_ar in s_adjuntos)
                        {
                            AttachmentCreationInformation attInfo = new AttachmentCreationInformation();
                            // The attachment name is the text after the last slash or backslash,
                            // for example "...\temp\OT_55.pdf" gives "OT_55.pdf"; a path with
                            // neither keeps the whole string.
                            attInfo.FileName = s_ar.Substring(s_ar.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                            // Each file is read fully into memory, and a missing file throws
                            // before anything is sent.
                            attInfo.ContentStream = new MemoryStream(File.ReadAllBytes(s_ar??""));
                            listItem.AttachmentFiles.Add(attInfo);
                            ctx.Load(listItem.AttachmentFiles);
                        }
                        // All queued attachments go to SharePoint in this single request.
                        ctx.ExecuteQuery();
                    }
                    else
                    {
                        throw new Exception("s_enviarArchivos: no se encuentra lista unica con query: " + s_query);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the OT's files to the list item whose ID equals p_str_idClaro; unlike
        /// sp_enviarArchivos it never generates a PDF and picks files by type rather than by state.
        /// </summary>
        public void s_enviarCotizacion(string p_str_idClaro, string p_str_listaSharePoint)
        {
            int i_OTenvío = 0;

            //hay que validar que  m_int_idObjetoSAMM no sea un documento de COTClaro
            if (m_int_idObjetoSAMM > 0 && (new doc_documento(m_int_idObjetoSAMM).a_int_id_tipodocumento() == (int)enu_tipoDocumento.ot))
            {
                i_OTenvío = m_int_idObjetoSAMM;
            }
            if (i_OTenvío == 0)
            {
                DataTable dtt_consecutivo = doc_documento_ot.f_dttdoc_documento_otes("doc_documento_ot_id_documento=" + m_int_idObjetoSAMM.ToString(), "", "id", "");
                if (dtt_consecutivo.Rows.Count > 0) {
                    i_OTenvío = (int)dtt_consecutivo.Rows[0]["id"];
                }
            }
            if (i_OTenvío == 0)
            {
                throw new Exception("no fue posible determinar el id_ot para enviar archivos a sharepoint al id claro " + p_str_idClaro);
            }
            string s_estado = new doc_estadoTipoDocumento(new doc_documento(i_OTenvío).a_int_id_estadoTipoDocumento).a_str_estadoTipoDocumento_codigo;
            // Selects files of types 0 and 9 for the OT and builds ruta in the query; for OT 42
            // and file "cot.pdf" ruta is "\archivos\doc_documento_ot\42\cot.pdf".
            DataTable dtt_archivos = gen_archivo.f_dttgen_archivos("idobjeto=" + i_OTenvío + " and id_tipoarchivo in(0,9)", "", "'\\archivos\\doc_documento_ot\\" + i_OTenvío + "\\'+archivo ruta ", "");
            if (dtt_archivos.Rows.Count > 0)
            {
                string[] s_adjuntos = new string[dtt_archivos.Rows.Count];
                int idx = 0;
                string s_ruta = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"];
                foreach (DataRow dr in dtt_archivos.Rows)
                {
                    s_adjuntos[idx] = s_ruta + dr["ruta"].ToString();
                    idx++;
                }
                s_buscarCredenciales(p_str_listaSharePoint);
                // As in sp_enviarArchivos, no resolved URL means the upload is silently skipped.
                if (m_str_urlConsumir != "")
                {

                    f_generarLog("enviarCOTClaro", "cantidad archivos:" + dtt_archivos.Rows.Count.ToString() + " - idsamm:" + m_int_idObjetoSAMM.ToString());

                    string s_query = @"<View><Query><Where><Eq><FieldRef Name='ID'/><Value Type='text'>" + SecurityElement.Escape(p_str_idClaro) + "</Value></Eq></Where></Query></View>";

                    SecureString ss_pwd = new SecureString();
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    foreach (char c in m_str_clave)
                    {
                        ss_pwd.AppendChar(c);
                    }
                    using ClientContext ctx = new ClientContext(m_str_urlConsumir);
                    ctx.Credentials = new SharePointOnlineCredentials(m_str_usuario, ss_pwd);
                    List list = ctx.Web.Lists.GetByTitle(p_str_listaSharePoint);
                    CamlQuery query = new CamlQuery
                    {
                        ViewXml = s_query
                    };
                    ListItemCollection item = list.GetItems(query);
                    ctx.Load(item);
                    ctx.ExecuteQuery();
                    // A single matching item is required here too; any other count throws.
                    if (item.Count == 1)
                    {
                        ListItem listItem = item[0];
                        foreach (string s_ar in s_adjuntos)
                        {
                            AttachmentCreationInformation attInfo = new AttachmentCreationInformation();
                            attInfo.FileName = s_ar.Substring(s_ar.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                            attInfo.ContentStream = new MemoryStream(File.ReadAllBytes(s_ar ?? ""));
                            listItem.AttachmentFiles.Add(attInfo);
                            ctx.Load(listItem.AttachmentFiles);
                        }
                        ctx.ExecuteQuery();
                    }
                    else
                    {
                        throw new Exception("s_enviarCotizacion: no se encuentra lista unica con query: " + s_query);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the integration point whose name equals the list name and, when exactly one
        /// exists with a valid system, takes its URL, user and password.
        /// </summary>
        private void s_buscarCredenciales(string p_str_listaSharePoint)
        {
            // Doubling single quotes keeps the name inside the SQL string literal, so "Lista'A" is
            // searched as 'Lista''A'.
            DataTable dtt_punto = syn_puntoIntegracion.f_dttsyn_puntoIntegraciones("puntoIntegracion='" + (p_str_listaSharePoint ?? "").Replace("'", "''") + "'", "", "id,urlConsumir,id_sistemaIntegrar", m_str_eid);
            if (dtt_punto.Rows.Count == 1)
            {
                syn_sistemaIntegrar syn_sistemaIntegrar = new syn_sistemaIntegrar((int)dtt_punto.Rows[0]["id_sistemaIntegrar"]);
                // An id of 0 or less is treated as no system, and the fields are left as they
                // were.
                if (syn_sistemaIntegrar.a_int_id > 0)
                {
                    m_str_urlConsumir = dtt_punto.Rows[0]["urlConsumir"].ToString();
                    m_str_clave = syn_sistemaIntegrar.a_str_clave;
                    m_str_usuario = syn_sistemaIntegrar.a_str_usuario;
                }
            }
        }

        /// <summary>
        /// Returns false and an empty report code when rdlEnvioSharePoint is blank; otherwise
        /// returns true with the setting's value as the report code.
        /// </summary>
        public bool f_bln_enviarPDF(out string p_str_rdl)
        {
            string s_rdlc = ConfigurationManager.AppSettings["rdlEnvioSharePoint"];
            p_str_rdl = "";
            if (string.IsNullOrEmpty(s_rdlc) || string.IsNullOrWhiteSpace(s_rdlc))
                return false;
            p_str_rdl = s_rdlc;
            return true;

        }

        /// <summary>
        /// Generates the OT report through the web service, attaches it once to the related request
        /// and returns its path relative to the site, or "" when nothing is to be sent.
        /// </summary>
        private string f_pathPDFaShare(int p_int_idOT, string p_str_rdlc)
        {
            info_sammWeb tmp_info = new info_sammWeb();
            string s_urlREstapi = WebConfigurationManager.AppSettings["sitioSammWeb"];
            string valoresDecl = "{\"reporte_codigo\":\"" + p_str_rdlc + "\",\"campoReporte\":[" + "{\"campo\": \"id\",\"valor\": \"" + p_int_idOT.ToString() + "\"}]}";
            tmp_info.Url = s_urlREstapi + "servicios/cli/info_sammWeb.asmx";
            // The report id is found by looking up the report code in rep_reporte before the
            // service call.
            string s_path = tmp_info.f_str_pathReporteDocumento(p_int_idOT, new ConsultaBD().f_int_buscarValor("reporte_codigo", p_str_rdlc, "rep_reporte"), m_str_eid);
            if (File.Exists(s_path))
            {
                string nombreSistema = new syn_puntoIntegracion(IDPUNTOINTEGRACION).a_str_puntoIntegracion;
                doc_documento o_general = new doc_documento(p_int_idOT);
                // a_int_id_documento of the OT is its parent document; a parent of 0 means there
                // is no request to attach to.
                if (o_general.a_int_id_documento > 0)
                {
                    doc_documento o_documento = new doc_documento(o_general.a_int_id_documento);

                    string strCodigo = ""; int idSol = 0;
                    // When the parent is a request it is used directly; otherwise the parent's own
                    // parent is taken as the request.
                    if (o_documento.a_int_id_tipodocumento() == (int)enu_tipoDocumento.solicitud)
                    {
                        strCodigo = o_documento.a_str_documento_codigo;
                        idSol = o_documento.a_int_id;
                    }
                    else
                    {
                        strCodigo = new doc_documento_solicitud(o_documento.a_int_id_documento).a_str_documento_codigo;
                        idSol = o_documento.a_int_id_documento;
                    }
                    // An existing PDF with DESC_PDF on the request skips the attach and makes the
                    // method return "", so the PDF is neither attached nor sent twice.
                    if (strCodigo != "" && idSol > 0 && !f_bln_existePDF(idSol))
                    {
                        s_adjuntarEnSol(s_path, idSol);
                        // The path must contain "\archivos\temp", because IndexOf would return -1
                        // and Remove would throw; "D:\web\archivos\temp\r.pdf" becomes
                        // "\archivos\temp\r.pdf".
                        return s_path.Remove(0, s_path.IndexOf(@"\archivos\temp"));
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// True when any file registered on the request has the description DESC_PDF.
        /// </summary>
        private bool f_bln_existePDF(int idSolicitud)
        {
            IArchivo ar = FabricaArchivo.f_obj_obtenerArchivo();
            return ar.p_dtt_archivosXTabla("doc_documento_solicitud", idSolicitud).Select("descripcion='" + DESC_PDF + "'").Length > 0;
        }

        /// <summary>
        /// Uploads the file as base64 to the request's files and stores it in the request's folder
        /// instead of the temp folder; a non-empty result from the loader is raised as an
        /// exception.
        /// </summary>
        private void s_adjuntarEnSol(string p_str_ar, int p_idSol)
        {
            IArchivo ar = FabricaArchivo.f_obj_obtenerArchivo();
            string binaryDoc = Convert.ToBase64String(
                                    File.ReadAllBytes(p_str_ar));
            // The file name is the text after the last backslash, for example "r.pdf" from
            // "...\temp\r.pdf".
            string strFileName = p_str_ar.Substring(p_str_ar.LastIndexOf(@"\") + 1, (p_str_ar.Length - (p_str_ar.LastIndexOf(@"\") + 1)));
            string strResultado = ar.f_str_cargarArchivo(
                                    p_idSol
                                    , "doc_documento_solicitud"
                                    , DESC_PDF
                                    , binaryDoc
                                    , strFileName
                                    , p_str_ar.Replace(strFileName, "").Replace(@"\temp", @"\doc_documento_solicitud\" + p_idSol.ToString())
                                    , false
                                    , m_int_idUsuario
                                    , m_str_uid
                                    , m_str_eid);
            if (strResultado != "")
            {
                throw new Exception("s_adjuntarEnSol.f_str_cargarArchivo" + strResultado);
            }
        }

        /// <summary>
        /// Finds the OT for the external code and reports whether that OT has a state record with
        /// motive 1014; p_int_idOT is always set, and is 0 when no OT was found.
        /// </summary>
        private bool f_gestionSamm(string p_strCodClaro, out int p_int_idOT)
        {
            int i_OT = 0;
            bool b_retorna = false;
            //hay que validar que  m_int_idObjetoSAMM no sea un documento de COTClaro
            if (m_int_idObjetoSAMM > 0 && (new doc_documento(m_int_idObjetoSAMM).a_int_id_tipodocumento() == (int)enu_tipoDocumento.ot))
            {
                i_OT = m_int_idObjetoSAMM;
            }
            if (i_OT == 0)
            {
                // The fallback matches OTs whose parent document code equals the external code,
                // with quotes doubled for the SQL literal, and takes the first row.
                DataTable dtt_ot = doc_documento_ot.f_dttdoc_documento_otes("doc_documento_ot_doc_documento_padre_documento_codigo='" + (p_strCodClaro ?? "").Replace("'", "''") + "'", "", "id", "");
                if (dtt_ot.Rows.Count > 0)
                {
                    i_OT = (int)dtt_ot.Rows[0]["id"];
                }
            }
            if (i_OT > 0)
            {
                DataTable dtt = doc_documento_estadoTipoDocumento.f_dttdoc_documento_estadoTipoDocumentos("id_documento=" + i_OT + " and id_motivoestado=1014", "", "id", "");
                b_retorna =  dtt.Rows.Count > 0;
            }

            p_int_idOT = i_OT;
            return b_retorna;
        }


    }
}
