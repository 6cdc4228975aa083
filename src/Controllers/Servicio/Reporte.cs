/*
 * Turns JSON requests from a mobile field-service app into stored records. It creates technical
 * reports with time entries, signatures, checklist answers, hour-meter readings, expenses, pending
 * and delivered parts and evaluations. It also attaches images and keeps autosave text files under
 * plantillas\soporte\autoguardadoapp. The fields a_int_idOT and a_int_idReporte are shared state:
 * the public entry methods set them first and every private helper reads them, so helpers only
 * give correct results after those ids are in place. Each step reports through a "prefix|detail"
 * string (ok|, error|, schema|, info|). These strings are chained or concatenated and finally
 * wrapped into response JSON by f_job_armarRespuesta.
 */
namespace Controllers.Servicio
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Web;
    using capadatos.samm_datos;
    using Controllers.Miscelanea;
    using Miscelanea = Controllers.Miscelanea;
    using Newtonsoft.Json.Linq;
    using samcore;
    using samm_logica;

    /// <summary>
    /// todo lo que tenga que ver con el reporte despues del servicio
    /// </summary>
    public class Reporte : IReporte
    {
        /// <summary>
        /// id ot procesada
        /// </summary>
        private int a_int_idOT;

        /// <summary>
        /// Id of the technical report being processed. f_str_crearReporte sets it once the report
        /// exists, and f_str_actualizarArchivoServicio sets it from the request when the request
        /// carries a positive id_reporte. Attachments, checklist rows, signatures, pending parts
        /// and the hour-meter trace all link to it.
        /// </summary>
        private int a_int_idReporte;

        /// <summary>
        /// id del usuario que llama la clase
        /// </summary>
        /// <value>Valor idUsuario</value>
        public int m_int_idUsuario { get; set; }

        /// <summary>
        /// eid del que hace la peticion
        /// </summary>
        /// <value>Valor eid</value>
        public string m_str_eid { get; set; }

        /// <summary>
        /// id de la peticion del que llama la clase
        /// </summary>
        /// <value>Valor uid</value>
        public string m_str_uid { get; set; }

        /// <summary>
        /// clase de consulta a bd.
        /// </summary>
        private readonly ConsultaBD a_consultaBD;
        /// <summary>
        /// Helper built once in the constructor with the same user, eid and uid. Later methods use
        /// it to build response JSON, convert rows and read autosave files.
        /// f_str_actualizarArchivoServicio and f_str_crearReporte create their own separate
        /// instance instead of using this one.
        /// </summary>
        private Miscelanea.IMiscelaneaWS m_miscelanea;

        /// <summary>
        ///  esencial para el trabajo de recibir un Reporte
        /// </summary>
        /// <param name="p_int_idUsuario">idUsuario</param>
        /// <param name="p_str_eid">idEmpresa</param>
        /// <param name="p_str_uid">idpeticion</param>
        public Reporte(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            // The three caller properties are assigned before the helper objects are built,
            // because MiscelaneaWS receives exactly these values.
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
            m_miscelanea = new Miscelanea.MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            a_consultaBD = new ConsultaBD();
        }

        /// <summary>
        /// Stores one image sent under the node reporteServicioArchivo. If the request has no
        /// id_atributo, the image becomes a general OT attachment. If it is an autosave of a
        /// non-signature attribute, the whole request is written to an autosave file to be replayed
        /// later. Otherwise the image is stored against the attribute. f_str_cargarArchivoAtributo
        /// calls this method again for each replayed file, with p_bol_esAutoguardado left false, so
        /// replays always take the attribute-saving path. If the node is absent, no message is set
        /// and the response is built from an empty string.
        /// </summary>
        public string f_str_actualizarArchivoServicio(string p_str_request, bool p_bol_esAutoguardado = false)
        {
            string l_str_out = "";
            IMiscelaneaWS l_misc = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            string l_str_nodo = "reporteServicioArchivo";
            string l_descripcion = "SinNombre";
            int id_atributo = 0;
            // JObject.Parse throws on text that is not a JSON object. Nothing in this method
            // catches it, so the exception reaches the caller.
            JObject l_job_request = JObject.Parse(p_str_request);
            if (l_job_request.SelectToken(l_str_nodo) != null)
            {
                // The node is re-parsed from its text, so it must itself be a JSON object; any
                // other kind of value makes the parse throw.
                JObject l_job_reporteServicioArchivo = JObject.Parse(l_job_request.SelectToken(l_str_nodo).ToString());
                if (l_job_reporteServicioArchivo.SelectToken("imagen") != null)
                {
                    // An empty string means both id_ot and id_reporte are present. Otherwise the
                    // schema message becomes the result and no ids are read.
                    l_str_out = fp_str_validarCampos(l_job_reporteServicioArchivo, l_str_nodo);
                    if (l_str_out == "")
                    {
                        // Only positive ids replace the shared fields. A replayed file carrying
                        // id_ot 0 keeps the OT already in use: for example, with a_int_idOT at 120
                        // and id_ot 0 in the file, a_int_idOT stays 120. A non-numeric value makes
                        // int.Parse throw.
                        a_int_idOT = int.Parse(l_job_reporteServicioArchivo.SelectToken("id_ot").ToString()) > 0 ? int.Parse(l_job_reporteServicioArchivo.SelectToken("id_ot").ToString()) : a_int_idOT;
                        a_int_idReporte = int.Parse(l_job_reporteServicioArchivo.SelectToken("id_reporte").ToString()) > 0 ? int.Parse(l_job_reporteServicioArchivo.SelectToken("id_reporte").ToString()) : a_int_idReporte;
                        // Without a description the default "SinNombre" is used. It ends up in the
                        // stored file name and in the file's description.
                        if (l_job_reporteServicioArchivo.SelectToken("descripcion") != null && l_job_reporteServicioArchivo.SelectToken("descripcion").ToString() != "")
                        {
                            l_descripcion = l_job_reporteServicioArchivo.SelectToken("descripcion").ToString();
                        }

                        // The image must arrive as an object whose base64 member holds the data. A
                        // plain string in imagen does not match this shape.
                        JObject jOverview = JObject.Parse(l_job_reporteServicioArchivo.SelectToken("imagen").ToString());
                        if (jOverview.SelectToken("base64") != null && jOverview.SelectToken("base64").ToString() != "")
                        {
                            string l_str_imagen = jOverview.SelectToken("base64").ToString();
                            JToken id_atributo_1 = l_job_reporteServicioArchivo["id_atributo"];
                            // id_lista falls back to 0 when it is absent or empty. A present value
                            // is cast to int, which throws if the token cannot be converted to an
                            // integer.
                            int id_lista = l_job_reporteServicioArchivo["id_lista"] != null && l_job_reporteServicioArchivo["id_lista"].ToString() != "" ? (int)l_job_reporteServicioArchivo["id_lista"] : 0;
                            // A missing or empty id_atributo selects the general OT attachment
                            // path, whatever the autosave flag says.
                            if (id_atributo_1 == null || id_atributo_1.ToString() == "")
                            {
                                l_str_out = fp_str_guardarArchivoAdjunto(l_str_imagen, l_descripcion);
                            }
                            else if (p_bol_esAutoguardado && id_atributo_1 != null && id_atributo_1.ToString() != "")
                            {
                                // The attribute is loaded only to learn its type. That type
                                // decides between writing an autosave file and storing a signature
                                // right away.
                                var obj_atributo = new cat_atributo(int.Parse(id_atributo_1.ToString()), m_int_idUsuario);

                                // todo lo que no sea firma no se guarda, solo se guarda el autoguardado de cada parte, con el nombre de la orden (1.txt el reporte, 1att.txt los archivos adjuntos que no estén en el atributo)
                                if (obj_atributo.a_int_id_tipoAtributo != (int)cat_atributo.e_str_tipoAtributoDato.Firma)
                                {
                                    // id_programacion is required on this path. If it is absent,
                                    // the ToString call on the null token throws before any file
                                    // is written.
                                    int l_int_idProgramacion = int.Parse(l_job_reporteServicioArchivo["id_programacion"].ToString());
                                    // Builds the file name from programming, list and attribute
                                    // ids. For programming 15, list 3 and attribute 42 the name is
                                    // "15_3_42", stored as 15_3_42.txt inside folder 15.
                                    // f_str_cargarArchivoAtributo later replays that folder for
                                    // the report whose idmob is 15.
                                    string l_str_nombre = l_int_idProgramacion.ToString() + "_" + l_job_reporteServicioArchivo["id_lista"].ToString() + "_" + obj_atributo.a_int_id.ToString();
                                    // The full request is stored, not just the image, so a later
                                    // replay can pass the file straight back into this method.
                                    l_str_out = f_str_generarAutoguardado(l_str_nombre, p_str_request, l_int_idProgramacion.ToString());
                                }
                                else
                                {
                                    // Signatures are stored at once even during autosave. The
                                    // attribute already loaded is passed in so it is not read a
                                    // second time.
                                    l_str_out = fp_str_guardarArchivoAtributo(l_str_imagen, obj_atributo.a_int_id, l_descripcion, obj_atributo, id_lista);
                                    if (l_str_out.StartsWith("ok|"))
                                    {
                                        // On success the number after the first bar becomes the
                                        // id_atributo value sent back in the response.
                                        id_atributo = int.Parse(l_str_out.Split('|')[1]);
                                    }
                                }
                            }
                            else
                            {
                                // Non-autosave calls, including replays, pass null, so
                                // fp_str_guardarArchivoAtributo loads the attribute by id itself.
                                l_str_out = fp_str_guardarArchivoAtributo(l_str_imagen, int.Parse(id_atributo_1.ToString()), l_descripcion, null, id_lista);
                                if (l_str_out.StartsWith("ok|"))
                                {
                                    id_atributo = int.Parse(l_str_out.Split('|')[1]);
                                }
                            }

                            // Any result without the ok| prefix is prefixed with error|, even one
                            // that already has it. For example, "error|reporteNoExiste" becomes
                            // "error|error|reporteNoExiste".
                            if (!l_str_out.StartsWith("ok|"))
                            {
                                l_str_out = "error|" + l_str_out;
                            }
                        }
                        else
                        {
                            // The imagen object exists but carries no usable base64 value.
                            l_str_out = "schema|imagenRequerida";
                        }
                    }
                }
                else
                {
                    // Reached when the node has no imagen member at all.
                    l_str_out = "schema|requeridoNodo: " + l_str_nodo;
                }
            }

            // id_atributo stays 0 unless an attribute save returned "ok|<number>"; that number is
            // sent as the response id.
            return l_misc.f_job_armarRespuesta(null, l_str_out, id_atributo).ToString();
        }

        /// <summary>
        /// genera un autoguardado temporal por programación (orden)
        /// </summary>
        /// <param name="p_str_nombre">nombre de archivo</param>
        /// <param name="p_str_contenido">json a guardar</param>
        /// <param name="t_str_carpeta">carpeta de la tarea</param>
        /// <returns>respuesta</returns>
        private string f_str_generarAutoguardado(string p_str_nombre, string p_str_contenido, string t_str_carpeta)
        {
            // Stores the text under plantillas\soporte\autoguardadoapp\<folder>, where the folder
            // is the programming id; that is the folder f_str_cargarArchivoAtributo later lists.
            var l_str_out = p_str_nombre + ".txt";
            string l_str_carpeta = "plantillas\\soporte\\autoguardadoapp\\" + t_str_carpeta;

            var l_str_error = FabricaArchivo.f_obj_obtenerArchivo().f_str_crearYalamacenarTxt(l_str_out, l_str_carpeta, p_str_contenido);
            // Any non-empty text from the file helper is returned as it is. The caller then
            // prefixes it with error|.
            if (l_str_error != string.Empty)
            {
                return l_str_error;
            }

            // "ok|" with nothing after the bar means success to f_str_actualizarArchivoServicio,
            // which then leaves id_atributo at 0.
            return "ok|";
        }

        /// <summary>
        /// Checks both required ids and gathers every missing one into a single message. With both
        /// absent the result is "schema|No existe el campo id_ot en &lt;nodo&gt;;No existe el campo
        /// id_reporte en &lt;nodo&gt;". With only id_reporte absent, the message starts with the
        /// semicolon.
        /// </summary>
        private string fp_str_validarCampos(JObject p_job_reporteServicioArchivo, string strNodo)
        {
            string l_str_out = "";
            if (p_job_reporteServicioArchivo.SelectToken("id_ot") == null)
            {
                l_str_out = "No existe el campo id_ot en " + strNodo;
            }

            if (p_job_reporteServicioArchivo.SelectToken("id_reporte") == null)
            {
                l_str_out += ";No existe el campo id_reporte en " + strNodo;
            }

            if (l_str_out != "")
            {
                l_str_out = "schema|" + l_str_out;
            }

            return l_str_out;
        }

        /// <summary>
        /// Stores a general OT image under the configured site root at
        /// archivos\doc_documento_ot\&lt;idOT&gt;\. The file name is the description, the current
        /// tick count and .png, so two uploads with the same description get different names.
        /// </summary>
        private string fp_str_guardarArchivoAdjunto(string p_strImagen, string p_strDescripcion)
        {
            string l_str_out = "";
            string l_tabla = "doc_documento_ot";
            string l_strNombrearchivo = p_strDescripcion + "_" + DateTime.Now.Ticks.ToString() + ".png";
            string l_str_rutaArchivo = $@"{ConfigurationManager.AppSettings["ubicacionSitioPrincipal"]}\archivos\{l_tabla}\{a_int_idOT}\";

            var l_calArchivo = FabricaArchivo.f_obj_obtenerArchivo();

            // The upload is accepted only if a programming row links the current report to the
            // current OT. Otherwise the result is "error|reporteNoExiste".
            if (ort_programacion.f_dttort_programaciones("id_reportetecnico=" + a_int_idReporte.ToString() + " and [id_documento.ot]=" + a_int_idOT.ToString(), "", "id", m_str_eid).Rows.Count > 0)
            {
                // f_str_cargarArchivo signals success with an empty string, which the check below
                // turns into an ok message.
                l_str_out = l_calArchivo.f_str_cargarArchivo(a_int_idOT, l_tabla, p_strDescripcion, p_strImagen, l_strNombrearchivo, l_str_rutaArchivo, false, m_int_idUsuario, m_str_uid, m_str_eid);
            }
            else
            {
                l_str_out = "error|reporteNoExiste";
            }

            if (l_str_out == "")
            {
                // f_str_archivosApp finds these uploads again by searching logged responses for
                // the text "id_reporte:<n>" followed by a quote. Changing this wording stops those
                // images from being listed in f_str_detalleServicio.
                l_str_out = "ok|id_ot:" + a_int_idOT.ToString() + " id_reporte:" + a_int_idReporte.ToString();
            }

            return l_str_out;
        }

        /// <summary>
        /// Uses the attribute passed in when there is one and loads it by id only when it is null.
        /// It then sends signature attributes to the signing routine and every other type to the
        /// file routine.
        /// </summary>
        private string fp_str_guardarArchivoAtributo(string p_str_imagen, int p_int_idAtributo, string p_str_descripcion, cat_atributo p_obj_atributo, int p_int_idLista)
        {
            cat_atributo l_obj_atributo = p_obj_atributo;
            if (p_obj_atributo == null)
            {
                l_obj_atributo = new cat_atributo(p_int_idAtributo, m_int_idUsuario);
            }

            if (l_obj_atributo.a_int_id_tipoAtributo == (int)cat_atributo.e_str_tipoAtributoDato.Firma)
            {
                return f_str_guardarArchivoAtributoFirma(p_str_imagen, l_obj_atributo, p_str_descripcion, p_int_idLista);
            }
            else
            {
                return f_str_guardarArchivoAtributoNoFirma(p_str_imagen, l_obj_atributo, p_str_descripcion, p_int_idLista);
            }
        }

        /// <summary>
        /// Stores an attribute image for the report under
        /// archivos\ort_reporteTecnico\&lt;idReporte&gt;\. The file is named after the attribute,
        /// so each attribute holds one current image per report. An earlier file with that name is
        /// deactivated before the new one is uploaded. The equipoAtributo row for report and
        /// attribute is then inserted or updated.
        /// </summary>
        private string f_str_guardarArchivoAtributoNoFirma(string p_str_imagen, cat_atributo p_obj_atributo, string p_str_descripcion, int p_int_idLista)
        {
            string l_str_out;
            string l_tabla = "ort_reporteTecnico";
            int id_equipoAtributo = 0;
            int id_archivo = 0;
            string l_strNombrearchivo = p_obj_atributo.a_str_atributo + ".png";

            // Looks for an existing equipoAtributo row for this report and attribute. When there
            // is none, id_equipoAtributo stays 0, which leads to an insert further down.
            var l_dttEquipoAtributo = equ_equipoAtributo.f_dttequ_equipoAtributos(a_int_idReporte.ToString() + "=id_reporteTecnico and id_atributo = " + p_obj_atributo.a_int_id.ToString(), "", "id", m_str_eid);

            if (l_dttEquipoAtributo.Rows.Count > 0)
            {
                id_equipoAtributo = int.Parse(l_dttEquipoAtributo.Rows[0]["id"].ToString());
            }

            // Dots in the table name are replaced with underscores for the folder name;
            // ort_reporteTecnico has none, so it is used as written.
            string l_str_rutaArchivo = $@"{ConfigurationManager.AppSettings["ubicacionSitioPrincipal"]}\archivos\{l_tabla.Replace('.', '_')}\{a_int_idReporte}\";

            // Single quotes in the file name are doubled so the name can sit inside the quoted
            // filter literal.
            var l_tabla_archivos = gen_archivo.f_dttgen_archivos(string.Format("idObjeto={0} and tabla = '{1}' and archivo = '{2}'", a_int_idReporte, l_tabla, l_strNombrearchivo.Replace("'", "''")), "", "id", m_str_eid);

            if (l_tabla_archivos.Rows.Count > 0)
            {
                id_archivo = int.Parse(l_tabla_archivos.Rows[0]["id"].ToString());
                // Only the first matching earlier file is deactivated, through f_strActivar with
                // a_bol_active set to false.
                gen_archivo l_obj_archivo = new gen_archivo(id_archivo, m_int_idUsuario);
                l_obj_archivo.a_bol_active = false;
                l_obj_archivo.f_strActivar();
            }

            // The upload happens whether or not an earlier file was found. An empty result means
            // success and leads to the attribute row being written.
            l_str_out = FabricaArchivo.f_obj_obtenerArchivo().f_str_cargarArchivo(a_int_idReporte, l_tabla, p_str_descripcion, p_str_imagen, l_strNombrearchivo, l_str_rutaArchivo, false, m_int_idUsuario, m_str_uid, m_str_eid);

            if (l_str_out == "")
            {
                // Built from id_equipoAtributo, which is 0 when no row was found. The a_int_id
                // test below then picks insert or update.
                equ_equipoAtributo l_obj_equipoAtributo = new equ_equipoAtributo(id_equipoAtributo, m_int_idUsuario);
                l_obj_equipoAtributo.a_str_equipoAtributo = p_str_descripcion;
                l_obj_equipoAtributo.a_int_id_atributo = p_obj_atributo.a_int_id;
                l_obj_equipoAtributo.a_int_id_documento_ot = a_int_idOT;
                l_obj_equipoAtributo.a_int_id_reporteTecnico = a_int_idReporte;
                l_obj_equipoAtributo.a_int_id_pruebaCheckList = p_int_idLista;
                // The equipment comes from the OT record, which is loaded here with -1 in place of
                // a user id.
                l_obj_equipoAtributo.a_int_id_equipo = new doc_documento_ot(a_int_idOT, -1).a_int_id_equipo;
                if (l_obj_equipoAtributo.a_int_id == 0)
                {
                    l_obj_equipoAtributo.f_strInsertar(m_str_uid, m_str_eid);
                }
                else
                {
                    l_obj_equipoAtributo.f_strActualizar();
                }

                // The id returned is id_archivo: the id of the file deactivated above, or 0 when
                // none existed, not the id of the file just uploaded.
                l_str_out = "ok|" + id_archivo.ToString();
            }

            return l_str_out;
        }

        /// <summary>
        /// Signs one attribute by taking the first equipoAtributo row of this report and OT that
        /// still has id_atributo 0. f_str_guardarFirma inserts cantidadFirmas such rows, so each
        /// signature uses up one of them. When none is left, an error naming equ_equipoAtributo is
        /// returned. f_str_guardarFirma must therefore run before any signature attribute arrives.
        /// </summary>
        private string f_str_guardarArchivoAtributoFirma(string p_str_firmaImagen, cat_atributo p_obj_atributo, string p_str_descripcion, int p_int_id_lista)
        {
            string l_str_out;
            string l_str_tabla = "appsamm";
            string l_str_formato = "base64";
            var l_dttPruebasCheckList = equ_equipoAtributo.f_dttequ_equipoAtributos($@"id_reporteTecnico = {a_int_idReporte} and [id_documento.ot] = {a_int_idOT} and id_atributo = 0", "", "top 1 id", m_str_eid);
            if (l_dttPruebasCheckList.Rows.Count == 1)
            {
                equ_equipoAtributo l_obj_equipoAtributo = new equ_equipoAtributo(int.Parse(l_dttPruebasCheckList.Rows[0]["id"].ToString()), m_int_idUsuario);
                // The placeholder row is first given its attribute and list and saved, so it is no
                // longer free for the next signature.
                l_obj_equipoAtributo.a_int_id_atributo = p_obj_atributo.a_int_id;
                l_obj_equipoAtributo.a_int_id_pruebaCheckList = p_int_id_lista;
                l_obj_equipoAtributo.f_strActualizar();
                var l_calArchivo = FabricaArchivo.f_obj_obtenerArchivo();
                // The base64 image is decoded to bytes and the signature is attached to the
                // equipoAtributo row, dated with that row's own a_dat_fecha_ff.
                l_str_out = FabricaFirmas.f_obj_obtenerFirma(m_str_eid, m_int_idUsuario).f_str_firmarObjeto(l_obj_equipoAtributo.a_int_id, typeof(equ_equipoAtributo).Name, "", l_calArchivo.f_bte_decodificarArchivo(p_str_firmaImagen, l_str_formato), false, l_str_tabla, string.Empty, l_obj_equipoAtributo.a_dat_fecha_ff);
                if (!l_str_out.ToLower().StartsWith("ok|"))
                {
                    // On failure only the text between the first and second bar of the signer's
                    // answer is kept after error|.
                    return "error|" + l_str_out.Split('|')[1];
                }

                return l_str_out;
            }
            else
            {
                return "error|No existe un registro disponible en " + typeof(equ_equipoAtributo).Name;
            }
        }

        /// <summary>
        /// reporte procesado en el moviles
        /// </summary>
        /// <param name="p_str_request">request JSON</param>
        /// <returns>RESPUESTA JSON</returns>
        public string f_str_crearReporte(string p_str_request)
        {
            string l_str_out = "";
            string l_str_numeroReporte = null;
            int l_int_idReporte = 0;
            JObject l_job_request = JObject.Parse(p_str_request);
            IMiscelaneaWS l_misc = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);

            // nodo técnico
            if (l_job_request.SelectToken("reporte") == null || l_job_request.SelectToken("reporte").ToString() == "")
            {
                l_str_out = "schema|No existe el campo reporte";
            }

            // nodo técnico
            if (l_job_request.SelectToken("programacion") == null || l_job_request.SelectToken("programacion").ToString() == "")
            {
                // This check runs after the reporte check and overwrites its message, so when both
                // nodes are absent only the programacion message is returned.
                l_str_out = "schema|No existe el campo programacion";
            }

            if (l_str_out == "")
            {
                JObject l_job_reporte = JObject.Parse(l_job_request.SelectToken("reporte").ToString());
                JObject l_job_programacion = JObject.Parse(l_job_request.SelectToken("programacion").ToString());
                // idot is optional. Without it a_int_idOT keeps its current value (0 on a fresh
                // instance), and f_str_reporteTiempos then creates an OT from id_equipo.
                if (l_job_programacion.SelectToken("idot") != null && l_job_programacion.SelectToken("idot").ToString() != "")
                {
                    a_int_idOT = int.Parse(l_job_programacion.SelectToken("idot").ToString());
                }

                // Creates the technical report and its programming rows. The out parameter stays
                // null unless creation succeeded.
                l_str_out = f_str_reporteTiempos(out var l_reporteTecnico, l_job_reporte, l_job_programacion, l_job_request);
                if (l_reporteTecnico != null && l_reporteTecnico.a_int_id > 0 && l_str_out.ToLower().StartsWith("ok|"))
                {
                    a_int_idReporte = l_reporteTecnico.a_int_id;
                    // Must run before the checklist step. It inserts the empty equipoAtributo rows
                    // that signature attributes, replayed from autosave files during the
                    // checklist, use up. Its result replaces the ok text from report creation, so
                    // an empty string here means "continue".
                    l_str_out = f_str_guardarFirma(l_job_reporte);

                    // When reporteTerminado is absent or empty the report counts as finished.
                    // bool.Parse throws on values other than true or false.
                    bool bol_boolReporteTerminado = true;
                    if (l_job_reporte.SelectToken("reporteTerminado") != null && l_job_reporte.SelectToken("reporteTerminado").ToString() != "")
                    {
                        bol_boolReporteTerminado = bool.Parse(l_job_reporte.SelectToken("reporteTerminado").ToString());
                    }

                    // A follow-up programming is created only for unfinished reports and only if
                    // the signature step left no message.
                    if (!bol_boolReporteTerminado && l_job_request.SelectToken("nuevaProgramacion") != null && l_str_out == "")
                    {
                        l_str_out = f_str_guardarProgramacion(JObject.Parse(l_job_request.SelectToken("nuevaProgramacion").ToString()));
                    }

                    if (a_int_idOT > 0 && l_str_out == "")
                    {
                        if (a_int_idReporte > 0)
                        {
                            // Loads images listed in the <idmob>att.txt autosave file. Its
                            // returned message is not added to the output.
                            f_str_cargarAdjuntosAutoguardado(l_job_reporte["idmob"].ToString());
                        }

                        if (l_job_request.SelectToken("checkList") != null && l_job_request.SelectToken("checkList").ToString() != "" && l_str_out == "")
                        {
                            // Besides saving answers, the checklist step replays attribute files
                            // from the autosave folder named by idmob.
                            l_str_out += f_str_guardarCheckList((JArray)l_job_request["checkList"], l_job_reporte["idmob"].ToString());
                        }

                        // Hour-meter problems come back as info| or schema| messages, which are
                        // appended without stopping the later steps. For example, "info|No se
                        // detecta valor de horometro" may be followed by an expense message.
                        if (!l_str_out.StartsWith("error"))
                        {
                            l_str_out += f_str_registrarHorometro(l_job_reporte, l_job_programacion);
                        }

                        if (!l_str_out.StartsWith("error") && l_job_request.SelectToken("detalleGasto") != null && l_job_request.SelectToken("detalleGasto").ToString() != "")
                        {
                            // The expense is dated with programacion.inicio. DateTime.Parse throws
                            // if that value is absent or unreadable.
                            l_str_out += f_str_guardarGasto(JArray.Parse(l_job_request.SelectToken("detalleGasto").ToString()), a_int_idOT, DateTime.Parse(l_job_programacion["inicio"].ToString()), l_reporteTecnico);
                        }

                        if (!l_str_out.StartsWith("error") && l_job_request.SelectToken("repuestosPendientes") != null && l_job_request.SelectToken("repuestosPendientes").ToString() != "")
                        {
                            l_str_out += f_str_repuestosPendientes(JArray.Parse(l_job_request.SelectToken("repuestosPendientes").ToString()));
                        }

                        if (!l_str_out.StartsWith("error") && l_job_request.SelectToken("repuestosEjecutados") != null && l_job_request.SelectToken("repuestosEjecutados").ToString() != "")
                        {
                            IDiarioTecnico l_dt = FabricaDiarioTecnico.f_obj_obtenerDiario(m_int_idUsuario, m_str_eid, m_str_uid);
                            // Records the parts actually used against the OT through the
                            // technician diary service.
                            l_str_out += l_dt.f_str_entregarElementos(a_int_idOT, JArray.Parse(l_job_request.SelectToken("repuestosEjecutados").ToString()));
                        }

                        if (!l_str_out.StartsWith("error") && l_job_request.SelectToken("evaluacion") != null && l_job_request.SelectToken("evaluacion").ToString() != "")
                        {
                            IEvaluacion l_obj_evaluacion = FabricaEvaluacion.f_obtenerEvaluacion(m_int_idUsuario, m_str_eid, m_str_uid);
                            // The evaluation is stored against the OT with the programming start
                            // date.
                            l_str_out += l_obj_evaluacion.f_str_guardarEvaluacion(JObject.Parse(l_job_request["evaluacion"].ToString()), a_int_idOT, DateTime.Parse(l_job_programacion["inicio"].ToString()));
                        }

                        if ((!l_str_out.StartsWith("error")) && bol_boolReporteTerminado)
                        {
                            // The mail result is not used, so a mail failure does not change the
                            // response.
                            f_str_enviarCorreo();
                            // Renames the <idmob>.txt autosave to <idmob>rp.txt, or creates that
                            // marker file when no autosave exists.
                            s_marcarAutoguardado(l_job_reporte.SelectToken("idmob").ToString());
                        }

                        if (!l_str_out.StartsWith("error"))
                        {
                            // The OT is moved to the state with code CUR whenever no error
                            // occurred, finished or not.
                            samm_logica.Reporte.s_cambiarEstado(a_int_idOT, "CUR", m_int_idUsuario, m_str_eid, m_str_uid);
                        }

                        if (l_reporteTecnico != null && l_reporteTecnico.a_int_id > 0 && !(l_str_out.StartsWith("error")))
                        {
                            l_int_idReporte = l_reporteTecnico.a_int_id;
                            l_str_numeroReporte = l_reporteTecnico.a_str_reporteTecnico_codigo;
                            // When only info or schema messages gathered, they are returned as the
                            // response text in place of "ok|".
                            if (l_str_out == "")
                            {
                                l_str_out = "ok|";
                            }
                        }
                        else
                        {
                            // Even after an error, the id of a report that was created is
                            // returned, so the app can refer to it.
                            if (l_reporteTecnico != null && l_reporteTecnico.a_int_id > 0)
                            {
                                l_int_idReporte = l_reporteTecnico.a_int_id;
                            }
                        }
                    }
                }
            }

            return l_misc.f_job_armarRespuesta(l_str_numeroReporte, l_str_out, l_int_idReporte).ToString();
        }

        /// <summary>
        /// crea ot cuando una programación llegó sin OT asociado
        /// </summary>
        /// <param name="p_job_reporte">reporte</param>
        /// <param name="p_dat_fechaReporte">fecha programacion</param>
        /// <param name="p_int_id_equipo">id del equipo</param>
        /// <returns>mensaje</returns>
        private string f_str_crearOT(JObject p_job_reporte, DateTime p_dat_fechaReporte, int p_int_id_equipo)
        {
            // An absent or non-numeric id_subtipoDocumento leaves the value at 0, and the lookup
            // below then uses id = 0.
            int.TryParse(p_job_reporte["id_subtipoDocumento"]?.ToString(), out int l_int_idSubtipoDocumento);
            // Rows[0] throws when no subtype row matches.
            DataRow l_dr_subtipoDocumento = a_consultaBD.f_dtt_datosXtabla("doc_subtipoDocumento", string.Format("id = {0}", l_int_idSubtipoDocumento), "id, prefijo", m_str_eid).Rows[0];
            var l_obj_prioridadDocumento = f_obj_obtenerPrioridadDocumento(enu_tipoDocumento.Servicio, "MEDIA");
            var l_obj_equipo = new equ_equipo(p_int_id_equipo, m_int_idUsuario);
            // The deadline is the report date plus the priority's response time in hours: a report
            // dated 10:00 with a response time of 4 gives a limit of 14:00.
            var l_obj_ot = new doc_documento_ot(m_int_idUsuario)
            {
                a_int_id_equipo = p_int_id_equipo,
                a_int_id_sucursal = l_obj_equipo.a_int_id_sucursal,
                a_int_id_tercero_cliente = l_obj_equipo.a_int_id_tercero,
                a_int_id_zona = l_obj_equipo.a_int_id_zona,
                a_int_id_sistema = l_obj_equipo.a_int_id_sistema,
                a_str_telefono = l_obj_equipo.a_str_telefonoContacto,
                a_str_direccionUbicacion = l_obj_equipo.a_str_ubicacion,
                a_str_contacto = l_obj_equipo.a_str_nombreContacto,
                a_str_motivoServicio = "OT automática para reporte por app.",
                a_dat_fecha_fh = p_dat_fechaReporte,
                a_dat_fechaSugerida_fh = p_dat_fechaReporte,
                a_dat_fechaLimite_fh = p_dat_fechaReporte.AddHours(l_obj_prioridadDocumento.a_int_tiempoRespuesta),
                a_int_id_subtipoDocumento = int.Parse(l_dr_subtipoDocumento["id"].ToString()),
                a_str_prefijo = l_dr_subtipoDocumento["prefijo"].ToString(),
                a_int_id_prioridadDocumento = l_obj_prioridadDocumento.a_int_id,
            };
            string l_str_out = l_obj_ot.f_strInsertar(m_str_uid, m_str_eid);
            // The id is copied even when the insert returned a message. The caller stops on any
            // non-empty result.
            a_int_idOT = l_obj_ot.a_int_id;

            return l_str_out;
        }

        /// <summary>
        /// Loads the priority record whose code and document type match, using the id that
        /// f_int_buscarValor finds in doc_prioridadDocumento.
        /// </summary>
        private doc_prioridadDocumento f_obj_obtenerPrioridadDocumento(enu_tipoDocumento p_enu_tipoDocumento, string p_str_codigoPrioridad)
        {
            return new doc_prioridadDocumento(a_consultaBD.f_int_buscarValor("prioridadDocumento_codigo='" + p_str_codigoPrioridad + "' and id_tipoDocumento", ((int)p_enu_tipoDocumento).ToString(), "doc_prioridadDocumento"), m_int_idUsuario);
        }

        /// <summary>
        ///  coloca en reproceso por informe sin terminar
        /// </summary>
        /// <param name="p_idProg">id de la programación</param>
        private void s_marcarAutoguardado(string p_idProg)
        {
            // An empty or null id does nothing, so no marker file is written.
            if (p_idProg == null || p_idProg == "")
            {
                return;
            }

            // Path.GetFileName keeps only the last path segment of the id, so the file is always
            // looked for directly in the autosave folder.
            string l_path = HttpContext.Current.Server.MapPath("~/") + "plantillas\\soporte\\autoguardadoapp\\" + Path.GetFileName(p_idProg) + ".txt";
            if (System.IO.File.Exists(l_path))
            {
                try
                {
                    // File.Move throws if <id>rp.txt already exists. The exception is rethrown
                    // with only its message, prefixed by the method name.
                    System.IO.File.Move(l_path, l_path.Replace(".txt", "rp.txt"));
                }
                catch (Exception ex)
                {
                    throw new Exception("s_marcarAutoguardado:" + ex.Message);
                }
            }
            else
            {
                // With no autosave present, an "{}" marker file is written under the rp name, so
                // the marker always exists after this call.
                System.IO.File.WriteAllText(l_path.Replace(".txt", "rp.txt"), "{}");
            }
        }

        /// <summary>
        /// Sends the technical-report mail for the OT using the first mail-configuration row that
        /// matches the OT's subtype with a positive estrategia. When that row names a positive
        /// id_reporte, the generated report path is attached. No matching row means no mail and an
        /// empty result.
        /// </summary>
        private string f_str_enviarCorreo()
        {
            string l_str_out = "";
            ArrayList l_arrListaAdjuntos = new ArrayList();

            var l_obj_documento = new doc_documento(a_int_idOT, m_int_idUsuario);
            DataTable l_table = (new ConsultaBD()).f_dtt_datosXtabla("gen_envioCorreo", "envioCorreo_codigo like '9_%' and estrategia > 0 and id_subtipoDocumento=" + l_obj_documento.a_int_id_subtipoDocumento.ToString(), "", m_str_eid);
            if (l_table.Rows.Count > 0)
            {
                if (int.Parse(l_table.Rows[0]["id_reporte"].ToString()) > 0)
                {
                    l_arrListaAdjuntos.Add(f_str_consultarPathReporte(int.Parse(l_table.Rows[0]["id_reporte"].ToString())));
                }

                // The attachment list, which may be empty, is converted to a string array for the
                // mail sender; the site address comes from the sitioSammWeb setting.
                l_str_out = new samm_logica.samm_notificacion.Correo(System.Web.Configuration.WebConfigurationManager.AppSettings["sitioSammWeb"], m_str_eid).f_str_envioCorreoReporteTecnicoAdjunto(l_obj_documento, m_str_eid, m_str_uid, m_int_idUsuario, (string[])l_arrListaAdjuntos.ToArray(typeof(string)), null, true);
            }

            return l_str_out;
        }

        /// <summary>
        /// Asks the configured web service for the file path of report p_int_id for the current OT.
        /// </summary>
        private string f_str_consultarPathReporte(int p_int_id)
        {
            string l_str_path = "";
            try
            {
                BRIVINEX.SAMM_info.info_sammWeb l_objInformacion = new BRIVINEX.SAMM_info.info_sammWeb();
                string l_str_urlServicioWeb = System.Web.Configuration.WebConfigurationManager.AppSettings["sitioSammWeb"];
                // The service address is the sitioSammWeb setting with
                // servicios/cli/info_sammWeb.asmx appended, so the setting is expected to end with
                // a slash.
                l_objInformacion.Url = l_str_urlServicioWeb + "servicios/cli/info_sammWeb.asmx";

                l_str_path = l_objInformacion.f_str_pathReporteDocumento(a_int_idOT, p_int_id, m_str_eid);
            }
            catch (Exception l_error)
            {
                // On any failure the exception message is returned in place of the path. The mail
                // routine then receives that text as an attachment entry.
                l_str_path = l_error.Message;
            }

            return l_str_path;
        }

        /// <summary>
        /// recibe elementos faltantes
        /// </summary>
        /// <param name="p_jar_repuestosPendientes">repuestos pendientes</param>
        /// <returns>mensaje</returns>
        private string f_str_repuestosPendientes(JArray p_jar_repuestosPendientes)
        {
            string l_str_out = "";
            string l_str_nombreElemento = "";
            foreach (JObject l_job_elementoFaltante in p_jar_repuestosPendientes)
            {
                if (l_job_elementoFaltante.SelectToken("id") == null)
                {
                    return "schema|Se requiere el campo id en repuestosPendientes";
                }

                if (!int.TryParse(l_job_elementoFaltante.SelectToken("id").ToString(), out int l_int_idCatalogo))
                {
                    l_str_out = "schema|El campo id en repuestosPendientes debe ser entero";
                }

                if (l_job_elementoFaltante.SelectToken("cantidad") == null)
                {
                    return "schema|Se requiere el campo cantidad en repuestosPendientes";
                }

                if (!int.TryParse(l_job_elementoFaltante.SelectToken("cantidad").ToString(), out int l_int_cantidad))
                {
                    l_str_out = "schema|El campo cantidad en repuestosPendientes debe ser entero";
                }

                if (l_job_elementoFaltante.SelectToken("idOpcion") == null)
                {
                    return "schema|Se requiere el campo idOpcion en repuestosPendientes";
                }

                if (!int.TryParse(l_job_elementoFaltante.SelectToken("idOpcion").ToString(), out int l_int_idOpcion))
                {
                    l_str_out = "schema|El campo idOpcion en repuestosPendientes debe ser entero";
                }

                // When elemento is absent the name keeps the previous item's value, or "" for the
                // first item.
                if (l_job_elementoFaltante.SelectToken("elemento") != null)
                {
                    l_str_nombreElemento = l_job_elementoFaltante.SelectToken("elemento").ToString();
                }

                var l_obj_pendienteDocumento = new doc_pendienteDocumento(m_int_idUsuario)
                {
                    a_int_id_documento = a_int_idOT,
                    a_int_id_tipoDocumento = l_int_idOpcion,
                    a_int_id_catalogo = l_int_idCatalogo,
                    a_int_id_reporteTecnico = a_int_idReporte,
                    a_dbl_cantidad = l_int_cantidad,
                    a_str_pendienteDocumento = l_str_nombreElemento,
                };
                // A non-empty insert result also blocks the inserts of all following items.
                if (l_str_out == "")
                {
                    l_str_out = l_obj_pendienteDocumento.f_strInsertar(m_str_uid, m_str_eid);
                }
            }

            return l_str_out;
        }

        /// <summary>
        /// Records the hour-meter reading from the report, but only for equipment whose catalog
        /// uses an hour meter; for other equipment the result is "". A missing programming start
        /// gives a schema message, and a missing reading gives an info message. A non-numeric
        /// reading returns "" with nothing stored. A reading rejected by the validity check gives
        /// an info message.
        /// </summary>
        private string f_str_registrarHorometro(JObject p_job_reporte, JObject p_job_programacion)
        {
            string l_str_out = "";
            // The equipment is the one on the current OT, so a_int_idOT must already be set.
            var l_obj_equipo = new equ_equipo(new doc_documento_ot(a_int_idOT, -1).a_int_id_equipo, m_int_idUsuario);

            if (Equipo.f_bol_manejaHorometro(l_obj_equipo.a_int_id_catalogo_equipo))
            {
                if (p_job_programacion.SelectToken("inicio") == null || p_job_programacion.SelectToken("inicio").ToString() == "")
                {
                    return "schema|Es requerido el campo inicio en programacion";
                }

                DateTime l_dat_fecha = DateTime.Parse(p_job_programacion.SelectToken("inicio").ToString());

                if (p_job_reporte.SelectToken("horometro") == null || p_job_reporte.SelectToken("horometro").ToString() == "")
                {
                    return "info|No se detecta valor de horometro";
                }

                string l_horometroActual = p_job_reporte.SelectToken("horometro").ToString();
                double l_horometro = 0;
                if (double.TryParse(l_horometroActual, out l_horometro))
                {
                    if (Equipo.f_str_horometroValido(l_horometro, l_obj_equipo.a_int_id, l_dat_fecha) == String.Empty)
                    {
                        equ_trazabilidad l_obj_trazabilidadIngreso = new equ_trazabilidad(m_int_idUsuario);
                        l_obj_trazabilidadIngreso.a_int_id_documento = a_int_idOT;
                        l_obj_trazabilidadIngreso.a_int_id_reporteTecnico = a_int_idReporte;
                        l_obj_trazabilidadIngreso.a_dbl_horometro = l_horometro;
                        l_obj_trazabilidadIngreso.a_int_id_equipo = l_obj_equipo.a_int_id;
                        l_obj_trazabilidadIngreso.a_int_id_estadoEquipo = l_obj_equipo.a_int_id_estadoEquipo;
                        // The reading is recorded as a trace of type ReporteSinInicio, dated with
                        // the programming start.
                        l_obj_trazabilidadIngreso.a_int_id_tipoTrazabilidad = (int)Equipo.e_int_tiposTrazabilidad.ReporteSinInicio;
                        l_obj_trazabilidadIngreso.a_int_id_tercero = l_obj_equipo.a_int_id_tercero;
                        l_obj_trazabilidadIngreso.a_int_id_sucursal = l_obj_equipo.a_int_id_sucursal;
                        l_obj_trazabilidadIngreso.a_dat_fecha_ff = l_dat_fecha;
                        // The equipment's current reading and last-reading date change only when
                        // this reading is the newest, so a late report does not move the counter
                        // back.
                        if (Equipo.f_bln_esUltimoHorometro(l_obj_equipo, l_horometro))
                        {
                            l_obj_equipo.a_dbl_horometroActual = l_horometro;
                            l_obj_equipo.a_dat_ultimaLectura_fh = l_dat_fecha;
                        }

                        l_str_out = Equipo.f_str_regMovimiento(l_obj_trazabilidadIngreso, l_obj_equipo, m_str_uid, m_str_eid);

                        if (l_str_out != "")
                        {
                            // Failures of the movement record are returned as info, so
                            // f_str_crearReporte continues with its later steps.
                            l_str_out = "info|" + l_str_out;
                        }
                    }
                    else
                    {
                        l_str_out = "info|No se guarda horometro; revise el valor";
                    }
                }
            }

            return l_str_out;
        }

        /// <summary>
        /// True for the four list-like attribute types. Answers to these types may come without
        /// text and are checked through the seleccionados member instead.
        /// </summary>
        private bool esTipoLista(int idTipoAtributo)
        {
            return (idTipoAtributo == (int)cat_atributo.e_str_tipoAtributoDato.Lista || idTipoAtributo == (int)cat_atributo.e_str_tipoAtributoDato.ListarCatalogo || idTipoAtributo == (int)cat_atributo.e_str_tipoAtributoDato.ListaReferencia || idTipoAtributo == (int)cat_atributo.e_str_tipoAtributoDato.ListarCatalogoDependiente);
        }

        /// <summary>
        /// Stores checklist answers as equipoAtributo rows, one per selected option of each item,
        /// and links each used list to the OT. It stops at the first item that produced a message.
        /// Once every item is stored, it replays the attribute files autosaved in the folder named
        /// by p_id_mob. The OT must have a form (cat_pruebaCheckList items) with an id_lista
        /// column, or an info message is returned.
        /// </summary>
        private string f_str_guardarCheckList(JArray p_jar_checkList, string p_id_mob)
        {
            string l_str_out = "";
            var l_consulta = new ConsultaBD();
            string l_atributo;
            string texto;
            DataTable l_dttAtributo;
            equ_equipoAtributo l_obj_equipoAtributo;
            var l_obj_documentoOt = new doc_documento_ot(a_int_idOT, -1);
            DataTable l_dtt_formulario = cat_pruebaCheckList.f_dtt_itemsListaALlenar(a_int_idOT);
            if (l_dtt_formulario.Rows.Count == 0)
            {
                return "info|No existe un checklist para esta OT [mob_plantillaListaChequeo]";
            }
            
            if (!l_dtt_formulario.Columns.Contains("id_lista"))
            {
                return "info|No existe columna id_lista en mob_plantillaListaChequeo]";
            }
            
            // The first form row gives the starting list id. Items without their own id_lista and
            // not found in the form keep the last list id in use.
            int l_int_id_lista = (int)l_dtt_formulario.Rows[0]["id_lista"];
            bool l_esDependiente = false;
            foreach (JObject l_job_checklist in p_jar_checkList)
            {
                // The message from the previous item is checked at the start of the next one. A
                // message from the last item survives the loop and blocks the file replay.
                if (l_str_out != "")
                {
                    return l_str_out; // si hay error sale de una vez
                }

                if (l_job_checklist.SelectToken("id") == null || l_job_checklist.SelectToken("id").ToString() == "")
                {
                    return "schema|Falta el campo id en checklist";
                }

                // A non-numeric id leaves 0, and the attribute lookup for id 0 is then expected to
                // fail with an error.
                int.TryParse(l_job_checklist.SelectToken("id")?.ToString(), out int l_int_idAtributoConsulta);
                l_dttAtributo = l_consulta.f_dtt_datosXtabla("cat_atributo", "id = " + l_int_idAtributoConsulta.ToString(), "", m_str_eid);
                if (l_dttAtributo.Rows.Count != 1)
                {
                    return "error|No existe el atributo con id = " + l_job_checklist.SelectToken("id").ToString();
                }

                l_atributo = l_dttAtributo.Rows[0]["id"].ToString();
                if (l_job_checklist.SelectToken("id_lista") == null || l_job_checklist.SelectToken("id_lista").ToString() == "")
                {
                    l_int_id_lista = l_dtt_formulario.Select("id=" + l_atributo).Length > 0 ? (int)l_dtt_formulario.Select("id=" + l_atributo)[0]["id_lista"] : l_int_id_lista;
                }
                else
                {
                    l_int_id_lista = int.Parse(l_job_checklist.SelectToken("id_lista").ToString());
                }

                // esDependiente changes only when the attribute is in the form and the column
                // exists; otherwise it keeps the previous item's value.
                if (l_dtt_formulario.Select("id=" + l_atributo).Length > 0)
                {
                    if (l_dtt_formulario.Columns.IndexOf("esDependiente") != -1)
                    {
                        l_esDependiente = (bool)l_dtt_formulario.Select("id=" + l_atributo)[0]["esDependiente"];
                    }
                }

                if (l_job_checklist.SelectToken("texto") == null || l_job_checklist.SelectToken("texto").ToString() == "")
                {
                    // si está marcado como requerido y el atributo no es marcador de ningún tipo de lista
                    if (bool.Parse(l_dttAtributo.Rows[0]["esObligatorio"].ToString()) && !esTipoLista((int)l_dttAtributo.Rows[0]["id_tipoatributo"]) && !l_esDependiente)
                    {
                        l_str_out = "schema|Es requerido el campo texto en checklist para el atributo " + l_dttAtributo.Rows[0]["atributo"].ToString() + " con id = " + l_atributo;
                    }
                }

                texto = l_job_checklist.SelectToken("texto") != null ? l_job_checklist.SelectToken("texto").ToString() : "";
                if (l_job_checklist.SelectToken("seleccionados") == null || l_job_checklist.SelectToken("seleccionados").ToString() == "")
                {
                    // si es requerido y tiene que tener una seleccion múltiple
                    if (bool.Parse(l_dttAtributo.Rows[0]["esObligatorio"].ToString()))
                    {
                        // Only Lista and ListaReferencia need a selection when required. The two
                        // catalog list types may arrive without one.
                        if ((int)l_dttAtributo.Rows[0]["id_tipoatributo"] == (int)cat_atributo.e_str_tipoAtributoDato.Lista || ((int)l_dttAtributo.Rows[0]["id_tipoatributo"]) == (int)cat_atributo.e_str_tipoAtributoDato.ListaReferencia)
                        {
                            l_str_out = "schema|Es requerido el campo seleccionados en checklist para el atributo " + l_dttAtributo.Rows[0]["atributo"].ToString() + " con id = " + l_atributo;
                        }
                    }
                }

                // Without seleccionados the item is treated as the single option 0, so one row is
                // still stored with the text.
                JArray l_jar_seleccionados = JArray.Parse(l_job_checklist.SelectToken("seleccionados") != null ? l_job_checklist.SelectToken("seleccionados").ToString() : "[0]");

                int l_int_idOpcionAtributo;
                foreach (var item in l_jar_seleccionados)
                {
                    // Each numeric entry becomes its own row with the same text. For example,
                    // seleccionados [3,7] stores two rows with options 3 and 7. Entries that are
                    // not integers are skipped.
                    if (int.TryParse((string)item, out l_int_idOpcionAtributo))
                    {
                        l_obj_equipoAtributo = new equ_equipoAtributo(m_int_idUsuario)
                        {
                            a_int_id_atributo = int.Parse(l_atributo),
                            a_int_id_equipo = l_obj_documentoOt.a_int_id_equipo,
                            a_int_id_documento_ot = a_int_idOT,
                            a_int_id_reporteTecnico = a_int_idReporte,
                            a_int_id_pruebaCheckList = l_int_id_lista,
                            a_str_equipoAtributo = texto,
                            a_int_id_opcionAtributo = l_int_idOpcionAtributo
                        };

                        if (l_str_out == "")
                        {
                            l_str_out = l_obj_equipoAtributo.f_strInsertar(m_str_uid, m_str_eid);
                        }
                    }
                }

                // The list is linked to the OT only when no active link for that OT and list
                // exists, so repeated items do not add duplicate links.
                if (l_int_id_lista > 0 && l_str_out == "")
                {
                    var lobj_plantillalista = l_consulta.f_dtt_datosXtabla("doc_documento.ot_pruebaCheckList", "[id_documento.ot] = " + a_int_idOT.ToString() + " and id_pruebaCheckList = " + l_int_id_lista.ToString() + " and active = 1", "id", m_str_eid);

                    if (lobj_plantillalista.Rows.Count == 0)
                    {
                        var l_obj_docOTPruebaCheckList = new doc_documento_ot_pruebaCheckList(m_int_idUsuario) { a_int_id_documento_ot = a_int_idOT, a_int_id_pruebaCheckList = l_int_id_lista };

                        if (l_str_out == "")
                        {
                            l_str_out = l_obj_docOTPruebaCheckList.f_strInsertar(m_str_uid, m_str_eid);
                        }
                    }
                }
            }

            // si hay adjuntos para el reporte
            if (l_str_out == "" && p_id_mob != null && int.TryParse(p_id_mob, out int l_int_carpeta))
            {
                l_str_out = f_str_cargarArchivoAtributo(l_int_carpeta);
            }

            return l_str_out;
        }

        /// <summary>
        /// carga archivos adjuntos al reporte desde el autoguardado
        /// </summary>
        /// <param name="p_str_nombreArchivo">nombre del archivo</param>
        /// <returns>mensaje</returns>
        private string f_str_cargarAdjuntosAutoguardado(string p_str_nombreArchivo)
        {
            string l_tabla = "ort_reporteTecnico";
            string base64;
            string l_descripcion = "";
            string l_path = HttpContext.Current.Server.MapPath("~/") + "plantillas\\soporte\\autoguardadoapp\\" + Path.GetFileName(p_str_nombreArchivo) + "att.txt";
            string l_str_rutaArchivo = $@"{ConfigurationManager.AppSettings["ubicacionSitioPrincipal"]}\archivos\{l_tabla}\{a_int_idReporte}\";
            var l_func_archivo = FabricaArchivo.f_obj_obtenerArchivo();
            string l_reporteArchivo = l_func_archivo.f_str_leerArchivoTxt(l_path, out string l_mensaje, false);
            // A missing or unreadable file gives an empty text or a message, and nothing is
            // uploaded.
            if (!string.IsNullOrEmpty(l_reporteArchivo) && string.IsNullOrEmpty(l_mensaje))
            {
                try
                {
                    string l_str_fileName;
                    // The adjuntos and archivos members are each re-parsed from their text, so
                    // adjuntos must be an object and archivos an array.
                    JArray l_japrArchivo = JArray.Parse(JObject.Parse(JObject.Parse(l_reporteArchivo)["adjuntos"].ToString())["archivos"].ToString());
                    var i = 1;
                    foreach (JObject l_jobArchivo in l_japrArchivo)
                    {
                        l_descripcion = "";
                        l_str_fileName = "ImagenAdjuntaApp" + i.ToString() + ".png";
                        base64 = l_jobArchivo["base64"].ToString();

                        // Images without a description are stored with the description
                        // "ImagenAdjuntaApp".
                        if (l_jobArchivo["descripcion"] != null && l_jobArchivo["descripcion"].ToString() != "")
                        {
                            l_descripcion = l_jobArchivo["descripcion"].ToString();
                        }
                        else
                        {
                            l_descripcion = "ImagenAdjuntaApp";
                        }

                        l_func_archivo.f_str_cargarArchivo(a_int_idReporte, l_tabla, l_descripcion, base64, l_str_fileName, l_str_rutaArchivo, false, m_int_idUsuario, m_str_uid, m_str_eid);

                        i++;
                    }
                }
                catch (Exception ex)
                {
                    l_mensaje = ex.Message;
                }
            }

            return l_mensaje;
        }

        /// <summary>
        /// Replays every autosave file in the folder named by p_int_carpeta through
        /// f_str_actualizarArchivoServicio. Each file holds a full earlier request, so its image is
        /// now stored against its attribute. A missing folder returns "" and counts as success.
        /// </summary>
        private string f_str_cargarArchivoAtributo(int p_int_carpeta)
        {
            string l_path = HttpContext.Current.Server.MapPath("~/") + $@"plantillas\soporte\autoguardadoapp\{p_int_carpeta}";
            string l_reporteArchivo;
            string l_mensaje = string.Empty;
            int l_int_idOT = a_int_idOT, l_int_idReporte = a_int_idReporte; // cada archivo fija los ids que trae (mayores que 0); el reporte sigue con los suyos

            try
            {
                if (!System.IO.Directory.Exists(l_path))
                {
                    return string.Empty;
                }

                var l_func_archivo = FabricaArchivo.f_obj_obtenerArchivo();
                // Directory.GetFiles gives no defined order, so the files may be replayed in any
                // order.
                foreach (string l_str_archivoRuta in System.IO.Directory.GetFiles(l_path))
                {
                    l_reporteArchivo = l_func_archivo.f_str_leerArchivoTxt(l_str_archivoRuta, out l_mensaje, false);

                    if (!string.IsNullOrEmpty(l_reporteArchivo) && string.IsNullOrEmpty(l_mensaje))
                    {
                        // The replay may set a_int_idOT and a_int_idReporte from the file's own
                        // positive ids. Those fields are put back from the copies taken above
                        // before returning, so the report that started the replay goes on with its
                        // own ids.
                        string l_str_respuesta = f_str_actualizarArchivoServicio(l_reporteArchivo);
                        // Responses whose respuesta number equals HTTP 200 add nothing. Any other
                        // response is appended in full to the message.
                        l_mensaje += (int)JObject.Parse(l_str_respuesta)["respuesta"] == (int)HttpStatusCode.OK ? "" : l_str_respuesta;
                    }
                }
            }
            catch (Exception ex)
            {
                l_mensaje = ex.Message;
            }

            a_int_idOT = l_int_idOT;
            a_int_idReporte = l_int_idReporte;
            return l_mensaje;
        }

        /// <summary>
        /// Creates a follow-up work programming for an unfinished report from the nuevaProgramacion
        /// node. inicio, duracion and idot are all required. The programming is linked to the
        /// current report, and a non-empty result from the generator comes back prefixed with
        /// error|.
        /// </summary>
        private string f_str_guardarProgramacion(JObject p_job_nuevaProgracion)
        {
            string l_str_out = "";
            if (p_job_nuevaProgracion.SelectToken("inicio") == null || p_job_nuevaProgracion.SelectToken("inicio").ToString() == "")
            {
                return "schema|No existe o es vacio/null el campo inicio en nuevaProgramacion";
            }

            if (p_job_nuevaProgracion.SelectToken("duracion") == null || p_job_nuevaProgracion.SelectToken("duracion").ToString() == "")
            {
                return "schema|No existe o es vacio/null el campo duracion en nuevaProgramacion";
            }

            if (p_job_nuevaProgracion.SelectToken("idot") == null || p_job_nuevaProgracion.SelectToken("idot").ToString() == "")
            {
                return "schema|No existe o es vacio/null el campo idot en nuevaProgramacion";
            }

            int l_int_idot = int.Parse(p_job_nuevaProgracion.SelectToken("idot").ToString());
            // duracion is read as a double; the same hours value is passed to the generator.
            // double.Parse throws on unreadable text.
            double l_dbl_duracion = double.Parse(p_job_nuevaProgracion.SelectToken("duracion").ToString());
            l_str_out = Programacion.f_dtt_generarProgramacion(DateTime.Parse(p_job_nuevaProgracion.SelectToken("inicio").ToString()), l_dbl_duracion, l_int_idot, m_int_idUsuario, (int)(ort_programacion.e_int_tipoProgramacion.Trabajo), a_int_idReporte, m_str_uid);

            if (l_str_out != "")
            {
                l_str_out = "error|" + l_str_out;
            }

            return l_str_out;
        }

        /// <summary>
        /// Stores the report signature and inserts the empty equipoAtributo rows that signature
        /// attributes later use up. It needs firma.firma and firma.codificacion to sign. An absent
        /// or unparsable fechaFirma leaves the signing date at now or, after a failed TryParse, at
        /// DateTime.MinValue. It returns "" unless signing failed.
        /// </summary>
        private string f_str_guardarFirma(JObject p_job_reporte)
        {
            string l_firmaBase64;
            string l_codificacion;
            string l_str_formato;
            string l_str_out = "";
            DateTime l_datFecha = DateTime.Now;
            if (p_job_reporte.SelectToken("fechaFirma") != null)
            {
                DateTime.TryParse(p_job_reporte.SelectToken("fechaFirma").ToString(), out l_datFecha);
            }

            if (p_job_reporte.SelectToken("firma") != null && p_job_reporte.SelectToken("firma").ToString() != "")
            {
                // The firma node must be a JSON object with firma, formato and codificacion
                // members; formato may be empty.
                JObject l_job_firma = JObject.Parse(p_job_reporte.SelectToken("firma").ToString());
                l_firmaBase64 = "";
                l_codificacion = "";
                l_str_formato = "";
                if (l_job_firma.SelectToken("firma") != null)
                {
                    l_firmaBase64 = l_job_firma.SelectToken("firma").ToString();
                }

                if (l_job_firma.SelectToken("formato") != null)
                {
                    l_str_formato = l_job_firma.SelectToken("formato").ToString();
                }

                if (l_job_firma.SelectToken("codificacion") != null)
                {
                    l_codificacion = l_job_firma.SelectToken("codificacion").ToString();
                }

                if (l_firmaBase64 != "" && l_codificacion != "")
                {
                    var l_calArchivo = FabricaArchivo.f_obj_obtenerArchivo();
                    // The image is decoded with the given encoding and attached to the
                    // ort_reporteTecnico record, tagged with the source name "appsamm".
                    l_str_out = FabricaFirmas.f_obj_obtenerFirma(m_str_eid, m_int_idUsuario).f_str_firmarObjeto(a_int_idReporte, typeof(ort_reporteTecnico).Name, "", l_calArchivo.f_bte_decodificarArchivo(l_firmaBase64, l_codificacion), false, "appsamm", l_str_formato, l_datFecha);
                    // Success turns into an empty string, which lets f_str_crearReporte continue.
                    // On failure only the text after the first bar is kept.
                    l_str_out = l_str_out.ToLower().StartsWith("ok|") ? "" : "error|" + l_str_out.Split('|')[1];
                }
            }

            var l_jtk_cantidadFirmas = p_job_reporte["cantidadFirmas"];
            // A numeric cantidadFirmas inserts that many rows with no attribute set.
            // f_str_guardarArchivoAtributoFirma later picks them one by one with id_atributo = 0.
            // Zero or a negative count inserts none, and the insert results are not checked.
            if (l_jtk_cantidadFirmas != null && int.TryParse(l_jtk_cantidadFirmas.ToString(), out int l_int_cantidadFirmas))
            {
                var l_obj_docOt = new doc_documento_ot(a_int_idOT, m_int_idUsuario);
                var l_obj_empty_equipoAtributo = new equ_equipoAtributo(m_int_idUsuario)
                {
                    a_int_id_documento_ot = l_obj_docOt.a_int_id,
                    a_int_id_reporteTecnico = a_int_idReporte,
                    a_dat_fecha_ff = l_datFecha,
                    a_int_id_equipo = l_obj_docOt.a_int_id_equipo
                };
                for (int i = 0; i < l_int_cantidadFirmas; i++)
                {
                    l_obj_empty_equipoAtributo.f_strInsertar(m_str_uid, m_str_eid);
                }
            }

            return l_str_out;
        }

        /// <summary>
        /// genera una programación y un reporte técnico y sus respectivos registro
        /// </summary>
        /// <param name="p_obj_reporteTectico">hace referencia al reporte</param>
        /// <param name="p_job_reporte">reporte recibido</param>
        /// <param name="p_job_programacion">programacion del registro</param>
        /// <param name="p_job_request">request de los técnicos y actividades</param>
        /// <returns>mensaje</returns>
        private string f_str_reporteTiempos(out ort_reporteTecnico p_obj_reporteTectico, JObject p_job_reporte, JObject p_job_programacion, JObject p_job_request)
        {
            p_obj_reporteTectico = null;
            string l_str_out = "";
            string l_trabajos = "";
            string l_recomendaciones = "";
            string l_compromisos = "";
            string l_comentario = "";
            string l_numero = "";
            string l_longitude = "";
            string l_latitude = "";
            string l_str_idmob = "";

            JArray l_jar_actividades = new JArray();
            ArrayList l_arrayidActividades = new ArrayList();
            ArrayList l_arrayidTecnicos = new ArrayList();
            ArrayList idsOT = new ArrayList();
            ArrayList l_arrayProgramacion = new ArrayList();
            ArrayList l_arrayidActividadesCatalogo = new ArrayList();
            double l_dbl_duracionTotal = 0;
            double l_dbl_duracionParcial = 0;
            // Used as the start when programacion.inicio is absent, so such a report is dated 1
            // January 1900.
            DateTime l_dat_desde = new DateTime(1900, 1, 1);

            l_arrayidTecnicos.Add(m_int_idUsuario);
            if (p_job_request.SelectToken("tecnicos") != null && p_job_request.SelectToken("tecnicos").ToString() != "")
            {
                JArray l_jar_tecnicos = JArray.Parse(p_job_request.SelectToken("tecnicos").ToString());
                foreach (JObject l_job_tecnico in l_jar_tecnicos)
                {
                    // Ids are added only once, and the calling user is always first. The cast to
                    // int throws for non-numeric ids.
                    if (l_job_tecnico.SelectToken("id") != null && l_job_tecnico.SelectToken("id").ToString() != "" && !l_arrayidTecnicos.Contains((int)l_job_tecnico.SelectToken("id")))
                    {
                        l_arrayidTecnicos.Add((int)l_job_tecnico.SelectToken("id"));
                    }
                }
            }

            if (p_job_programacion.SelectToken("idmob") != null && p_job_programacion.SelectToken("idmob").ToString() != "")
            {
                l_str_idmob = p_job_programacion.SelectToken("idmob").ToString();
            }

            if (p_job_programacion.SelectToken("inicio") != null && p_job_programacion.SelectToken("inicio").ToString() != "")
            {
                l_dat_desde = DateTime.Parse(p_job_programacion.SelectToken("inicio").ToString());
            }

            // debe haber una OT a la cual cargar el trabajo
            if (a_int_idOT == 0)
            {
                // se debe recibir el id del equipo aquí
                int l_id_equipo;
                // Without an OT, a positive id_equipo is the only way to proceed, since the OT is
                // created from the equipment.
                if (p_job_request["id_equipo"] == null || !int.TryParse(p_job_request["id_equipo"].ToString(), out l_id_equipo) || l_id_equipo <= 0)
                {
                    return "error|Es necesario el campo id_equipo para generar la OT";
                }

                l_str_out = f_str_crearOT(p_job_reporte, l_dat_desde, l_id_equipo);
                if (!string.IsNullOrEmpty(l_str_out))
                {
                    return l_str_out ?? "";
                }
            }

            // The diary service receives the OT as a one-item list.
            idsOT.Add(a_int_idOT);
            if (p_job_reporte.SelectToken("trabajos") != null && p_job_reporte.SelectToken("trabajos").ToString() != "")
            {
                l_trabajos = p_job_reporte.SelectToken("trabajos").ToString();
            }

            if (p_job_reporte.SelectToken("recomendaciones") != null && p_job_reporte.SelectToken("recomendaciones").ToString() != "")
            {
                l_recomendaciones = p_job_reporte.SelectToken("recomendaciones").ToString();
            }

            if (p_job_reporte.SelectToken("compromisos") != null && p_job_reporte.SelectToken("compromisos").ToString() != "")
            {
                l_compromisos = p_job_reporte.SelectToken("compromisos").ToString();
            }

            if (p_job_reporte.SelectToken("comentario") != null && p_job_reporte.SelectToken("comentario").ToString() != "")
            {
                l_comentario = p_job_reporte.SelectToken("comentario").ToString();
            }

            if (p_job_reporte.SelectToken("numero") != null && p_job_reporte.SelectToken("numero").ToString() != "")
            {
                l_numero = p_job_reporte.SelectToken("numero").ToString();
            }

            if (p_job_reporte.SelectToken("longitude") != null && p_job_reporte.SelectToken("longitude").ToString() != "")
            {
                l_longitude = p_job_reporte.SelectToken("longitude").ToString();
            }

            if (p_job_reporte.SelectToken("latitude") != null && p_job_reporte.SelectToken("latitude").ToString() != "")
            {
                l_latitude = p_job_reporte.SelectToken("latitude").ToString();
            }

            // en android los id de las actividades lo colocan vacío cuando se hacen sin programación
            if (p_job_request.SelectToken("actividades") != null && p_job_request.SelectToken("actividades").ToString() != "")
            {
                l_jar_actividades = JArray.Parse(p_job_request.SelectToken("actividades").ToString());
                bool l_bln_actividadesOk = true;
                foreach (JObject l_job_actividad in l_jar_actividades)
                {
                    // If any activity lacks an id, all activities are dropped and the report is
                    // treated as one without programming.
                    if (l_job_actividad.SelectToken("id") == null || l_job_actividad.SelectToken("id").ToString() == "")
                    {
                        l_bln_actividadesOk = false;
                    }
                }

                if (!l_bln_actividadesOk)
                {
                    l_jar_actividades = new JArray(); // se convierte en el caso de sin programacion
                }
            }

            // caso programacion vacía el campo [actividades]
            if (l_jar_actividades.Count == 0)
            {
                // si tiene el tiempo debe tener una actividad
                if (p_job_programacion.SelectToken("duracion") != null && p_job_programacion.SelectToken("duracion").ToString() != "")
                {
                    l_dbl_duracionTotal = double.Parse(p_job_programacion.SelectToken("duracion").ToString());
                }

                if (p_job_programacion.SelectToken("actividad") != null && p_job_programacion.SelectToken("actividad").ToString() != "")
                {
                    l_jar_actividades = JArray.Parse(p_job_programacion.SelectToken("actividad").ToString());
                    // The actividad array is converted to a list of catalog ids. When it is absent
                    // or empty, catalog activity "1" is used so the report has at least one
                    // activity.
                    l_arrayidActividades = (ArrayList)l_jar_actividades.ToObject(typeof(ArrayList));
                }

                if (l_arrayidActividades.Count == 0)
                {
                    l_arrayidActividades.Add("1");
                }

                // The whole duration goes into one report. An answer without the ok| prefix is
                // marked as an error; otherwise the number after the bar is the new report id.
                l_str_out = FabricaDiarioTecnico.f_obj_obtenerDiario(m_int_idUsuario, m_str_eid, m_str_uid).f_str_crearReporteTecnico(idsOT, l_arrayidActividades, l_arrayidTecnicos, l_dat_desde, l_dbl_duracionTotal, l_trabajos, l_recomendaciones, l_compromisos, false, false, l_str_idmob, l_numero, l_comentario, l_latitude, l_longitude);

                // si se guarda sin programacion los guarda como un evento catalogado, debe ser equivalente a la cantidad de actividades generada por el formulario mobile
                if (!l_str_out.ToLower().StartsWith("ok|"))
                {
                    l_str_out = "error|" + l_str_out;
                }
                else
                {
                    p_obj_reporteTectico = new ort_reporteTecnico(int.Parse(l_str_out.Split('|')[1]), m_int_idUsuario);
                }
            }
            else
            {
                DateTime l_dat_desdeNuevo = l_dat_desde;
                foreach (JObject l_job_actividad in l_jar_actividades)
                {
                    if (l_job_actividad.SelectToken("id") == null || l_job_actividad.SelectToken("id").ToString() == "")
                    {
                        return "schema|No existe el campo id en actividades";
                    }

                    if (l_job_actividad.SelectToken("duracion") == null || l_job_actividad.SelectToken("duracion").ToString() == "")
                    {
                        return "schema|No existe el campo duracion en actividades";
                    }

                    if (l_job_actividad.SelectToken("orden") == null || l_job_actividad.SelectToken("orden").ToString() == "")
                    {
                        return "schema|No existe el campo orden en actividades";
                    }

                    // Each duration is rounded to 7 decimals before it is used for both the
                    // chained times and the total.
                    l_dbl_duracionParcial = Math.Round(double.Parse(l_job_actividad.SelectToken("duracion").ToString()), 7);
                    ort_programacion l_obj_programacion = new ort_programacion(m_int_idUsuario)
                    {
                        a_int_id_catalogo_actividad = int.Parse(l_job_actividad.SelectToken("id").ToString()),
                        a_dat_desde_fh = l_dat_desdeNuevo,
                        a_dbl_duracion = l_dbl_duracionParcial,
                        a_int_id_documento_ot = a_int_idOT,
                        a_str_programacion = "mob|" + l_job_actividad.SelectToken("orden").ToString(),
                        a_int_id_tipoProgramacion = (int)(ort_programacion.e_int_tipoProgramacion.Trabajo),
                        a_int_id_usuario = m_int_idUsuario,
                    };

                    // Each activity starts where the previous one ended. With inicio 08:00 and
                    // durations 1.5 and 0.5 the entries run 08:00–09:30 and 09:30–10:00, for a
                    // total of 2.0 hours.
                    l_dat_desdeNuevo = l_dat_desdeNuevo.AddHours(l_dbl_duracionParcial);
                    l_dbl_duracionTotal += l_dbl_duracionParcial;
                    l_arrayProgramacion.Add(l_obj_programacion);
                    l_arrayidActividadesCatalogo.Add(l_obj_programacion.a_int_id_catalogo_actividad);
                }

                // A chain ending after the current time is rejected as "Fecha mayor a la actual",
                // and no report is created.
                if (l_dat_desde.AddHours(l_dbl_duracionTotal) <= DateTime.Now)
                {
                    // hace un reporte técnico
                    l_str_out = FabricaDiarioTecnico.f_obj_obtenerDiario(m_int_idUsuario, m_str_eid, m_str_uid).f_str_crearReporteTecnico(idsOT, l_arrayidActividadesCatalogo, l_arrayidTecnicos, l_dat_desde, l_dbl_duracionTotal, l_trabajos, l_recomendaciones, l_compromisos, false, false, l_str_idmob, l_numero, l_comentario, l_latitude, l_longitude);

                    // Hay que asignar los tiempos del diario después hacer la programación
                    if (!l_str_out.ToLower().StartsWith("ok|"))
                    {
                        l_str_out = "error|" + l_str_out;
                    }
                    else
                    {
                        p_obj_reporteTectico = new ort_reporteTecnico(int.Parse(l_str_out.Split('|')[1]), m_int_idUsuario);

                        // busca las programacione
                        if (l_arrayProgramacion.Count > 0)
                        {
                            // The programming rows created for the report are read back, ordered
                            // by id. The first row is passed as the reference to
                            // f_str_guardarTiempos, and the full list is paired with the
                            // activities.
                            DataTable l_dttReporte = (new ConsultaBD()).f_dtt_datosXtabla("ort_programacion", "id_reportetecnico = " + p_obj_reporteTectico.a_int_id.ToString(), "id", m_str_eid);
                            string l_mens = samm_logica.Reporte.f_str_guardarTiempos(new ort_programacion(int.Parse(l_dttReporte.Rows[0]["id"].ToString()), m_int_idUsuario), f_dtt_grillaATabla(l_arrayProgramacion, l_dttReporte, (l_arrayidTecnicos.Count)), l_dat_desde, m_int_idUsuario, m_str_eid, m_str_uid, true);
                            if (l_mens != "")
                            {
                                // The error message carries the new report id before the [info]
                                // marker, because the report already exists at this point.
                                l_str_out = "error|" + p_obj_reporteTectico.a_int_id.ToString() + "[info]" + l_mens;
                            }
                        }
                    }
                }
                else
                {
                    l_str_out = "error|Fecha mayor a la actual";
                }
            }

            return l_str_out;
        }

        /// <summary>
        /// Builds the time table passed to f_str_guardarTiempos: one row per activity, holding the
        /// id of the matching stored programming row, the hours, the activity and its end time as
        /// HH:mm. The report has one stored row per activity and technician. The table is filled
        /// only when the activity count equals the stored row count divided by the technician
        /// count; otherwise it is returned empty. For example, 2 activities with 2 technicians and
        /// 4 rows match, and the first two row ids are used in order.
        /// </summary>
        private DataTable f_dtt_grillaATabla(ArrayList p_objV_programaciones, DataTable p_dtt_conIDs, int p_cantidadTecnicos)
        {
            // en la tabla se guardan registros secuenciales en la tabla así - ort_programacion -
            DataTable l_dtt = new DataTable();
            l_dtt.Columns.Add("id");
            l_dtt.Columns.Add("cantidad");
            l_dtt.Columns.Add("id_catalogoActividad");
            l_dtt.Columns.Add("hasta_h");
            // Integer division, so 5 rows and 2 technicians count as 2. The technician count is at
            // least 1, because the calling user is always in the list.
            if (p_objV_programaciones.Count == (p_dtt_conIDs.Rows.Count / p_cantidadTecnicos))
            {
                DataRow l_dr;
                int l_int_idx = 0;
                foreach (ort_programacion l_obj_programacion in p_objV_programaciones)
                {
                    l_dr = l_dtt.NewRow();
                    l_dr["id"] = p_dtt_conIDs.Rows[l_int_idx]["id"].ToString();
                    l_dr["id_catalogoActividad"] = l_obj_programacion.a_int_id_catalogo_actividad;
                    l_dr["cantidad"] = l_obj_programacion.a_dbl_duracion;
                    DateTime l_dat_hasta = l_obj_programacion.a_dat_desde_fh.AddHours(l_obj_programacion.a_dbl_duracion);
                    // Hour and minute are zero-padded to two digits. An activity starting at 08:35
                    // with 0.5 hours ends at "09:05".
                    l_dr["hasta_h"] = (l_dat_hasta.Hour.ToString().Length == 1 ? ("0" + l_dat_hasta.Hour.ToString()) : (l_dat_hasta.Hour.ToString())) + ":" + (l_dat_hasta.Minute.ToString().Length == 1 ? ("0" + l_dat_hasta.Minute.ToString()) : (l_dat_hasta.Minute.ToString()));
                    l_dtt.Rows.Add(l_dr);
                    l_int_idx++;
                }
            }

            return l_dtt;
        }

        /// <summary>
        /// servicios con el id del técnico
        /// trae los técnicos disponibles sin programación
        /// </summary>
        /// <returns>jsons de servicios sin técnico</returns>
        public string f_str_recibirServiciosCliente()
        {
            DataTable l_dtt_servicios = FabricaDiarioTecnico.f_obj_obtenerDiario(m_int_idUsuario, m_str_eid, m_str_uid).f_dtt_serviciosCliente();
            JObject l_job_out = new JObject();
            if (l_dtt_servicios != null)
            {
                JArray l_jar_servicios = new JArray();
                foreach (DataRow l_dr_servicio in l_dtt_servicios.Rows)
                {
                    JObject l_job_ot = m_miscelanea.f_job_dataRowToJObject(l_dr_servicio);
                    l_jar_servicios.Add(l_job_ot);
                }

                if (l_jar_servicios.Count > 0)
                {
                    l_job_out.Add("doc_documento", l_jar_servicios);
                }
                else
                {
                    l_job_out = m_miscelanea.f_job_armarRespuesta(null, "ok|No hay servicios", 0);
                }
            }
            else
            {
                l_job_out = m_miscelanea.f_job_armarRespuesta(null, "error|No hay servicios", 0);
            }

            return l_job_out.ToString();
        }

        /// <summary>
        /// detalle de un servicio
        /// </summary>
        /// <param name="p_int_id_reporte">id del reporte</param>
        /// <returns>jsonRpuesta</returns>
        public string f_str_detalleServicio(int p_int_id_reporte)
        {
            IDiarioTecnico l_obj_xDiario = FabricaDiarioTecnico.f_obj_obtenerDiario(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject l_job_out = null;
            string l_str_datosReporte = l_obj_xDiario.f_job_reporteApp(p_int_id_reporte);
            if (l_str_datosReporte.Contains("reporte"))
            {
                l_job_out = JObject.Parse(l_str_datosReporte);
                string l_str_archivosApp = f_str_archivosApp(p_int_id_reporte); // buscar archivos enviados por la aplicación
                if (l_str_archivosApp != "")
                {
                    // The key is added only when at least one logged upload exists, so reports
                    // without images have no archivos member.
                    l_job_out.Add("archivos", JArray.Parse(l_str_archivosApp));
                }
            }
            else
            {
                l_job_out = m_miscelanea.f_job_armarRespuesta(p_int_id_reporte.ToString(), "error|No se encuentra JSON para el reporte ", 0);
            }

            return l_job_out.ToString();
        }

        /// <summary>
        /// Rebuilds the uploaded images of a report from the request log. It selects logged calls
        /// of f_str_actualizarArchivoServicio whose response contains "id_reporte:&lt;n&gt;"
        /// followed by a quote; the quote keeps report 1 from matching a response for report 12.
        /// For each call it reads &lt;id&gt;_request.txt from plantillas/logs and writes the image
        /// and description as JSON array text. No matching call returns "".
        /// </summary>
        private string f_str_archivosApp(int p_int_idReporte)
        {
            DataTable l_dtt_peticiones = seg_registroPeticion.f_dttseg_registroPeticiones("aplicacion='f_str_actualizarArchivoServicio' and mensajeRespuesta like '%id_reporte:" + p_int_idReporte.ToString() + "\"%'", "", "id", "");
            string l_str_out = "[";
            foreach (DataRow l_dtR in l_dtt_peticiones.Rows)
            {
                var l_sr = new System.IO.StreamReader((HttpContext.Current.Server.MapPath("~/") + "plantillas/logs/f_str_actualizarArchivoServicio/") + l_dtR["id"].ToString() + "_request.txt");
                var l_job = JObject.Parse(l_sr.ReadToEnd());
                // The base64 text is inserted without escaping; the base64 alphabet has no quotes
                // or backslashes. Member names are written without quotes, which JArray.Parse
                // accepts.
                l_str_out += "{imagen:\"" + l_job.SelectToken("reporteServicioArchivo").SelectToken("imagen").SelectToken("base64").ToString() + "\",";
                l_str_out += "\ndescripcion:\"";
                if (l_job.SelectToken("reporteServicioArchivo").SelectToken("descripcion") != null)
                {
                    // Backslashes are doubled before quotes are escaped, so the description
                    // survives inside the quoted JSON string.
                    l_str_out += l_job.SelectToken("reporteServicioArchivo").SelectToken("descripcion").ToString().Replace("\\", "\\\\").Replace("\"", "\\\"");
                }

                l_str_out += "\"},";
                l_sr.Close();
            }

            if (l_str_out == "[")
            {
                return "";
            }
            else
            {
                // Drops the trailing comma left by the last element before closing the array.
                return l_str_out.Substring(0, l_str_out.Length - 1) + "]";
            }
        }

        /// <summary>
        /// Saves the app's whole report draft as &lt;id_programacion&gt;.txt in the autosave
        /// folder, then moves the OT to the state that matches the activities reached so far. The
        /// response is ok only when the file result starts with ok| and the state change returned
        /// no message. Both results are embedded in the text, as in "ok|'rtaArchivo': 'ok|…',
        /// 'rtaCambioEstado': ''".
        /// </summary>
        public string f_str_autoguardar(string p_str_request)
        {
            JObject l_job_request = JObject.Parse(p_str_request);
            // id_programacion is required, and int.Parse throws if it is not a number. The file
            // name is this number, the same name s_marcarAutoguardado later renames.
            int l_int_idProgramacion = int.Parse(l_job_request["id_programacion"].ToString());
            string l_str_nombreArchivo = l_int_idProgramacion.ToString() + ".txt";
            string l_str_carpeta = "plantillas\\soporte\\autoguardadoapp"; // carpeta específica de la app
            var l_str_error = FabricaArchivo.f_obj_obtenerArchivo().f_str_crearYalamacenarTxt(l_str_nombreArchivo, l_str_carpeta, p_str_request);
            string l_str_cambioEstadoReporte = f_str_cambiarEstadoDocumentoXReporte(l_job_request);
            string l_str_rta = "'rtaArchivo': '{0}', 'rtaCambioEstado': '{1}'";
            if (l_str_error.StartsWith("ok|") && string.IsNullOrWhiteSpace(l_str_cambioEstadoReporte))
            {
                l_str_rta = "ok|" + l_str_rta;
            }
            else
            {
                l_str_rta = "error|" + l_str_rta;
            }

            return m_miscelanea.f_job_armarRespuesta(null, string.Format(l_str_rta, l_str_error, l_str_cambioEstadoReporte), l_int_idProgramacion).ToString();
        }

        /// <summary>
        /// Moves the document to the state linked to the last catalog order found in the request's
        /// actividades. This happens only when actividades is a non-empty array. id_ot is then
        /// required, and the cast throws if it is absent. A state id of 0 or less leaves the
        /// document unchanged and returns "".
        /// </summary>
        private string f_str_cambiarEstadoDocumentoXReporte(JObject p_job_request)
        {
            string l_mensajeRespuesta = string.Empty;
            var actividades = p_job_request["actividades"];
            if (actividades != null && actividades.Type == JTokenType.Array)
            {
                if (actividades != null && actividades.HasValues)
                {
                    var ordenPlantilla = actividades.ToString();
                    int id_ot = (int)p_job_request["id_ot"];
                    int id_estadoDocumento = FabricaDocumentos.obtenerDocumentoServicio(m_int_idUsuario, m_str_eid, m_str_uid).f_int_obtenerIdEstadoDocumentoXOrdenUltimoCatalogo(id_ot, ordenPlantilla);
                    if (id_estadoDocumento > 0)
                    {
                        doc_documento l_obj_documento = new doc_documento(id_ot, m_int_idUsuario);
                        Documento l_obj_documentoMgr = new Documento();
                        // 1900-01-01 is passed as the date argument of the state change.
                        l_mensajeRespuesta = l_obj_documentoMgr.f_str_cambiarEstadoDocumento(ref l_obj_documento, id_estadoDocumento, m_str_eid, m_str_uid, m_int_idUsuario, m_str_eid, m_str_eid, string.Empty, new DateTime(1900, 1, 1), true, null);
                    }
                }
            }

            return l_mensajeRespuesta;
        }

        /// <summary>
        /// Saves the whole attachments request as &lt;id_programacion&gt;att.txt. id_programacion
        /// is read from inside the adjuntos object, not the top level.
        /// f_str_cargarAdjuntosAutoguardado later reads adjuntos.archivos from this file.
        /// </summary>
        public string f_str_autoguardarAdjuntos(string p_str_request)
        {
            JObject l_job_request = JObject.Parse(p_str_request);
            JObject l_job_adjuntos = JObject.Parse(l_job_request["adjuntos"].ToString());
            int l_int_idProgramacion = int.Parse(l_job_adjuntos["id_programacion"].ToString());
            string l_str_nombreArchivo = l_int_idProgramacion.ToString() + "att.txt";
            string l_str_carpeta = "plantillas\\soporte\\autoguardadoapp"; // carpeta específica de la app
            var l_str_error = FabricaArchivo.f_obj_obtenerArchivo().f_str_crearYalamacenarTxt(l_str_nombreArchivo, l_str_carpeta, p_str_request);
            return m_miscelanea.f_job_armarRespuesta(null, l_str_error, l_int_idProgramacion).ToString();
        }

        /// <summary>
        /// Collects the drafts belonging to an OT: for each of its programming rows, the report
        /// draft &lt;id&gt;.txt and attachments draft &lt;id&gt;att.txt, keyed by programming id.
        /// It also looks for drafts named with the OT id itself. Files whose id_ot differs from the
        /// OT are left out. Each draft is returned as base64 of its UTF-8 text.
        /// </summary>
        public string f_str_obtenerAutoguardadosXOT(int p_int_idOT)
        {
            DataTable l_dtt_programaciones = a_consultaBD.f_dtt_datosXtabla("ort_programacion", "[id_documento.ot] = " + p_int_idOT.ToString(), "id", m_str_eid);
            JObject mergedJson = new JObject();
            foreach (DataRow l_dtR_programacion in l_dtt_programaciones.Rows)
            {
                JObject borradores = f_job_agregarBorrador(l_dtR_programacion["id"].ToString(), p_int_idOT);
                if (borradores.Count > 0)
                {
                    mergedJson.Add(l_dtR_programacion["id"].ToString(), borradores);
                }
            }

            JObject borrador = f_job_agregarBorrador(p_int_idOT.ToString(), p_int_idOT);
            if (borrador.Count > 0)
            {
                // The indexer is used so that an OT id equal to a programming id replaces that
                // entry instead of throwing on a duplicate key. For example, OT 15 and programming
                // 15 share one key.
                mergedJson[p_int_idOT.ToString()] = borrador;
            }

            return mergedJson.ToString();
        }

        /// <summary>
        /// Signs several reports with one image. id_reportes is a comma-separated list such as
        /// "10,11", and each id is signed with the decoded imagen. When both fields are absent only
        /// the imagen message is returned, because it is checked last. Each failed signature
        /// replaces the previous message, so only the last failure is reported.
        /// </summary>
        public string f_str_recibirFirmaServicios(string p_str_request)
        {
            string l_str_out = "";
            JObject l_job_request = JObject.Parse(p_str_request);

            // nodo técnico
            if (l_job_request.SelectToken("id_reportes") == null || l_job_request.SelectToken("id_reportes").ToString() == "")
            {
                l_str_out = "schema|No existe el campo id_reportes";
            }

            // nodo técnico
            if (l_job_request.SelectToken("imagen") == null || l_job_request.SelectToken("imagen").ToString() == "")
            {
                l_str_out = "schema|No existe el campo imagen";
            }

            string l_reportes = l_job_request["id_reportes"]?.ToString() ?? "";
            string l_imagen = l_job_request["imagen"]?.ToString();
            string[] arrayReportes = l_reportes.Split(',');
            if (l_str_out == "")
            {
                foreach (string item in arrayReportes)
                {
                    // int.Parse throws on an empty or non-numeric list entry; surrounding spaces
                    // are accepted.
                    int l_int_idReporte = int.Parse(item);
                    string l_tabla = "ort_reporteTecnico";
                    // The same image is decoded again for every report, and
                    // Convert.FromBase64String throws if it is not valid base64.
                    byte[] base64decoded = Convert.FromBase64String(l_imagen);
                    string l_str_firma = FabricaFirmas.f_obj_obtenerFirma(m_str_eid, m_int_idUsuario).f_str_firmarObjeto(l_int_idReporte, l_tabla, "", base64decoded);
                    if (!l_str_firma.ToLower().StartsWith("ok|"))
                    {
                        l_str_out = "error|" + l_str_firma.Split('|')[1];
                    }
                }
            }

            return m_miscelanea.f_job_armarRespuesta(null, l_str_out == "" ? "ok|" : l_str_out, 0).ToString();
        }

        /// <summary>
        /// Creates an expense document for the OT from the app's detalleGasto array and links the
        /// new expense to the report. An empty array does nothing. The expense is named after the
        /// OT's prefix, number and description, dated with the programming start, and sent with the
        /// prefix code GIC_REG, priority ALTA and currency 1. A successful creation returns ""; any
        /// other result comes back as an info message, so the report still counts as saved.
        /// </summary>
        private string f_str_guardarGasto(JArray p_jar_detalleGasto, int p_idOT, DateTime p_fecha, ort_reporteTecnico p_reporte)
        {
            string l_str_out = "";

            if (p_jar_detalleGasto.Count > 0)
            {
                JObject l_job_gasto = new JObject();
                var l_obj_ot = new doc_documento_ot(p_idOT, m_int_idUsuario);
                l_job_gasto.Add("documento_gasto", (l_obj_ot.a_str_prefijo + " - " + l_obj_ot.a_int_documento_numero.ToString() + "  " + l_obj_ot.a_str_documento_ot));
                l_job_gasto.Add("fecha_ff", p_fecha);
                l_job_gasto.Add("fecha_fh", p_fecha);
                l_job_gasto.Add("id_prefijoDocumento", "GIC_REG");
                l_job_gasto.Add("id_prioridadDocumento", "ALTA");
                l_job_gasto.Add("id_moneda", 1);
                l_job_gasto.Add("id_usuario_solicitante", m_int_idUsuario);
                l_job_gasto.Add("concepto", string.Empty);
                l_job_gasto.Add("gas_detalleGasto", p_jar_detalleGasto);

                l_str_out = capadatos.samm_datos.doc_documento_gasto.f_str_crearGasto(l_job_gasto, m_str_eid, m_str_uid, m_int_idUsuario, 0);

                // An "ok|<id>" answer is split so the report keeps the expense id. It is then cut
                // back to "ok|" so the check below treats it as success.
                if (l_str_out.StartsWith("ok|") && l_str_out.Split('|').Length > 1)
                {
                    var l_respuesta = l_str_out.Split('|');
                    string l_idDocumento = l_respuesta[1];
                    l_str_out = l_respuesta[0] + "|";
                    p_reporte.a_int_id_documento_gasto = System.Convert.ToInt32(l_idDocumento);
                    p_reporte.f_strActualizar();
                }

                if (l_str_out != "ok|")
                {
                    l_str_out = "info|crearGasto: " + l_str_out;
                }
                else
                {
                    l_str_out = "";
                }
            }

            return l_str_out;
        }

        ////Devuelve todo el json si coincide
        private JObject f_job_agregarBorrador(string p_str_nombreArchivo, int p_int_idOT)
        {
            string l_ruta = @"{0}plantillas\soporte\autoguardadoapp\{1}.txt";
            string l_str_rutaServidor = System.Web.HttpContext.Current.Server.MapPath("~/");
            string l_reporteArchivo;
            JObject mergedJson = new JObject();

            if (File.Exists(string.Format(l_ruta, l_str_rutaServidor, p_str_nombreArchivo)))
            {
                l_reporteArchivo = m_miscelanea.f_str_leerArchivo(string.Format(l_ruta, "", p_str_nombreArchivo), out var l_mensaje);
                if (string.IsNullOrEmpty(l_mensaje) && f_bol_autoguardadoPerteneceAOT(p_int_idOT, l_reporteArchivo))
                {
                    mergedJson.Add("reporte", f_str_convertirToBase64(l_reporteArchivo));
                }
            }

            if (File.Exists(string.Format(l_ruta, l_str_rutaServidor, p_str_nombreArchivo + "att")))
            {
                l_reporteArchivo = m_miscelanea.f_str_leerArchivo(string.Format(l_ruta, "", p_str_nombreArchivo + "att"), out var l_mensaje);
                if (string.IsNullOrEmpty(l_mensaje) && f_bol_autoguardadoAdjuntosPerteneceAOT(p_int_idOT, l_reporteArchivo))
                {
                    mergedJson.Add("adjunto", f_str_convertirToBase64(l_reporteArchivo));
                }
            }

            return mergedJson;
        }

        /// <summary>
        /// True only when the draft has a non-blank adjuntos member whose id_ot equals the OT.
        /// adjuntos is re-parsed from its text, so it must be an object.
        /// </summary>
        private bool f_bol_autoguardadoAdjuntosPerteneceAOT(int p_int_idOT, string p_str_contenido)
        {
            JObject l_job_reporteArchivo = JObject.Parse(p_str_contenido);
            JToken l_jtk_adjunto = l_job_reporteArchivo["adjuntos"];
            return l_jtk_adjunto != null && !string.IsNullOrWhiteSpace(l_jtk_adjunto.ToString()) && f_bol_autoguardadoPerteneceAOT(p_int_idOT, l_jtk_adjunto.ToString());
        }

        /// <summary>
        /// Compares id_ot as text. A draft holding id_ot 15 matches OT 15, while a missing or blank
        /// id_ot never matches.
        /// </summary>
        private bool f_bol_autoguardadoPerteneceAOT(int p_int_idOT, string p_str_contenido)
        {
            JObject l_job_reporteArchivo = JObject.Parse(p_str_contenido);
            JToken l_jtk_idOT = l_job_reporteArchivo["id_ot"];
            return l_jtk_idOT != null && !string.IsNullOrWhiteSpace(l_jtk_idOT.ToString()) && l_jtk_idOT.ToString() == p_int_idOT.ToString();
        }

        /// <summary>
        /// Encodes the draft text as UTF-8 bytes and then base64, so the app gets the exact file
        /// content inside a plain JSON string.
        /// </summary>
        private string f_str_convertirToBase64(string p_str_valor)
        {
            byte[] l_byt_data = System.Text.Encoding.UTF8.GetBytes(p_str_valor);
            return System.Convert.ToBase64String(l_byt_data);
        }
    }
}
