/*
 * Builds the checklist JSON that the mobile app fills in during an asset survey of a branch, and
 * applies the filled-in checklist the app sends back. f_str_contruirJSONChecklList loads shared
 * DataTables into fields, then assembles the template, branch, main equipment and component
 * sections through f_job_contruirAtributo. That method describes an empty field when given
 * equipment id 0 and reports stored values when given a real id. f_str_actualizarInvetario runs
 * create, update, history and delete steps in that order, and f_str_actualizarArchivoInventario
 * stores one uploaded image. Branch, checklist, OT and report ids live in instance fields that the
 * public methods set and the helpers read. Failures come back as message strings, and "" means
 * success.
 */
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;
using samcore;
using samm_logica;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Controllers.Seguridad;

namespace Controllers.Activos
{
    /// <summary>
    /// Holds per-request state in its private fields, so each public entry point first sets the
    /// branch, checklist and related ids that the private builders and savers depend on. Two calls
    /// running on the same instance would read and overwrite each other's values.
    /// </summary>
    public class LevantamientoActivos
    {
        /// <summary>
        /// Checklist (pruebaCheckList) id. It filters the checklist attribute rows and the survey
        /// queries, and it is written into every equipoAtributo record saved by
        /// f_str_guardarEquipoAtributo.
        /// </summary>
        private int a_int_idCheckList;
        /// <summary>
        /// Branch id. It is used in every equipment lookup. In the new-app path of
        /// f_str_contruirJSONChecklList it is resolved through doc_documento_ot rather than taken
        /// straight from the parameter.
        /// </summary>
        private int a_int_idSucursal;
        /// <summary>
        /// OT id read from the request. When it is greater than zero it changes the save path in
        /// f_str_prepararCampoDiligenciado and makes touched equipment collect in a_intv_equipos
        /// for the history step. f_str_actualizarInvetario does not reset it, so it keeps any value
        /// an earlier call on this instance set.
        /// </summary>
        private int a_int_idOT;
        /// <summary>
        /// Report id passed to the history generation and used as the object id when an image is
        /// also filed under ort_reporteTecnico. Like the OT id, it is only overwritten when the
        /// request carries it.
        /// </summary>
        private int a_int_idReporteTecnico;
        /// <summary>
        /// Set once per update request, so every image moved aside during that request lands in the
        /// same historico_ folder, whose name is built from this time in yyyyMMddHHmmssffff format.
        /// </summary>
        private DateTime a_dat_fechaPeticion;
        /// <summary>
        /// Ids of equipment written while an OT is active, kept without duplicates. They are joined
        /// with commas, for example "12,15", and passed to f_dtt_generarHistoriaEquipoAtributo
        /// after the create and update steps.
        /// </summary>
        private ArrayList a_intv_equipos;
        /// <summary>
        /// Checklist attribute rows (id_atributo, default text, list id, order) for the current
        /// checklist. f_job_contruirAtributo filters them by attribute id to read id_lista, orden
        /// and the default value.
        /// </summary>
        private DataTable m_dtt_cat_pruebaCheckList_atributo;
        /// <summary>
        /// Equipment states loaded once per build. They become the options of every synthetic type
        /// 11 (state) entry.
        /// </summary>
        private DataTable m_dtt_estadosEquipo;
        /// <summary>
        /// Stored inventory values used to fill valorActual. f_job_construirSucursal creates this
        /// table for the branch's main equipment, and f_jar_construirComponentes merges the other
        /// equipment's rows into it, so the branch must be built before the equipment and component
        /// parts read it.
        /// </summary>
        private DataTable m_dtt_equipoAtributo;
        /// <summary>
        /// Snapshot of the branch's inventory records that have no OT and no report, taken once
        /// before the create and update steps. Records inserted later in the same request are not
        /// in it.
        /// </summary>
        private DataTable m_dtt_equipoAtributoGuardar;

        /// <summary>
        /// User id passed to every data object constructor and to the history call, and written as
        /// the modifying user in the direct SQL update.
        /// </summary>
        public int m_int_idUsuario { get; set; }
        /// <summary>
        /// Passed as the eid argument to most data-layer queries and inserts, and appended to the
        /// option lookup query in f_str_prepararCampoDiligenciado.
        /// </summary>
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }

        /// <summary>
        /// Returns true only when the token's "app" claim starts with "appSamm" and its "version"
        /// claim is at least the threshold built below. An empty claim returns false.
        /// </summary>
        private bool esNuevaApp()
        {
            string app = TokenGenerator.f_str_getClaimValue("app");
            if (app == "" || !app.StartsWith("appSamm"))
            {
                return false;
            }

            string version = TokenGenerator.f_str_getClaimValue("version");
            if (version == "")
            {
                return false;
            }

            string[] versionAppArray = version.Split('.');
            string[] versionCodigoSamm = versionAppArray[3].Split('-');

            int ma = 1, me = 4, mi = 3, pa = 1;
            double numVersion = ma * Math.Pow(10, 11) + me * Math.Pow(10, 8) + mi * Math.Pow(10, 5) + pa * Math.Pow(10, 2);
            double d_int_version_app = int.Parse(versionAppArray[0]) * Math.Pow(10, 11) + int.Parse(versionAppArray[1]) * Math.Pow(10, 8) + int.Parse(versionAppArray[2]) * Math.Pow(10, 5) + int.Parse(versionCodigoSamm[0]) * Math.Pow(10, 2);

            return d_int_version_app >= numVersion;
        }

        /// <summary>
        /// Toma la lista de chequeo y arma la plantilla para cargar en la app
        /// </summary>
        public string f_str_contruirJSONChecklList(string p_str_idSucursal)
        {
            DataTable dtt_checklistPrincipal = null;
            JObject obj_checklist;
            // For the new app the parameter goes to the _ot checklist query and to
            // doc_documento_ot, and the branch is that document's a_int_id_sucursal. Older apps
            // pass the branch id, which drives the per-branch query directly. Both paths take the
            // checklist id from the first returned row.
            if (esNuevaApp())
            {
                int int_idSucursal = int.Parse(p_str_idSucursal);
                dtt_checklistPrincipal = cat_pruebaCheckList.f_dtt_itemsListaAllenar_ot(int_idSucursal);
                a_int_idCheckList = int.Parse(dtt_checklistPrincipal.Rows[0]["id_lista"].ToString());
                a_int_idSucursal = new doc_documento_ot(int_idSucursal, -1).a_int_id_sucursal;
            }
            else
            {
                a_int_idSucursal = int.Parse(p_str_idSucursal);
                dtt_checklistPrincipal = cat_pruebaCheckList.f_dtt_itemsListaAllenar_sucursal(a_int_idSucursal);
                a_int_idCheckList = int.Parse(dtt_checklistPrincipal.Rows[0]["id_lista"].ToString());
            }

            // Both tables must be loaded before any attribute is built, because
            // f_job_contruirAtributo reads them for order, defaults and state options.
            m_dtt_cat_pruebaCheckList_atributo = cat_pruebaCheckList_atributo.f_dttcat_pruebaCheckList_atributos("id_pruebaCheckList = " + a_int_idCheckList.ToString(), "", "id_atributo,pruebaCheckList_atributo, id_pruebaCheckList, orden", "");
            m_dtt_estadosEquipo = equ_estadoEquipo.f_dttequ_estadoEquipos("", "", "id, estadoEquipo", m_str_eid);
            obj_checklist = new JObject();

            // The order here matters: f_job_construirSucursal creates m_dtt_equipoAtributo, which
            // the equipment and component builders then read and extend.
            obj_checklist.Add("id_lista", a_int_idCheckList);
            obj_checklist.Add("plantilla_atributos", f_jar_construirPlantillaAtributos(dtt_checklistPrincipal));
            obj_checklist.Add("sucursal", f_job_construirSucursal());
            obj_checklist.Add("equipo", f_job_construirEquipo());
            obj_checklist.Add("secciones_componentes", f_jar_construirComponentes());

            // The app receives a single root object {"checklist": {id_lista, plantilla_atributos,
            // sucursal, equipo, secciones_componentes}}.
            return new JObject
            {
                { "checklist", obj_checklist }
            }.ToString();
        }

        /// <summary>
        ///     Construye el json de la plantilla de atributos
        /// </summary>
        /// <param name="p_dtt_checklistPrincipal">datatable con todos los atributos de la lista de chequeo</param>
        /// <returns>arreglo de objetos de los atributos</returns>
        private JArray f_jar_construirPlantillaAtributos(DataTable p_dtt_checklistPrincipal)
        {
            JArray jar_json = new JArray();
            // Section ids that have already received their extra model and state entries, so a
            // section with several dependent attributes emits those entries only once.
            ArrayList arli_seccionesAtributo = new ArrayList();
            int int_idAtributo;

            foreach (DataRow dr_fila in p_dtt_checklistPrincipal.Rows)
            {
                int_idAtributo = int.Parse(dr_fila["id"].ToString());
                // Este if determina si es un atributo dependiente
                if ((dr_fila["seccion_codigo"].ToString()).Contains("-") && !arli_seccionesAtributo.Contains(dr_fila["id_seccionAtributo"].ToString()))
                {
                    // A code such as "cpt-12" splits into ["cpt", "12"], and only the first
                    // element decides what happens next.
                    string[] arr_seccionPadre_atributo = dr_fila["seccion_codigo"].ToString().Split('-');

                    // El arr_seccionPadre_atributo[1] puede devolver el id del atributo o la posicion de la opcion en un campo tipo lista
                    string str_idAtributo = arr_seccionPadre_atributo[1];

                    // Sections coded "equ" get no extra entries. Other hyphenated sections get a
                    // model selector (only when the row has a family) and a state selector, placed
                    // before the row's own attribute. For a first "cpt-" row with family 3, three
                    // entries result: model, state, then the attribute.
                    if (arr_seccionPadre_atributo[0].ToLower() != "equ")
                    {
                        // si la familia es mayor que 0 implica que este atributo tiene un campo tipo lista que controla la visualizacion de los diferentes atributos
                        if (int.Parse(dr_fila["id_familia"].ToString()) > 0)
                        {
                            jar_json.Add(f_job_contruirAtributo(int_idAtributo, true, int.Parse(dr_fila["id_familia"].ToString()), a_int_idSucursal, 0, false, dr_fila["familia"].ToString()));
                        }

                        jar_json.Add(f_job_contruirAtributo(int_idAtributo, true, 0, a_int_idSucursal, 0, true, dr_fila["familia"].ToString()));
                        arli_seccionesAtributo.Add(dr_fila["id_seccionAtributo"].ToString());
                    }
                }

                // Every row, dependent or not, adds its own attribute entry in template mode
                // (equipment id 0).
                jar_json.Add(f_job_contruirAtributo(int_idAtributo, true, 0, a_int_idSucursal, 0, false, dr_fila["familia"].ToString()));
            }
            return jar_json;
        }

        /// <summary>
        ///     Construye cada atributo en un json
        /// </summary>
        /// <param name="p_int_idAtributo"></param>
        /// <param name="p_bol_jsonPrincipal"></param>
        /// <param name="p_int_idFamilia"></param>
        /// <param name="p_int_idEquipo"></param>
        /// <returns></returns>
        private JObject f_job_contruirAtributo(int p_int_idAtributo, bool p_bol_jsonPrincipal, int p_int_idFamilia, int p_int_idSucusal, int p_int_idEquipo, bool p_bol_esEstadEquipo, string strFamilia)
        {
            // Produces one attribute object in one of two modes. Equipment id 0 gives a full
            // template description (section, type, options, order, limits, default), and a
            // positive equipment id gives only id, item and the stored valorActual. A negative id
            // gives only id and item.
            JObject obj_atributo = new JObject();

            cat_atributo obj_cat_atributo = new cat_atributo(p_int_idAtributo, 1);
            int int_tipoAtributo = 0;

            // Chooses the entry's identity. A normal attribute uses its catalog id, name and type.
            // A positive family gives a synthetic type 10 model selector keyed by the family id.
            // The state flag gives a synthetic type 11 entry with id 0. If both a family and the
            // flag are set, the family wins.
            if (p_int_idFamilia <= 0 && p_bol_esEstadEquipo == false)
            {
                obj_atributo.Add("id", obj_cat_atributo.a_int_id);
                obj_atributo.Add("item", obj_cat_atributo.a_str_atributo);
                int_tipoAtributo = obj_cat_atributo.a_int_id_tipoAtributo;
            }
            else if (p_int_idFamilia > 0)
            {
                int_tipoAtributo = 10;
                obj_atributo.Add("id", p_int_idFamilia);
                obj_atributo.Add("item", "Seleccione modelo de " + strFamilia);
            }
            else if (p_bol_esEstadEquipo == true)
            {
                int_tipoAtributo = 11;
                obj_atributo.Add("id", 0);
                obj_atributo.Add("item", "Estado");
            }

            if (p_int_idEquipo == 0)
            {
                // Rows of the checklist attribute table for this attribute. Reading Rows[0] below
                // requires at least one match, so template mode expects the attribute to be on the
                // current checklist.
                DataView dtt_vista = new DataView(m_dtt_cat_pruebaCheckList_atributo, "id_atributo=" + p_int_idAtributo.ToString(), "",
                    DataViewRowState.CurrentRows);
                DataTable dtt_atributo = dtt_vista.ToTable();
                string str_codSeccion = "";

                // Only principal entries carry section data and id_lista. The section code is cut
                // to its first three characters, such as "suc", and that value also drives the
                // default-value lookup further down.
                if (p_bol_jsonPrincipal)
                {
                    cat_seccionAtributo obj_cat_seccionAtributo = new cat_seccionAtributo(obj_cat_atributo.a_int_id_seccionAtributo, 1);

                    obj_atributo.Add("id_seccion", obj_cat_seccionAtributo.a_int_id);
                    obj_atributo.Add("seccion", obj_cat_seccionAtributo.a_str_seccionAtributo);
                    str_codSeccion = obj_cat_seccionAtributo.a_str_seccionAtributo_codigo.Substring(0, 3);
                    obj_atributo.Add("seccion_codigo", str_codSeccion);
                    obj_atributo.Add("id_lista", int.Parse(dtt_atributo.Rows[0]["id_pruebaCheckList"].ToString()));
                }

                obj_atributo.Add("tipo", int_tipoAtributo);

                JArray obj_opciones = new JArray();

                // Options depend on the entry's identity. Catalog types 4, 5 and 9 read their rows
                // from equ_opcionAtributo ordered by id, and only type 9 options list dependent
                // attributes. State entries list every equipment state, and model entries list the
                // catalog models of the family. Any other type gets an empty array.
                if (p_int_idFamilia == 0 && p_bol_esEstadEquipo == false)
                {
                    if (obj_cat_atributo.a_int_id_tipoAtributo == 4 || obj_cat_atributo.a_int_id_tipoAtributo == 5 ||
                        obj_cat_atributo.a_int_id_tipoAtributo == 9)
                    {
                        foreach (DataRow dr in equ_opcionAtributo.f_dttequ_opcionAtributos("id_atributo = " + obj_cat_atributo.a_int_id.ToString(), "", "id", "").Rows)
                        {
                            int int_idOpcion = int.Parse(dr["id"].ToString());
                            bool bol_esListaCondicional = obj_cat_atributo.a_int_id_tipoAtributo == 9 ? true : false;
                            obj_opciones.Add(f_job_contruirOpcionAtributo(int_idOpcion, bol_esListaCondicional));
                        }
                    }
                }
                else if (p_bol_esEstadEquipo == true)
                {
                    foreach (DataRow dr in m_dtt_estadosEquipo.Rows)
                    {
                        JObject obj_item_estado = new JObject();
                        obj_item_estado.Add("id", int.Parse(dr["id"].ToString()));
                        obj_item_estado.Add("opcion", dr["estadoEquipo"].ToString());
                        obj_item_estado.Add("atributoDependiente", null);

                        obj_opciones.Add(obj_item_estado);
                    }
                }
                else
                {
                    foreach (DataRow dr in cat_catalogo_equipo.f_dttcat_catalogo_equipos("cat_catalogo_equipo_id_familia = " + p_int_idFamilia.ToString(), "", "id, [catalogo.equipo] catalogo", "01").Rows)
                    {
                        JObject obj_item_modelo = new JObject();
                        obj_item_modelo.Add("id", int.Parse(dr["id"].ToString()));
                        obj_item_modelo.Add("opcion", dr["catalogo"].ToString());
                        obj_item_modelo.Add("atributoDependiente", null);

                        obj_opciones.Add(obj_item_modelo);
                    }
                }

                obj_atributo.Add("opciones", obj_opciones);
                obj_atributo.Add("esVariable", obj_cat_atributo.a_bol_esVariable);

                // Normal attributes take their order and obligatorio flag from the checklist and
                // catalog. The synthetic state and model entries get fixed orders -1 and -2 and
                // are always obligatory.
                if (p_int_idFamilia == 0 && p_bol_esEstadEquipo == false)
                {
                    obj_atributo.Add("orden", int.Parse(dtt_atributo.Rows[0]["orden"].ToString()));
                    obj_atributo.Add("obligatorio", obj_cat_atributo.a_bol_esObligatorio);
                }
                else if (p_bol_esEstadEquipo == true)
                {
                    obj_atributo.Add("orden", -1);
                    // Siempre es obligatorio el estado equipo
                    obj_atributo.Add("obligatorio", true);
                }
                else
                {
                    obj_atributo.Add("orden", -2);
                    obj_atributo.Add("obligatorio", true);
                }

                obj_atributo.Add("minimo", obj_cat_atributo.a_dbl_valorMinimo);
                obj_atributo.Add("maximo", obj_cat_atributo.a_dbl_ValorMaximo);
                obj_atributo.Add("unidad", obj_cat_atributo.a_int_id_unidad);

                // A normal attribute is marked esDependiente when at least one active link in
                // cat_atributo_opcionAtributo points to it. Model and state entries are always
                // false.
                if (p_int_idFamilia == 0 &&
                    cat_atributo_opcionAtributo.f_dttcat_atributo_opcionAtributos("id_atributo = " + p_int_idAtributo.ToString() + " and active = 1", "", "1", "01").Rows.Count > 0 && p_bol_esEstadEquipo == false)
                {
                    // si esta activo es que hay atributos dependientes de este atributo, por eso lo ponemos true el campo
                    obj_atributo.Add("esDependiente", true);
                }
                else
                {
                    obj_atributo.Add("esDependiente", false);
                }

                // unicamente los atributos que no son tipo lista traen valores por defecto
                if (obj_cat_atributo.a_str_atributo_codigo == "" && int_tipoAtributo != 11 && int_tipoAtributo != 10 && int_tipoAtributo != 4 &&
                    int_tipoAtributo != 9 && int_tipoAtributo != 5)
                {
                    obj_atributo.Add("vrDefecto", dtt_atributo.Rows[0]["pruebaCheckList_atributo"].ToString());
                }
                else if (obj_cat_atributo.a_str_atributo_codigo.Contains("dfl-") && int_tipoAtributo != 11 && int_tipoAtributo != 10 && int_tipoAtributo != 4 &&
                         int_tipoAtributo != 9 && int_tipoAtributo != 5)
                {
                    if (str_codSeccion.ToLower() == "suc")
                    {
                        // The column name is the code after "dfl-", aliased as vrDefecto. For
                        // example, "dfl-telefono" selects "telefono vrDefecto" from the branch row
                        // with the given id.
                        DataTable dtt_valorTablaSucursal = ter_sucursal.f_dttter_sucursales("id = " + p_int_idSucusal.ToString(), "", obj_cat_atributo.a_str_atributo_codigo.Substring(4, obj_cat_atributo.a_str_atributo_codigo.Length - 4) + " vrDefecto", "01");

                        obj_atributo.Add("vrDefecto", dtt_valorTablaSucursal.Rows[0]["vrDefecto"].ToString());
                    }
                    else
                    {
                        obj_atributo.Add("vrDefecto", "");
                    }
                }
                else
                {
                    obj_atributo.Add("vrDefecto", "");
                }
            }
            else if (p_int_idEquipo > 0)
            {
                // Value mode for list types: every stored row for this equipment and attribute
                // adds its option id, so a multi-select holding options 3 and 8 gives [3, 8]. The
                // first row's text becomes comentario. No rows gives an empty array and no
                // comentario.
                if (int_tipoAtributo == 4 || int_tipoAtributo == 5 || int_tipoAtributo == 9)
                {
                    JArray jar_valorActual = new JArray();
                    DataTable dtt_atributosSeleccionados = new DataView(m_dtt_equipoAtributo,
                        "id_equipo = " + p_int_idEquipo.ToString() + " and id_atributo = " + p_int_idAtributo.ToString(),
                        "",
                        DataViewRowState.CurrentRows).ToTable();

                    foreach (DataRow dr in dtt_atributosSeleccionados.Rows)
                    {
                        jar_valorActual.Add(int.Parse(dr["id_opcionAtributo"].ToString()));
                    }

                    obj_atributo.Add("valorActual", jar_valorActual);

                    if (dtt_atributosSeleccionados.Rows.Count > 0)
                    {
                        obj_atributo.Add("comentario", dtt_atributosSeleccionados.Rows[0]["equipoAtributo"].ToString());
                    }
                }
                else if (int_tipoAtributo == 7)
                {
                    // Type 7 holds an image. Only when the descargarArchivo setting is "1" is the
                    // file named after the attribute plus ".png" read as base64 from
                    // archivos\equ_equipo\<id>\. Otherwise, or when no such file is found,
                    // valorActual is "".
                    string str_base64 = "";
                    if (System.Configuration.ConfigurationManager.AppSettings["descargarArchivo"] == "1")
                    {
                        int idObjeto = p_int_idEquipo;
                        string tabla = "equ_equipo";
                        string rutaServidor = System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "\\archivos\\" + tabla + "\\" + idObjeto.ToString() + "\\";
                        DataRow[] archivos = FabricaArchivo.f_obj_obtenerArchivo().f_dtt_obtenerArchivoBase64(rutaServidor, tabla, idObjeto, false).Select("nombreArchivo = '" + obj_cat_atributo.a_str_atributo + ".png'");
                        if (archivos.Length > 0)
                        {
                            str_base64 = archivos[0]["archivo"].ToString();
                        }
                    }
                    obj_atributo.Add("valorActual", str_base64);
                }
                else
                // asigna los valores de valorActual segun sea atributo, modelo o estado del equipo
                {
                    if (p_int_idFamilia == 0 && p_bol_esEstadEquipo == false)
                    {
                        // Other types take the text of the newest stored row (ordered by id desc).
                        // When no row exists, valorActual is left out entirely rather than sent
                        // empty.
                        DataView dtt_atributo = new DataView(m_dtt_equipoAtributo, "id_equipo = " + p_int_idEquipo.ToString() + " and id_atributo = " + p_int_idAtributo.ToString(), "id desc", DataViewRowState.CurrentRows);

                        if (dtt_atributo.Count > 0)
                            obj_atributo.Add("valorActual", dtt_atributo[0]["equipoAtributo"].ToString());
                    }
                    else if (p_int_idFamilia > 0)
                    {
                        JArray jar_valorActual = new JArray();

                        // Model and state values are read from the equipment record itself, not
                        // from stored attribute rows, and are sent as one-element arrays to match
                        // the list format.
                        jar_valorActual.Add(new equ_equipo(p_int_idEquipo, 1).a_int_id_catalogo_equipo);
                        obj_atributo.Add("valorActual", jar_valorActual);
                    }
                    else if (p_bol_esEstadEquipo == true)
                    {
                        JArray jar_valorActual = new JArray();

                        jar_valorActual.Add(new equ_equipo(p_int_idEquipo, 1).a_int_id_estadoEquipo);
                        obj_atributo.Add("valorActual", jar_valorActual);
                    }
                }
            }

            return obj_atributo;
        }

        /// <summary>
        /// Builds one option as {id, opcion, atributoDependiente}. For conditional lists (type 9),
        /// the active links of the option give a comma-joined list of attribute ids such as
        /// "12,15".
        /// </summary>
        private JObject f_job_contruirOpcionAtributo(int p_int_idOpcionAtributo,
            bool p_bol_esListaCondicional)
        {
            JObject obj_itemLista = new JObject();
            equ_opcionAtributo obj_opcionequ = new equ_opcionAtributo(p_int_idOpcionAtributo, 1);
            obj_itemLista.Add("id", obj_opcionequ.a_int_id);
            obj_itemLista.Add("opcion", obj_opcionequ.a_str_opcionAtributo);

            string str_atributoDependiente = null;
            if (p_bol_esListaCondicional)
            {
                str_atributoDependiente = samcore.Miscelanea.f_str_campoToComas(
                    cat_atributo_opcionAtributo.f_dttcat_atributo_opcionAtributos("id_opcionAtributo = " + obj_opcionequ.a_int_id.ToString() + " and active = 1", "", "id_atributo", ""), "id_atributo", ",");

                // An option with no active links sends null instead of "", which matches the null
                // used for state and model options.
                if (str_atributoDependiente == "")
                {
                    str_atributoDependiente = null;
                }
            }
            obj_itemLista.Add("atributoDependiente", str_atributoDependiente);

            return obj_itemLista;
        }

        /// <summary>
        ///     Construye las secciones y los atributos de la sucursal o del equipo principal
        /// </summary>
        /// <param name="p_int_id">Es el id de la sucursal o el id del equipo</param>
        /// <param name="p_str_codSeccion">Es el codigo de la seccion: equ para equipo o suc para sucursal</param>
        /// <returns></returns>
        private JArray f_jar_construirSecciones(int p_int_id, string p_str_codSeccion)
        {
            // Walks rows grouped by section and closes a section when the next row belongs to
            // another section or the rows run out. For example, rows in sections A, A, B emit
            // section A with two attributes after the second row, then section B with one after
            // the third. The rows must therefore arrive with each section's rows next to each
            // other.
            JArray jar_secciones = new JArray();
            JArray jar_atributos = new JArray();
            int int_conteo = 0;
            // The same equipment id is used for both the branch ("suc") and equipment ("equ")
            // calls. The section code passed here decides which attributes the query returns.
            DataTable dtt_equipoAtributos = equ_equipoAtributo.f_dtt_equipoAtributoLevantamientoActivos(p_int_id, a_int_idCheckList, p_str_codSeccion, m_str_eid, a_int_idSucursal);

            foreach (DataRow dtr_fila in dtt_equipoAtributos.Rows)
            {
                jar_atributos.Add(f_job_contruirAtributo(int.Parse(dtr_fila["id_atributo"].ToString()), false, 0, a_int_idSucursal, p_int_id, false, dtr_fila["familia"].ToString()));
                int_conteo++;
                bool booAgregarSeccion = true;

                // The end-of-rows test comes first so that the next-row lookup at index int_conteo
                // never reads past the last row.
                if (dtt_equipoAtributos.Rows.Count == int_conteo)
                {
                    booAgregarSeccion = false;
                }
                else if (int.Parse(dtr_fila["cat_atributo_id_seccionAtributo"].ToString()) != int.Parse(dtt_equipoAtributos.Rows[int_conteo]["cat_atributo_id_seccionAtributo"].ToString()))
                {
                    booAgregarSeccion = false;
                }

                if (booAgregarSeccion == false)
                {
                    JObject obj_seccion = new JObject();
                    obj_seccion.Add("id_seccion", int.Parse(dtr_fila["cat_atributo_id_seccionAtributo"].ToString()));
                    obj_seccion.Add("seccion", dtr_fila["seccion"].ToString());
                    string[] arr_codSeccion = dtr_fila["seccion_codigo"].ToString().Split('-');
                    obj_seccion.Add("seccion_codigo", dtr_fila["seccion_codigo"].ToString());

                    // Only branch sections get the model and state entries, added when the section
                    // closes. They use the family of that section's last row.
                    if (p_str_codSeccion.ToLower() == "suc")
                    {
                        jar_atributos.Add(f_job_contruirAtributo(int.Parse(dtr_fila["id_atributo"].ToString()), false, int.Parse(dtr_fila["id_familia"].ToString()), a_int_idSucursal, p_int_id, false, dtr_fila["familia"].ToString()));
                        jar_atributos.Add(f_job_contruirAtributo(int.Parse(dtr_fila["id_atributo"].ToString()), false, 0, a_int_idSucursal, p_int_id, true, dtr_fila["familia"].ToString()));
                    }

                    obj_seccion.Add("atributos", jar_atributos);
                    jar_secciones.Add(obj_seccion);
                    jar_atributos = new JArray();
                }
            }

            return jar_secciones;
        }

        /// <summary>
        ///     Construye el arreglo de json de las secciones de los componentes, cada componente agrupa sus atributos de igual
        ///     forma a la seccion de equipo y sucursal
        /// </summary>
        /// <returns></returns>
        private JArray f_jar_construirSeccionComponentes(int p_int_idEquipoPadre)
        {
            // Groups rows on two levels. Attributes are grouped into components by id_equipo, and
            // components are grouped into sections by section id, each closing when the next row
            // differs or the rows end. For rows (eq 5, sec 1), (5, 1), (6, 1), (7, 2): component 5
            // closes after the second row; component 6 and section 1 with [5, 6] close after the
            // third; component 7 and section 2 close after the fourth.
            JArray jar_seccionesComponentes = new JArray();
            JArray jar_componentes = new JArray();
            JArray jar_atributos = new JArray();
            int int_conteo = 0;
            DataTable dtt_equipoAtributos = equ_equipoAtributo.f_dtt_equipoAtributoLevantamientoActivos(p_int_idEquipoPadre, a_int_idCheckList, "cpt", m_str_eid, a_int_idSucursal);

            foreach (DataRow dtr_fila in dtt_equipoAtributos.Rows)
            {
                // Each attribute is filled with values from its own component (the row's
                // id_equipo), which is why the component rows were merged into
                // m_dtt_equipoAtributo beforehand.
                jar_atributos.Add(f_job_contruirAtributo(int.Parse(dtr_fila["id_atributo"].ToString()), false, 0, a_int_idSucursal, int.Parse(dtr_fila["id_equipo"].ToString()), false, dtr_fila["familia"].ToString()));
                int_conteo++;
                bool booEviarJsonComponente = true;
                bool booEviarJsonSeccion = true;
                if (dtt_equipoAtributos.Rows.Count == int_conteo)
                {
                    booEviarJsonComponente = false;
                }
                else if (int.Parse(dtr_fila["id_equipo"].ToString()) != int.Parse(dtt_equipoAtributos.Rows[int_conteo]["id_equipo"].ToString()))
                {
                    booEviarJsonComponente = false;
                }

                if (dtt_equipoAtributos.Rows.Count == int_conteo)
                {
                    booEviarJsonSeccion = false;
                }
                else if (int.Parse(dtr_fila["cat_atributo_id_seccionAtributo"].ToString()) != int.Parse(dtt_equipoAtributos.Rows[int_conteo]["cat_atributo_id_seccionAtributo"].ToString()))
                {
                    booEviarJsonSeccion = false;
                }

                // The component is closed before the section test is applied, so a component
                // ending at a section boundary is placed in the section that is closing. Every
                // closed component gets its own model and state entries.
                if (booEviarJsonComponente == false)
                {
                    JObject obj_componentes = new JObject();
                    obj_componentes.Add("id_componente", dtr_fila["id_equipo"].ToString());
                    obj_componentes.Add("componente", dtr_fila["equ_equipo_equipo"].ToString());
                    string[] arr_codSeccion = dtr_fila["seccion_codigo"].ToString().Split('-');
                    jar_atributos.Add(f_job_contruirAtributo(int.Parse(dtr_fila["id_atributo"].ToString()), false, int.Parse(dtr_fila["id_familia"].ToString()), a_int_idSucursal, int.Parse(dtr_fila["id_equipo"].ToString()), false, dtr_fila["familia"].ToString()));
                    jar_atributos.Add(f_job_contruirAtributo(int.Parse(dtr_fila["id_atributo"].ToString()), false, 0, a_int_idSucursal, int.Parse(dtr_fila["id_equipo"].ToString()), true, dtr_fila["familia"].ToString()));
                    obj_componentes.Add("atributos", jar_atributos);
                    jar_componentes.Add(obj_componentes);
                    jar_atributos = new JArray();
                }

                if (booEviarJsonSeccion == false)
                {
                    JObject obj_seccion = new JObject();
                    obj_seccion.Add("id_seccion", int.Parse(dtr_fila["cat_atributo_id_seccionAtributo"].ToString()));
                    obj_seccion.Add("seccion", dtr_fila["seccion"].ToString());
                    obj_seccion.Add("seccion_codigo", dtr_fila["seccion_codigo"].ToString());
                    obj_seccion.Add("componentes", jar_componentes);
                    jar_seccionesComponentes.Add(obj_seccion);
                    jar_componentes = new JArray();
                }
            }

            return jar_seccionesComponentes;
        }

        /// <summary>
        ///     Construye el json para la sucursal principal
        /// </summary>
        /// <returns></returns>
        private JObject f_job_construirSucursal()
        {
            // The branch's main equipment is the first equipment with id_equipo 0 in the branch.
            // Its inventory records with no OT and no report, newest first, become
            // m_dtt_equipoAtributo for all later value lookups.
            JObject obj_sucursal = new JObject();
            obj_sucursal.Add("id_sucursal", a_int_idSucursal);

            DataTable dtt_sucursalEquipo = equ_equipo.f_dttequ_equipos("id_sucursal = " + a_int_idSucursal + " and id_equipo = 0", "", "top 1 id, ter_sucursal_sucursal", "01");
            if (dtt_sucursalEquipo.Rows.Count > 0)
            {
                m_dtt_equipoAtributo = equ_equipoAtributo.f_dttequ_equipoAtributos("id_equipo=" + dtt_sucursalEquipo.Rows[0]["id"].ToString() + " and id_reporteTecnico=0 and [id_documento.ot]=0", "id desc", "id,id_equipo,id_atributo,equipoAtributo,id_opcionAtributo", "01");
                obj_sucursal.Add("sucursal", dtt_sucursalEquipo.Rows[0]["ter_sucursal_sucursal"].ToString());
                obj_sucursal.Add("sucursal_secciones", f_jar_construirSecciones(int.Parse(dtt_sucursalEquipo.Rows[0]["id"].ToString()), "suc"));
            }
            else
            {
                ter_sucursal obj_sucursal_insert = new ter_sucursal(a_int_idSucursal, m_int_idUsuario);
                obj_sucursal.Add("sucursal", obj_sucursal_insert.a_str_sucursal);
                obj_sucursal.Add("sucursal_secciones", new JArray());
            }

            return obj_sucursal;
        }

        /// <summary>
        ///     Construye el json con equipo principal
        /// </summary>
        private JObject f_job_construirEquipo()
        {
            int int_idEquipo = 0;
            string str_nomEquipo = "";
            JArray jar_secciones = new JArray();

            // Uses the same lookup as f_job_construirSucursal. When no main equipment exists, the
            // app receives id 0, an empty name and no sections.
            DataTable dtt_equipo = equ_equipo.f_dttequ_equipos("id_sucursal = " + a_int_idSucursal + " and id_equipo = 0", "", "top 1 id, equipo", "01");

            if (dtt_equipo.Rows.Count > 0)
            {
                int_idEquipo = int.Parse(dtt_equipo.Rows[0]["id"].ToString());
                str_nomEquipo = dtt_equipo.Rows[0]["equipo"].ToString();
                jar_secciones = f_jar_construirSecciones(int_idEquipo, "equ");
            }

            return new JObject
            {
                { "id_equipo", int_idEquipo },
                { "equipo", str_nomEquipo },
                { "equipo_secciones", jar_secciones }
            };
        }

        /// <summary>
        ///     Construye el JSON de los componentes del equipo
        /// </summary>
        private JArray f_jar_construirComponentes()
        {
            JArray jar_componentes = new JArray();
            // All equipment of the branch ordered by id. The lowest id is treated as the parent
            // whose components are listed.
            DataTable dtt_equipo_principales = equ_equipo.f_dttequ_equipos("id_sucursal = " + a_int_idSucursal.ToString(), "id", "id", "01");

            if (dtt_equipo_principales.Rows.Count > 0)
            {
                int int_idEquipoPrincipal = int.Parse(dtt_equipo_principales.Rows[0]["id"].ToString());

                // agrega en una tabla virtual los valores de todos los equipos padres de la sucursal
                foreach (DataRow dr_equipo in dtt_equipo_principales.Rows)
                {
                    // The parent's own records are skipped here because f_job_construirSucursal
                    // already loaded the main equipment's records. Every other equipment's
                    // inventory rows are merged in so that component attributes can find their
                    // values.
                    if (int.Parse(dr_equipo["id"].ToString()) != int_idEquipoPrincipal)
                    {
                        m_dtt_equipoAtributo.Merge(equ_equipoAtributo.f_dttequ_equipoAtributos("id_equipo=" + dr_equipo["id"].ToString() + " and id_reporteTecnico=0 and [id_documento.ot]=0", "id desc", "id,id_equipo,id_atributo,equipoAtributo,id_opcionAtributo", "01"));
                    }
                }

                jar_componentes = f_jar_construirSeccionComponentes(int_idEquipoPrincipal);
            }

            return jar_componentes;
        }

        /// <summary>
        ///     Funcion para crear, actualizar y eliminar un inventario
        /// </summary>
        /// <param name="p_str_request"></param>
        public string f_str_actualizarInvetario(string p_str_request)
        {
            string str_retorno = "";

            // The equipment list and the request time are reset on every call. The OT, report and
            // checklist ids are not reset and only change when the request supplies them.
            a_intv_equipos = new ArrayList();
            a_dat_fechaPeticion = DateTime.Now;

            JObject obJ_request = JObject.Parse(p_str_request);
            if (obJ_request.SelectToken("reporteInventario") != null)
            {
                JObject obj_reportInventario = JObject.Parse(obJ_request.SelectToken("reporteInventario").ToString());

                if (obj_reportInventario.SelectToken("sucursal") == null)
                {
                    return "No existe el campo sucursal en reporteInventario";
                }
                else
                {
                    a_int_idSucursal = int.Parse(obj_reportInventario.SelectToken("sucursal").ToString());
                }

                if (obj_reportInventario.SelectToken("id_lista") != null && obj_reportInventario.SelectToken("id_lista").ToString() != "")
                {
                    a_int_idCheckList = int.Parse(obj_reportInventario.SelectToken("id_lista").ToString());
                }
                else
                {
                    // Without id_lista, the checklist is the active one whose code is "PLA-"
                    // followed by the tercero code of the active branch. If there are several, the
                    // first id is used.
                    DataTable dtt_pruebaCheckList = cat_pruebaCheckList.f_dttcat_pruebaCheckListes("pruebaCheckList_codigo = concat('PLA-',(SELECT ter_tercero_tercero_codigo from view_ter_sucursal where active =1 and id = " + a_int_idSucursal.ToString() + ")) and activo = 1 ", "", "id", m_str_eid);

                    if (dtt_pruebaCheckList.Rows.Count == 0)
                    {
                        return "No existe lista de chequeo con id_sucursal = " + a_int_idSucursal.ToString();
                    }

                    a_int_idCheckList = int.Parse(dtt_pruebaCheckList.Rows[0]["id"].ToString());
                }

                if (obj_reportInventario.SelectToken("id_ot") != null && obj_reportInventario.SelectToken("id_ot").ToString() != "")
                {
                    a_int_idOT = int.Parse(obj_reportInventario.SelectToken("id_ot").ToString());
                }

                if (obj_reportInventario.SelectToken("id_reporteTecnico") != null && obj_reportInventario.SelectToken("id_reporteTecnico").ToString() != "")
                {
                    a_int_idReporteTecnico = int.Parse(obj_reportInventario.SelectToken("id_reporteTecnico").ToString());
                }

                // Taken before any writes and used by f_str_prepararCampoDiligenciado to find the
                // existing record for an equipment and attribute.
                m_dtt_equipoAtributoGuardar = equ_equipoAtributo.f_dttequ_equipoAtributos("equ_equipo_id_sucursal = " + a_int_idSucursal.ToString() + " and [id_documento.ot] = 0 and id_reporteTecnico = 0", "", "", m_str_eid);

                if (obj_reportInventario.SelectToken("checklist_crear") != null)
                {
                    JArray obj_checklistCrear =
                        JArray.Parse(obj_reportInventario.SelectToken("checklist_crear").ToString());

                    // Each step appends its own result. For example, a successful create and a
                    // failing update give "ok| actualizar: <message>", so callers cannot rely on
                    // the whole string being "ok|".
                    string str_errorInsert = f_str_crearInventario(obj_checklistCrear);
                    if (str_errorInsert != "")
                    {
                        str_retorno += " crear: " + str_errorInsert;
                    }
                    else
                    {
                        str_retorno += "ok|";
                    }
                }

                if (obj_reportInventario.SelectToken("checklist_actualizar") != null)
                {
                    JArray obj_checklistActualizar =
                        JArray.Parse(obj_reportInventario.SelectToken("checklist_actualizar").ToString());

                    string str_errorActualizar = f_str_actualizarInventario(obj_checklistActualizar);
                    if (str_errorActualizar != "")
                    {
                        str_retorno += " actualizar: " + str_errorActualizar;
                    }
                    else
                    {
                        str_retorno += "ok|";
                    }
                }

                // History runs after create and update but before delete. The list is only filled
                // while an OT is active, and the first cell of the result is appended as returned.
                if (a_intv_equipos.Count > 0)
                {
                    str_retorno += equ_equipoAtributo.f_dtt_generarHistoriaEquipoAtributo(string.Join(",", a_intv_equipos.ToArray()), this.a_int_idOT, a_int_idReporteTecnico, m_int_idUsuario).Rows[0][0].ToString();
                }

                // Deletion runs last, so equipment created or updated earlier in the same request
                // can still be inactivated here.
                if (obj_reportInventario.SelectToken("checklist_eliminar") != null)
                {
                    JArray obj_checklistEliminar =
                        JArray.Parse(obj_reportInventario.SelectToken("checklist_eliminar").ToString());

                    string str_errorEliminar = f_str_desactivarEquipo(obj_checklistEliminar);
                    if (str_errorEliminar != "")
                    {
                        str_retorno += " eliminar: " + str_errorEliminar;
                    }
                    else
                    {
                        str_retorno += "ok|";
                    }
                }
            }
            else { str_retorno = "No existe el campo principal reporteInventario"; }

            return str_retorno;
        }

        /// <summary>
        ///     Funcion para crear un inventario
        /// </summary>
        /// <param name="p_jar_checklist_crear">
        ///     Es el json de tipo arreglo, de llegada desde el mobile que trae el los diferentes campos
        ///     con valores inicializados
        /// </param>
        private string f_str_crearInventario(JArray p_jar_checklist_crear)
        {
            string str_retorno = "";

            // hace el insert del equipo un unica vez, si ya viene con inventario se busca el equipo principal y se toman como DataTable sus datos
            ter_sucursal obj_sucursal = new ter_sucursal(a_int_idSucursal, m_int_idUsuario);
            equ_equipo obj_equipo;
            // Reuses the branch's main equipment when it exists. Otherwise it inserts a new one
            // with serial "ss " plus the next equipment id and the branch's tercero and zona, and
            // stops on an insert error.
            DataTable dtt_equipo = equ_equipo.f_dttequ_equipos("id_sucursal = " + a_int_idSucursal + " and id_equipo = 0", "", "", m_str_eid);

            if (dtt_equipo.Rows.Count > 0)
            {
                obj_equipo = new equ_equipo(int.Parse(dtt_equipo.Rows[0]["id"].ToString()), m_int_idUsuario);
            }
            else
            {
                obj_equipo = new equ_equipo(m_int_idUsuario)
                {
                    a_str_equipo_serial = "ss " + Equipo.f_int_siguienteID(m_str_eid),
                    a_int_id_sucursal = obj_sucursal.a_int_id,
                    a_int_id_tercero = obj_sucursal.a_int_id_tercero,
                    a_int_id_zona = obj_sucursal.a_int_id_zona
                };

                str_retorno = obj_equipo.f_strInsertar(m_str_uid, m_str_eid);
                if (str_retorno != "")
                {
                    return str_retorno;
                }
            }

            string str_ids_equipos = "ok|" + obj_equipo.a_int_id.ToString() + "|";
            int int_numComponente = 0;
            int int_idSeccionComponente = 0;
            // One object is refilled and inserted for every new component, so later items in the
            // array always refer to the most recently created component.
            equ_equipo obj_componente = new equ_equipo(m_int_idUsuario);

            foreach (JObject obj_checklistCrear in p_jar_checklist_crear)
            {
                if (obj_checklistCrear.SelectToken("id_atributo") == null || obj_checklistCrear.SelectToken("id_atributo").ToString() == "")
                {
                    return "No existe el campo id_atributo en checklist_crear o es vacio";
                }

                int int_idAtributo = int.Parse(obj_checklistCrear.SelectToken("id_atributo").ToString());

                if (obj_checklistCrear.SelectToken("tipo") == null || obj_checklistCrear.SelectToken("tipo").ToString() == "")
                {
                    return "No existe el campo tipo en checklist_crear, id_atributo: " + int_idAtributo;
                }

                int int_tipo = int.Parse(obj_checklistCrear.SelectToken("tipo").ToString());

                // A new component is created when numeroComponente grows or id_seccion changes.
                // For items (1, sec 4), (1, 4), (2, 4), (1, 7), components are created on the
                // first, third and fourth items, because the fourth changes section even though
                // its number drops.
                if (obj_checklistCrear.SelectToken("numeroComponente") != null && !String.IsNullOrEmpty(obj_checklistCrear.SelectToken("numeroComponente").ToString()))
                {
                    if (obj_checklistCrear.SelectToken("id_seccion") == null || obj_checklistCrear.SelectToken("id_seccion").ToString() == "")
                    {
                        return "No existe el campo id_seccion en checklist_crear o es vacio, id_atributo: " + int_idAtributo.ToString();
                    }

                    if ((int_numComponente < int.Parse(obj_checklistCrear.SelectToken("numeroComponente").ToString())) |
                        !(int_idSeccionComponente == int.Parse(obj_checklistCrear.SelectToken("id_seccion").ToString())))
                    {
                        int_idSeccionComponente = int.Parse(obj_checklistCrear.SelectToken("id_seccion").ToString());
                        int_numComponente = int.Parse(obj_checklistCrear.SelectToken("numeroComponente").ToString());

                        str_retorno = f_str_crearComponente(ref obj_componente, obj_equipo.a_int_id, obj_sucursal);
                        if (str_retorno != "")
                        {
                            return str_retorno;
                        }

                        str_ids_equipos += obj_componente.a_int_id.ToString() + ",";
                    }
                }

                // A model (type 10) needs a non-empty seleccionados array. int_numComponente keeps
                // its last value, so once any component exists, later model and state items go to
                // that component instead of the main equipment.
                if (int_tipo == 10)
                {
                    if (obj_checklistCrear.SelectToken("seleccionados") == null)
                    {
                        return "No existe el campo seleccionados en checklist_crear, id_atributo: " + int_idAtributo.ToString();
                    }

                    JArray l_jar_seleccionados = JArray.Parse(obj_checklistCrear.SelectToken("seleccionados").ToString());

                    if (l_jar_seleccionados.Count == 0)
                    {
                        return "No se selecciono el modelo de equipo/componente en checklist_crear, id_atributo: " + int_idAtributo.ToString();
                    }

                    if (int_numComponente > 0)
                    {
                        // indica que esta asignando modelo a componente
                        str_retorno = f_str_asignarModeloEquipo(ref obj_componente, l_jar_seleccionados);
                    }
                    else
                    {
                        str_retorno = f_str_asignarModeloEquipo(ref obj_equipo, l_jar_seleccionados);
                    }
                }
                else if (int_tipo == 11)
                {
                    // A state (type 11) only needs seleccionados to be present. An empty array
                    // leaves the state unchanged and returns "".
                    if (obj_checklistCrear.SelectToken("seleccionados") == null)
                    {
                        return "No existe el campo seleccionados en checklist_crear, id_atributo: " + int_idAtributo.ToString();
                    }

                    JArray l_jar_seleccionados = JArray.Parse(obj_checklistCrear.SelectToken("seleccionados").ToString());
                    if (int_numComponente > 0)
                    {
                        str_retorno = f_str_asignarEstadoEquipo(ref obj_componente, l_jar_seleccionados);
                    }
                    else
                    {
                        str_retorno = f_str_asignarEstadoEquipo(ref obj_equipo, l_jar_seleccionados);
                    }
                }
                else
                {
                    DataTable dtt_atributo = cat_atributo.f_dttcat_atributos("id = " + int_idAtributo.ToString(),
                        "", "id,atributo,atributo_codigo,cat_seccionAtributo_seccionAtributo_codigo,esObligatorio,id_tipoAtributo", m_str_eid);

                    // An id with no catalog row is skipped without error. The section type is the
                    // first three characters of the section code, lowercased.
                    if (dtt_atributo.Rows.Count > 0)
                    {
                        string str_tipoSeccion =
                            dtt_atributo.Rows[0]["cat_seccionAtributo_seccionAtributo_codigo"].ToString()
                                .Substring(0, 3)
                                .ToLower();

                        // Attributes without a "dfl-" code are saved as equipoAtributo records.
                        // Branch and equipment sections attach to the main equipment and "cpt"
                        // sections to the current component; any other section code stops the
                        // whole create.
                        if (dtt_atributo.Rows[0]["atributo_codigo"].ToString().ToLower().Contains("dfl-") == false)
                        {
                            int int_idEquipo = 0;
                            switch (str_tipoSeccion)
                            {
                                case "suc":
                                    int_idEquipo = obj_equipo.a_int_id;
                                    break;
                                case "equ":
                                    int_idEquipo = obj_equipo.a_int_id;
                                    break;
                                case "cpt":
                                    int_idEquipo = obj_componente.a_int_id;
                                    break;
                                default:
                                    return "No se reconoce el tipo de seccion para este atributo " +
                                           str_tipoSeccion + " , id_atributo: " +
                                           int_idAtributo.ToString();
                            }

                            str_retorno = f_str_prepararCampoDiligenciado(int_idAtributo, int_idEquipo,
                                obj_checklistCrear, dtt_atributo, true, int_tipo);
                        }
                        else
                        {
                            // actualizar valor de la tabla del sistema sucursal o equipo, con campo obtenido de json_atributo
                            str_retorno = f_str_actualizarObjeto(dtt_atributo, str_tipoSeccion, obj_checklistCrear, ref obj_sucursal, ref obj_equipo, ref obj_componente);
                        }
                    }
                }

                // Processing stops at the first error, and records already written for earlier
                // items stay in place.
                if (str_retorno != "")
                {
                    return str_retorno;
                }
            }

            return str_retorno;
        }

        /// <summary>
        ///     Funcion para actualizar un inventario
        /// </summary>
        /// <param name="p_jar_checklist_actualizar"></param>
        private string f_str_actualizarInventario(JArray p_jar_checklist_actualizar)
        {
            string str_retorno = "";

            // Each item names its own equipment. The type is optional and falls back to the
            // catalog type of the attribute.
            foreach (JObject obj_checklistActualizar in p_jar_checklist_actualizar)
            {

                if (obj_checklistActualizar.SelectToken("id_atributo") == null || obj_checklistActualizar.SelectToken("id_atributo").ToString() == "")
                {
                    return "No existe el campo id_atributo en checklist_actualizar o es vacio";
                }

                int int_idAtributo = int.Parse(obj_checklistActualizar.SelectToken("id_atributo").ToString());

                if (obj_checklistActualizar.SelectToken("id_equipo") == null || obj_checklistActualizar.SelectToken("id_equipo").ToString() == "")
                {
                    return "No existe el campo id_equipo en checklist_actualizar o es vacio, id_atributo: " + int_idAtributo.ToString();
                }

                int int_idEquipo = int.Parse(obj_checklistActualizar.SelectToken("id_equipo").ToString());
                equ_equipo obj_equipo = new equ_equipo(int_idEquipo, m_int_idUsuario);

                int int_tipo = 0;
                if (obj_checklistActualizar.SelectToken("tipo") != null && obj_checklistActualizar.SelectToken("tipo").ToString() != "")
                {
                    int_tipo = int.Parse(obj_checklistActualizar.SelectToken("tipo").ToString());
                }
                else
                {
                    int_tipo = new cat_atributo(int_idAtributo, -1).a_int_id_tipoAtributo;
                }

                if (int_tipo == 10)
                {
                    if (obj_checklistActualizar.SelectToken("seleccionados") == null)
                    {
                        return "No existe el campo seleccionados en checklist_actualizar, id_atributo: " + int_idAtributo.ToString();
                    }

                    JArray l_jar_seleccionados =
                        JArray.Parse(obj_checklistActualizar.SelectToken("seleccionados").ToString());

                    if (l_jar_seleccionados.Count == 0)
                    {
                        return "No se selecciono el modelo de equipo/componente en checklist_actualizar, id_atributo: " + int_idAtributo.ToString();
                    }

                    str_retorno = f_str_asignarModeloEquipo(ref obj_equipo, l_jar_seleccionados);
                }
                else if (int_tipo == 11)
                {
                    if (obj_checklistActualizar.SelectToken("seleccionados") == null)
                    {
                        return "No existe el campo seleccionados en checklist_actualizar, id_atributo: " + int_idAtributo.ToString();
                    }

                    JArray l_jar_seleccionados = JArray.Parse(obj_checklistActualizar.SelectToken("seleccionados").ToString());
                    str_retorno = f_str_asignarEstadoEquipo(ref obj_equipo, l_jar_seleccionados);
                }
                else
                {
                    // The branch is loaded for every item even when only equipment fields change,
                    // because f_str_actualizarObjeto needs it by reference.
                    ter_sucursal obj_sucursal = new ter_sucursal(a_int_idSucursal, m_int_idUsuario);
                    DataTable dtt_atributo = cat_atributo.f_dttcat_atributos("id = " + int_idAtributo.ToString(),
                        "", "id,atributo,atributo_codigo,cat_seccionAtributo_seccionAtributo_codigo,id_tipoatributo,esObligatorio", m_str_eid);

                    if (dtt_atributo.Rows.Count > 0)
                    {
                        string str_tipoSeccion = dtt_atributo.Rows[0]["cat_seccionAtributo_seccionAtributo_codigo"].ToString().Substring(0, 3).ToLower();

                        if (dtt_atributo.Rows[0]["atributo_codigo"].ToString().ToLower().Contains("dfl-") == false)
                        {
                            str_retorno = f_str_prepararCampoDiligenciado(int_idAtributo, int_idEquipo,
                                obj_checklistActualizar, dtt_atributo, false, int_tipo);
                        }
                        else
                        {
                            // The named equipment is passed as both equipment and component, so
                            // "equ" and "cpt" fields on an update both land on the equipment the
                            // item names.
                            str_retorno = f_str_actualizarObjeto(dtt_atributo, str_tipoSeccion, obj_checklistActualizar, ref obj_sucursal, ref obj_equipo, ref obj_equipo);
                        }
                    }
                }

                if (str_retorno != "")
                {
                    return str_retorno;
                }
            }

            return str_retorno;
        }

        /// <summary>
        /// Inactiva el equipo principal, por consiguiente, inactiva toda la sucursal con sus componentes
        /// </summary>
        /// <param name="p_jar_checklist_eliminar"></param>
        /// <returns></returns>
        private string f_str_desactivarEquipo(JArray p_jar_checklist_eliminar)
        {
            string str_retorno = "";
            // Items with an id_componente inactivate that equipment. An item without one records
            // the error message, but the loop continues, so valid items are still processed and
            // the message is returned at the end.
            foreach (JObject obj_checklistEliminar in p_jar_checklist_eliminar)
            {
                if (obj_checklistEliminar.SelectToken("id_componente") != null && obj_checklistEliminar.SelectToken("id_componente").ToString() != "")
                {
                    equ_equipo.f_dtt_inactivarEquipo(int.Parse(obj_checklistEliminar.SelectToken("id_componente").ToString()));
                }
                else
                {
                    str_retorno = "checklist_eliminar debe tener arreglo de objetos con campo id_componente entero";
                }
            }

            return str_retorno;
        }

        /// <summary>
        ///     Inserta componente para el equipo actual
        /// </summary>
        /// <param name="p_obj_componente">Componente a insertar</param>
        /// <param name="p_int_idEquipo">Id del equipo padre</param>
        /// <param name="p_obj_sucursal">Sucursal del equipo</param>
        /// <returns></returns>
        private string f_str_crearComponente(ref equ_equipo p_obj_componente, int p_int_idEquipo, ter_sucursal p_obj_sucursal)
        {
            // Fills the shared component object with a fresh "ss " serial, the parent id and the
            // branch's zona and tercero, then inserts it. The caller sees the new values through
            // ref.
            p_obj_componente.a_str_equipo_serial = "ss " + Equipo.f_int_siguienteID(m_str_eid);

            p_obj_componente.a_int_id_equipo = p_int_idEquipo;
            p_obj_componente.a_int_id_sucursal = p_obj_sucursal.a_int_id;
            p_obj_componente.a_int_id_zona = p_obj_sucursal.a_int_id_zona;
            p_obj_componente.a_int_id_tercero = p_obj_sucursal.a_int_id_tercero;

            return p_obj_componente.f_strInsertar(m_str_uid, m_str_eid);
        }

        /// <summary>
        ///     Actualiza modelo del equipo y calcula CMM
        /// </summary>
        /// <param name="p_obj_equipo"></param>
        /// <param name="pjar_seleccionados"></param>
        /// <returns></returns>
        private string f_str_asignarModeloEquipo(ref equ_equipo p_obj_equipo, JArray pjar_seleccionados)
        {
            string str_retorno = "";
            foreach (JToken variable in pjar_seleccionados)
            {
                // Each selected token is cast to int and must exist in the catalog. When several
                // ids are sent, each is saved in turn and the last one remains.
                int int_idCatalogoEquipo = (int)variable;
                if (cat_catalogo_equipo.f_dttcat_catalogo_equipos("id = " + int_idCatalogoEquipo.ToString(), "", "", m_str_eid).Rows.Count == 0)
                {
                    return "No existe el modelo de equipo = " + int_idCatalogoEquipo.ToString() + " para el equipo = " +
                           p_obj_equipo.a_int_id.ToString();
                }

                p_obj_equipo.a_int_id_catalogo_equipo = int_idCatalogoEquipo;
                // The first save stores the catalog id before the name is derived. Equipment with
                // a parent (a_int_id_equipo > 0) is then named from Equipo.f_str_CMM, while main
                // equipment takes the branch name. Both save results are concatenated.
                str_retorno += p_obj_equipo.f_strActualizar();
                if (p_obj_equipo.a_int_id_equipo > 0)
                {
                    // aqui se esta asignado y calculando el valor del CMM para un equipo principal con equipos componentes (se hace despues de haber guardado el catalogo equipo principal)
                    p_obj_equipo.a_str_equipo = Equipo.f_str_CMM(p_obj_equipo.a_int_id.ToString(), enu_cmm_procedimiento.cliente.ToString());
                }
                else
                {
                    p_obj_equipo.a_str_equipo = new ter_sucursal(p_obj_equipo.a_int_id_sucursal, m_int_idUsuario).a_str_sucursal;
                }
                str_retorno += p_obj_equipo.f_strActualizar();
            }

            return str_retorno;
        }

        /// <summary>
        ///     Actualiza el estado del equipo y desactiva el equipo en caso que el estado queden inactivos
        /// </summary>
        /// <param name="p_obj_equipo"></param>
        /// <param name="p_jar_seleccionados"></param>
        /// <returns></returns>
        private string f_str_asignarEstadoEquipo(ref equ_equipo p_obj_equipo, JArray p_jar_seleccionados)
        {
            string str_retorno = "";
            foreach (JToken variable in p_jar_seleccionados)
            {
                int int_idEstadoEquipo = (int)variable;
                // Checks that the state exists, saves it, and inactivates the equipment when the
                // state's activo column is false. An empty array changes nothing and returns "".
                DataTable dtt_estadoEquipo = equ_estadoEquipo.f_dttequ_estadoEquipos("id = " + int_idEstadoEquipo, "", "", m_str_eid);

                if (dtt_estadoEquipo.Rows.Count == 0)
                {
                    return "No existe el estado de equipo = " + int_idEstadoEquipo.ToString() + " para el equipo = " + p_obj_equipo.a_int_id.ToString();
                }

                p_obj_equipo.a_int_id_estadoEquipo = int_idEstadoEquipo;
                str_retorno += p_obj_equipo.f_strActualizar();

                if (bool.Parse(dtt_estadoEquipo.Rows[0]["activo"].ToString()) == false)
                {
                    equ_equipo.f_dtt_inactivarEquipo(p_obj_equipo.a_int_id);
                }
            }

            return str_retorno;
        }

        /// <summary>
        ///     Busca el campo en la tabla correpondiente al tipo de seccion y al codigo del campo, se extrae el valor del campo
        ///     de la variable json_atributo que llega desde el mobile
        /// </summary>
        /// <param name="p_dtt_atributo"></param>
        /// <param name="p_str_tipoSeccion"></param>
        /// <param name="p_job_atributo"></param>
        /// <param name="p_obj_sucursal"></param>
        /// <param name="p_obj_equipo"></param>
        /// <param name="p_obj_componente"></param>
        /// <returns></returns>
        private string f_str_actualizarObjeto(DataTable p_dtt_atributo, string p_str_tipoSeccion, JObject p_job_atributo,
            ref ter_sucursal p_obj_sucursal, ref equ_equipo p_obj_equipo, ref equ_equipo p_obj_componente)
        {
            // An atributo_codigo such as "dfl-telefono" splits into ["dfl", "telefono"], and the
            // second part is the field name passed to the setters below.
            string[] arr_codSeccionCampo = p_dtt_atributo.Rows[0]["atributo_codigo"].ToString().Split('-');
            bool bool_esObligatorio = bool.Parse(p_dtt_atributo.Rows[0]["esObligatorio"].ToString());

            // A required attribute needs a non-empty texto. An optional one may omit texto and
            // then changes nothing, but an optional one that sends "" still has the empty value
            // written.
            if ((p_job_atributo.SelectToken("texto") == null || p_job_atributo.SelectToken("texto").ToString() == "") & bool_esObligatorio)
            {
                return "No existe el campo texto en checklist_crear o es vacio";
            }

            // sin campo texto (atributo no obligatorio) no hay valor que asignar
            if (p_job_atributo.SelectToken("texto") == null)
            {
                return "";
            }

            switch (p_str_tipoSeccion)
            {
                case "suc":
                    return f_str_determinarValorSucursal(ref p_obj_sucursal, arr_codSeccionCampo[1],
                        p_job_atributo.SelectToken("texto").ToString());
                case "equ":
                    return f_str_determinarValorEquipo(ref p_obj_equipo, arr_codSeccionCampo[1],
                        p_job_atributo.SelectToken("texto").ToString());
                case "cpt":
                    return f_str_determinarValorEquipo(ref p_obj_componente, arr_codSeccionCampo[1],
                        p_job_atributo.SelectToken("texto").ToString());
                default:
                    return "No se reconoce el tipo de seccion para este atributo " + p_str_tipoSeccion;
            }
        }

        /// <summary>
        ///     FUNCION PARA ASIGNAR VALORES DE LOS ATRIBUTOS A LA SUCURSAL
        ///     LAS TABLAS PARA ASIGNAR VALORES SIEMPRE DEBEN RELACIONARSE CON EL CODIGO DE TERCERO O EQUIPO, SINO NO ME APARECEN
        ///     PREDEFINIR VALORES EN EL FORMULARIO
        /// </summary>
        /// <param name="p_obj_sucursal"></param>
        /// <param name="p_str_campo"></param>
        /// <param name="p_str_valor"></param>
        /// <returns></returns>
        private string f_str_determinarValorSucursal(ref ter_sucursal p_obj_sucursal, string p_str_campo, string p_str_valor)
        {
            // Maps field names to ter_sucursal properties and saves the whole branch. An unknown
            // name returns an error without saving anything.
            switch (p_str_campo)
            {
                case "sucursal":
                    p_obj_sucursal.a_str_sucursal = p_str_valor;
                    break;
                case "sucursal_codigo":
                    p_obj_sucursal.a_str_sucursal_codigo = p_str_valor;
                    break;
                case "telefono":
                    p_obj_sucursal.a_str_telefono = p_str_valor;
                    break;
                case "contacto":
                    p_obj_sucursal.a_str_contacto = p_str_valor;
                    break;
                case "direccion":
                    p_obj_sucursal.a_str_Direccion = p_str_valor;
                    break;
                case "fax":
                    p_obj_sucursal.a_str_Fax = p_str_valor;
                    break;
                case "email":
                    p_obj_sucursal.a_str_Email = p_str_valor;
                    break;
                default:
                    return "No se encontro el campo " + p_str_campo;
            }

            return p_obj_sucursal.f_strActualizar();
        }

        /// <summary>
        ///     FUNCION PARA ASIGNAR VALORES AL EQUIPO
        /// </summary>
        /// <param name="p_obj_equipo"></param>
        /// <param name="p_str_campo"></param>
        /// <param name="p_str_valor"></param>
        /// <returns></returns>
        private string f_str_determinarValorEquipo(ref equ_equipo p_obj_equipo, string p_str_campo, string p_str_valor)
        {
            // Maps field names to equipment properties and saves them. fh_marcha goes through
            // DateTime.Parse, so text that does not parse throws instead of returning a message.
            // estado is looked up by its code, with single quotes doubled inside the filter.
            switch (p_str_campo)
            {
                case "ubicacion":
                    p_obj_equipo.a_str_ubicacion = p_str_valor;
                    break;
                case "contacto":
                    p_obj_equipo.a_str_nombreContacto = p_str_valor;
                    break;
                case "telefono":
                    p_obj_equipo.a_str_telefonoContacto = p_str_valor;
                    break;
                case "fh_marcha":
                    p_obj_equipo.a_dat_fechaPuestaMarcha_fh = DateTime.Parse(p_str_valor);
                    break;
                case "estado":
                    DataTable dtt_estadoEquipo = equ_estadoEquipo.f_dttequ_estadoEquipos("estadoEquipo_codigo = '" + p_str_valor.Replace("'", "''") + "'", "", "", m_str_eid);
                    if (dtt_estadoEquipo.Rows.Count == 0)
                    {
                        return "No existe el estadoEquipo_codigo = " + p_str_valor;
                    }
                    else
                    {
                        p_obj_equipo.a_int_id_estadoEquipo = int.Parse(dtt_estadoEquipo.Rows[0]["id"].ToString());
                    }

                    break;
                default:
                    return "No se encontro el campo " + p_str_campo;
            }

            return p_obj_equipo.f_strActualizar();
        }

        /// <summary>
        ///     Inserta los datos del checklist de la seccion de sucursal y equipo, actualiza los datos de esta seccion
        /// </summary>
        /// <param name="p_int_idAtributo"></param>
        /// <param name="p_int_idEquipo"></param>
        /// <param name="p_job_atributo"></param>
        /// <param name="p_dtt_atributo"></param>
        /// <param name="p_bol_crear"></param>
        /// <param name="p_int_tipo"></param>
        /// <returns></returns>
        private string f_str_prepararCampoDiligenciado(int p_int_idAtributo, int p_int_idEquipo, JObject p_job_atributo,
            DataTable p_dtt_atributo, bool p_bol_crear, int p_int_tipo)
        {
            string str_resultado = "";
            int int_idEquipoAtributo = 0;

            // Type 5 always, and types 4 and 9 while an OT is active, take a replace path: every
            // matching inventory record is deactivated with direct SQL, then each selected option
            // reuses its own record or inserts a new one. All other types, including 4 and 9
            // without an OT, take the second branch.
            if (p_int_tipo == 5 || ((p_int_tipo == 4 || p_int_tipo == 9) && this.a_int_idOT > 0))
            {
                // es obligatorio seleccionar
                bool bool_esObligatorio = bool.Parse(p_dtt_atributo.Rows[0]["esObligatorio"].ToString());
                // valida si llegan valores vacios en el array
                if ((p_job_atributo.SelectToken("seleccionados") == null ||
                     p_job_atributo.SelectToken("seleccionados").ToString() == "") &&
                    bool_esObligatorio)
                {
                    return "Es obligatorio valor para el id_atributo: " + p_int_idAtributo.ToString();
                }

                if (p_job_atributo.SelectToken("seleccionados") != null &&
                    p_job_atributo.SelectToken("seleccionados").ToString() != "")
                {
                    JArray jar_seleccionados =
                        JArray.Parse(p_job_atributo.SelectToken("seleccionados").ToString());

                    if (jar_seleccionados.Count == 0 && bool_esObligatorio)
                    {
                        return "No se selecciono ninguna opcion para el atributo " +
                               p_dtt_atributo.Rows[0]["atributo"].ToString();
                    }

                    tablas.f_dtt_ejecutarcomando(
                        "update equ_equipoAtributo set active = 0, id_usuario_modifico = " +
                        m_int_idUsuario.ToString() + ", fechaModificacion = getdate() where id_equipo = " +
                        p_int_idEquipo + " and id_atributo = " + p_int_idAtributo +
                        " and [id_documento.ot] = 0 and id_reporteTecnico = 0");

                    DataTable dtt_idEquipoAtributo = new DataTable();

                    foreach (JToken opcionLista in jar_seleccionados)
                    {
                        int int_idOpcion = (int)opcionLista;
                        // revisa que ya este creado sino inserta un nuevo registro uno por cada opcion seleccionada siempre y cuando sean guardadas nuevas, actualiza unicamente
                        dtt_idEquipoAtributo = tablas.f_dtt_ejecutarcomando(
                            "select top 1 id from equ_equipoAtributo where id_equipo = " + p_int_idEquipo +
                            " and id_opcionAtributo = " + int_idOpcion + " and id_atributo = " +
                            p_int_idAtributo + " and [id_documento.ot] = 0 and id_reporteTecnico = 0 and eid = " +
                            m_str_eid);

                        int_idEquipoAtributo = dtt_idEquipoAtributo.Rows.Count > 0
                            ? int.Parse(dtt_idEquipoAtributo.Rows[0]["id"].ToString())
                            : 0;

                        // A missing texto is saved as "" on this path.
                        str_resultado = f_str_guardarEquipoAtributo(int_idEquipoAtributo, p_int_idAtributo,
                            p_int_idEquipo, int_idOpcion, p_job_atributo.SelectToken("texto")?.ToString() ?? "");

                        if (str_resultado != "")
                        {
                            return str_resultado;
                        }
                    }
                }
            }
            else
            {
                // When an image is replaced outside an OT during an update, the existing
                // <attribute>.png is first moved into a historico_<request time> subfolder. Any
                // non-empty result from the move stops the save and is returned with the ids.
                if (p_bol_crear == false && a_int_idOT == 0 && p_int_tipo == 7)
                {
                    string tabla = "equ_equipo";
                    string rutaServidor = System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "\\archivos\\" + tabla + "\\" + p_int_idEquipo.ToString();
                    string rutaMueve = rutaServidor + "\\historico_" + string.Format("{0:yyyyMMddHHmmssffff}", a_dat_fechaPeticion);
                    string elNombre = p_dtt_atributo.Rows[0]["atributo"].ToString() + ".png";
                    string rutaOrigen = FabricaArchivo.f_obj_obtenerArchivo().f_str_moverArchivo(elNombre, rutaServidor, rutaMueve);

                    if (rutaOrigen != "")
                    {
                        return rutaOrigen + " id_atributo: " + p_int_idAtributo.ToString() + ", id_equipo: " + p_int_idEquipo.ToString();
                    }
                }

                // busca el id de equipoAtributo para insertar en el
                DataTable dtt_idEquipoAtributo = new DataView(m_dtt_equipoAtributoGuardar,
                    "id_equipo = " + p_int_idEquipo.ToString() + " and id_atributo = " +
                    p_int_idAtributo.ToString(), "", DataViewRowState.CurrentRows).ToTable();

                // debe hacer un update de todos los campos, cuando este activa una ot, para validar en reportes que ultimo valor tiene la maquina con base en la ot o el del inventario, de cuando en cuadno este activando inventario, se trabaja con el ultimo id que son los que aparecen en la app la primera vez
                if (a_int_idOT == 0)
                {
                    // Without an OT, every matching snapshot record is deactivated and
                    // int_idEquipoAtributo stays 0, so a new record is always inserted. With an
                    // OT, the first match is reused and updated in place.
                    foreach (DataRow dr_equipo_atributo in dtt_idEquipoAtributo.Rows)
                    {
                        equ_equipoAtributo obj_equipo_atributo_update = new equ_equipoAtributo(int.Parse(dr_equipo_atributo["id"].ToString()), m_int_idUsuario)
                        {
                            a_bol_active = false
                        };
                        obj_equipo_atributo_update.f_strActivar();
                    }
                }
                else
                {
                    int_idEquipoAtributo = dtt_idEquipoAtributo.Rows.Count > 0 ? int.Parse(dtt_idEquipoAtributo.Rows[0]["id"].ToString()) : 0;
                }

                str_resultado = f_str_guardarCampoDiligenciado(p_dtt_atributo, p_job_atributo, p_int_idEquipo, int_idEquipoAtributo);

                if (str_resultado != "")
                {
                    return str_resultado;
                }
            }

            // Only saves made while an OT is active add the equipment, once, to the list used for
            // history.
            if (a_int_idOT > 0 && !a_intv_equipos.Contains(p_int_idEquipo))
                a_intv_equipos.Add(p_int_idEquipo);

            return str_resultado;
        }

        /// <summary>
        ///     Guarda el dato para la informacion del tipo campo tipo lista
        /// </summary>
        /// <param name="p_dtt_atributo">tabla del cat_atibuto</param>
        /// <param name="p_job_atributo">objeto del atributo del inventario enviado desde el mobile</param>
        /// <param name="p_int_idEquipo"></param>
        /// <param name="p_int_idEquipoAtributo"></param>
        /// <returns>string de error</returns>
        private string f_str_guardarCampoDiligenciado(DataTable p_dtt_atributo, JObject p_job_atributo,
            int p_int_idEquipo, int p_int_idEquipoAtributo)
        {
            // List types 4 and 9 save one call per selected option, all with the same record id.
            // With id 0, each option inserts its own record. With a positive id, each option
            // overwrites that record, so only the last option remains. texto must be present for
            // every option.
            string str_retorno = "";
            if (int.Parse(p_dtt_atributo.Rows[0]["id_tipoAtributo"].ToString()) == 4 |
                int.Parse(p_dtt_atributo.Rows[0]["id_tipoAtributo"].ToString()) == 9)
            {
                // es obligatorio seleccionar
                bool bool_esObligatorio =
                    bool.Parse(p_dtt_atributo.Rows[0]["esObligatorio"].ToString());

                if ((p_job_atributo.SelectToken("seleccionados") == null ||
                     p_job_atributo.SelectToken("seleccionados").ToString() == "") &&
                    bool_esObligatorio)
                {
                    return "Es obligatorio valor para el id_atributo: " + p_job_atributo.SelectToken("id_atributo").ToString();
                }

                if (p_job_atributo.SelectToken("seleccionados") != null &&
                    p_job_atributo.SelectToken("seleccionados").ToString() != "")
                {
                    JArray jar_seleccionados =
                        JArray.Parse(p_job_atributo.SelectToken("seleccionados").ToString());

                    if (jar_seleccionados.Count == 0 && bool_esObligatorio)
                    {
                        return "No se selecciono ninguna opcion para el atributo " +
                               p_dtt_atributo.Rows[0]["atributo"].ToString();
                    }

                    foreach (JToken opcionLista in jar_seleccionados)
                    {
                        int int_idOpcion = (int)opcionLista;
                        if (p_job_atributo.SelectToken("texto") == null)
                        {
                            return "No existe el campo texto en id_atributo = " + p_dtt_atributo.Rows[0]["id"].ToString();
                        }

                        str_retorno = f_str_guardarEquipoAtributo(p_int_idEquipoAtributo,
                            int.Parse(p_dtt_atributo.Rows[0]["id"].ToString()), p_int_idEquipo, int_idOpcion,
                            p_job_atributo.SelectToken("texto").ToString());

                        if (str_retorno != "")
                        {
                            return str_retorno;
                        }
                    }
                }
            }
            else
            {
                // Non-list types save a single record with option 0, and texto must be present
                // even if it is empty.
                if (p_job_atributo.SelectToken("texto") == null)
                {
                    return "No existe el campo texto en checklist_crear";
                }

                str_retorno = f_str_guardarEquipoAtributo(p_int_idEquipoAtributo, int.Parse(p_dtt_atributo.Rows[0]["id"].ToString()), p_int_idEquipo, 0, p_job_atributo.SelectToken("texto").ToString());
            }

            return str_retorno;
        }

        private string f_str_guardarEquipoAtributo(int p_int_idEquipoAtributo, int p_int_idAtributo, int p_int_idEquipo,
            int p_int_idOpcionAtributo, string p_str_texto)
        {
            // Id 0 means a new record. For a positive id whose a_bol_active is false, a separate
            // object reactivates it first, and then the loaded object's values are saved.
            equ_equipoAtributo obj_equipoAtributo_check = new equ_equipoAtributo(p_int_idEquipoAtributo, m_int_idUsuario)
            {
                a_str_equipoAtributo = p_str_texto,
                a_int_id_atributo = p_int_idAtributo,
                a_int_id_equipo = p_int_idEquipo,
                a_int_id_pruebaCheckList = a_int_idCheckList,
                a_int_id_opcionAtributo = p_int_idOpcionAtributo
            };

            if (p_int_idEquipoAtributo > 0)
            {
                if (!obj_equipoAtributo_check.a_bol_active)
                {
                    equ_equipoAtributo obj_equipoAtributo_activo = new equ_equipoAtributo(p_int_idEquipoAtributo, m_int_idUsuario)
                    {
                        a_bol_active = true
                    };
                    obj_equipoAtributo_activo.f_strActivar();
                }

                return obj_equipoAtributo_check.f_strActualizar();
            }
            else
            {
                return obj_equipoAtributo_check.f_strInsertar(m_str_uid, m_str_eid);
            }
        }

        public string f_str_actualizarArchivoInventario(string p_str_request)
        {
            string str_retorno = "";

            // Reads the request like f_str_actualizarInvetario: the branch is required, the
            // checklist falls back to the "PLA-" lookup, OT and report are optional, and
            // id_atributo is required.
            JObject obJ_request = JObject.Parse(p_str_request);
            if (obJ_request.SelectToken("reporteInventarioArchivo") != null)
            {
                JObject obj_reportInventario = JObject.Parse(obJ_request.SelectToken("reporteInventarioArchivo").ToString());

                if (obj_reportInventario.SelectToken("sucursal") == null)
                {
                    return "No existe el campo sucursal en reporteInventarioArchivo";
                }
                else
                {
                    a_int_idSucursal = int.Parse(obj_reportInventario.SelectToken("sucursal").ToString());
                }

                if (obj_reportInventario.SelectToken("id_lista") != null && obj_reportInventario.SelectToken("id_lista").ToString() != "")
                {
                    a_int_idCheckList = int.Parse(obj_reportInventario.SelectToken("id_lista").ToString());
                }
                else
                {
                    DataTable dtt_pruebaCheckList = cat_pruebaCheckList.f_dttcat_pruebaCheckListes("pruebaCheckList_codigo = concat('PLA-',(SELECT ter_tercero_tercero_codigo from view_ter_sucursal where active =1 and id = " + a_int_idSucursal.ToString() + ")) and activo = 1 ", "", "id", m_str_eid);

                    if (dtt_pruebaCheckList.Rows.Count == 0)
                    {
                        return "No existe lista de chequeo con id_sucursal = " + a_int_idSucursal.ToString();
                    }

                    a_int_idCheckList = int.Parse(dtt_pruebaCheckList.Rows[0]["id"].ToString());
                }

                if (obj_reportInventario.SelectToken("id_atributo") == null || obj_reportInventario.SelectToken("id_atributo").ToString() == "")
                {
                    return "No existe el campo id_atributo en reporteInventarioArchivo o es vacio";
                }

                if (obj_reportInventario.SelectToken("id_ot") != null && obj_reportInventario.SelectToken("id_ot").ToString() != "")
                {
                    a_int_idOT = int.Parse(obj_reportInventario.SelectToken("id_ot").ToString());
                }

                if (obj_reportInventario.SelectToken("id_reporteTecnico") != null && obj_reportInventario.SelectToken("id_reporteTecnico").ToString() != "")
                {
                    a_int_idReporteTecnico = int.Parse(obj_reportInventario.SelectToken("id_reporteTecnico").ToString());
                }


                int int_idAtributo = int.Parse(obj_reportInventario.SelectToken("id_atributo").ToString());
                string where_id_equipo = "";
                string andConsecutivo = "";

                // The target equipment is the given id_equipo when present. Otherwise the branch's
                // main equipment is used when there is no consecutivo, or all of its child
                // equipment when there is one, narrowed to records whose text equals the
                // consecutivo.
                if (obj_reportInventario.SelectToken("id_equipo") != null && obj_reportInventario.SelectToken("id_equipo").ToString() != "" && !String.IsNullOrEmpty(obj_reportInventario.SelectToken("id_equipo").ToString()))
                {
                    where_id_equipo = "id_equipo = " + int.Parse((obj_reportInventario.SelectToken("id_equipo")).ToString()).ToString() + " and ";
                }
                else
                {
                    DataTable dtt_sucursalEquipo = equ_equipo.f_dttequ_equipos("id_sucursal = " + a_int_idSucursal + " and id_equipo = 0", "", "top 1 * ", m_str_eid);

                    // CMM si no viene consecutivo solo tengo un equipo principal y un componente , ese equipo principal no lo tengo en da_equipoAtributo ; simpre me llegan los serial base se hace referencia a todos los de cmm
                    if (obj_reportInventario.SelectToken("consecutivo") == null || obj_reportInventario.SelectToken("consecutivo").ToString() == "" || String.IsNullOrEmpty(obj_reportInventario.SelectToken("consecutivo").ToString()))
                    {
                        where_id_equipo = "id_equipo = " + dtt_sucursalEquipo.Rows[0]["id"].ToString() + " and ";
                    }
                    else
                    {
                        DataTable dtt_suc = equ_equipo.f_dttequ_equipos("id_equipo = " + dtt_sucursalEquipo.Rows[0]["id"].ToString(), "", "id", m_str_eid);
                        where_id_equipo = " id_equipo in (" + samm_logica.Miscelanea.f_str_campoToComas(dtt_suc, "id", ",") + ") and ";
                        andConsecutivo = " and equipoAtributo = '" + (obj_reportInventario.SelectToken("consecutivo")).ToString().Replace("'", "''") + "'";
                    }
                }

                // where_id_equipo already ends with " and ", so the filter reads, for example,
                // "id_equipo = 12 and  id_atributo = 40". The first matching record decides the
                // equipment folder.
                DataTable dtt_equipoAtributo = equ_equipoAtributo.f_dttequ_equipoAtributos(where_id_equipo + " id_atributo = " + int_idAtributo.ToString() + andConsecutivo, "", "", m_str_eid);

                if (dtt_equipoAtributo.Rows.Count == 0)
                {
                    return "No existe registro de este archivo para ser guardado id_atributo = " + int_idAtributo.ToString();
                }

                int int_idObjeto = int.Parse(dtt_equipoAtributo.Rows[0]["id_equipo"].ToString());
                str_retorno = f_str_insertarImagen(obj_reportInventario, dtt_equipoAtributo, "equ_equipo", "", int_idObjeto);

                // With an OT, the record that belongs to this OT and report also gets the image.
                // It is stored once under equ_equipo and once under ort_reporteTecnico with the
                // report id, and that second file name is prefixed by the equipment id, for
                // example "12_".
                if (this.a_int_idOT > 0)
                {
                    dtt_equipoAtributo = equ_equipoAtributo.f_dttequ_equipoAtributos(where_id_equipo + " id_atributo = " + int_idAtributo.ToString() + " and [id_documento.ot] = " + this.a_int_idOT.ToString() + " and id_reporteTecnico = " + this.a_int_idReporteTecnico.ToString() + " " + andConsecutivo, "", "", m_str_eid);
                    if (dtt_equipoAtributo.Rows.Count == 0)
                    {
                        return "No existe registro de este archivo para ser guardado id_atributo = " + int_idAtributo.ToString() + " and [id_documento.ot] = " + this.a_int_idOT.ToString() + " and id_reporteTecnico = " + this.a_int_idReporteTecnico.ToString();
                    }

                    str_retorno += f_str_insertarImagen(obj_reportInventario, dtt_equipoAtributo, "equ_equipo", "", int_idObjeto);
                    str_retorno += f_str_insertarImagen(obj_reportInventario, dtt_equipoAtributo, "ort_reporteTecnico", int_idObjeto.ToString() + "_", this.a_int_idReporteTecnico);
                }
            }
            else { str_retorno = "No existe el campo principal reporteInventarioArchivo"; }

            // Every step returns "" on success, so a fully successful call answers "ok|".
            if (str_retorno == "")
            {
                str_retorno = "ok|";
            }

            return str_retorno;
        }


        /// <summary>
        ///   Carga la imagen en base64 del atributo del equipo, o desactiva el registro si no llega imagen
        /// </summary>
        /// <param name="p_job_reporteInventarioArchivo"></param>
        /// <param name="p_dtt_equipoAtributo"></param>
        /// <param name="p_str_tabla"></param>
        /// <param name="p_str_nombreArchivo"></param>
        /// <param name="p_int_idObjeto"></param>
        /// <returns></returns>
        private string f_str_insertarImagen(JObject p_job_reporteInventarioArchivo, DataTable p_dtt_equipoAtributo, string p_str_tabla, string p_str_nombreArchivo, int p_int_idObjeto)
        {
            string str_retorno = "";
            // A missing imagen or an empty base64 deactivates the record instead, which is how the
            // app removes an image.
            if (p_job_reporteInventarioArchivo.SelectToken("imagen") != null)
            {
                JObject obj_imagen = JObject.Parse(p_job_reporteInventarioArchivo.SelectToken("imagen").ToString());

                if (obj_imagen.SelectToken("base64") != null && obj_imagen.SelectToken("base64").ToString() != "")
                {
                    string str_base64 = obj_imagen.SelectToken("base64").ToString();
                    // The file name is the prefix plus the attribute name plus ".png", for example
                    // "" + "Foto" gives "Foto.png" and "12_" + "Foto" gives "12_Foto.png".
                    string nombreArchivo = p_str_nombreArchivo + p_dtt_equipoAtributo.Rows[0]["cat_atributo_atributo"].ToString() + ".png";
                    string descripcion = "mob_actualizarArchivoInventario";
                    string carpeta = System.Configuration.ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "\\archivos\\" + p_str_tabla + "\\" + p_int_idObjeto.ToString() + "\\";

                    // si ya existe la imagen de ese atributo para ese equipo la desactiva
                    DataTable dtt_archivo = gen_archivo.f_dttgen_archivos("idObjeto = " + p_int_idObjeto.ToString() + " and tabla = '" + p_str_tabla + "' and archivo = '" + nombreArchivo.Replace("'", "''") + "'", "", "id", m_str_eid);
                    // An earlier gen_archivo row with the same object, table and file name is
                    // deactivated before the new upload, so only the latest one stays active.
                    if (dtt_archivo.Rows.Count > 0)
                    {
                        new gen_archivo(int.Parse(dtt_archivo.Rows[0]["id"].ToString()), m_int_idUsuario) { a_bol_active = false }.f_strActivar();
                    }

                    str_retorno = FabricaArchivo.f_obj_obtenerArchivo().f_str_cargarArchivo(p_int_idObjeto, p_str_tabla, descripcion, str_base64, nombreArchivo, carpeta, false, m_int_idUsuario, m_str_uid, m_str_eid);

                    if (str_retorno == "")
                    {
                        // The extra gen_archivo row is only inserted when the general archivosEnBD
                        // setting is '0'. The equipoAtributo text is then set to the file name,
                        // and its result is appended.
                        if (gen_config.f_dttgen_configes("config = 'archivosEnBD' and modulo = 'general' and valor = '0'", "", "", m_str_eid).Rows.Count > 0)
                        {
                            str_retorno = new gen_archivo(m_int_idUsuario)
                            {
                                a_int_idObjeto = p_int_idObjeto,
                                a_str_archivo = nombreArchivo,
                                a_str_descripcion = descripcion,
                                a_str_tabla = p_str_tabla,
                                a_bol_esPrincipal = false
                            }.f_strInsertar(m_str_uid, m_str_eid);
                        }

                        str_retorno += new equ_equipoAtributo(int.Parse(p_dtt_equipoAtributo.Rows[0]["id"].ToString()), m_int_idUsuario) { a_str_equipoAtributo = nombreArchivo }.f_strActualizar();
                    }
                }
                else
                {
                    str_retorno = f_str_desactivarEquipoAtributo(int.Parse(p_dtt_equipoAtributo.Rows[0]["id"].ToString()));
                }
            }
            else
            {
                str_retorno = f_str_desactivarEquipoAtributo(int.Parse(p_dtt_equipoAtributo.Rows[0]["id"].ToString()));
            }
            return str_retorno;
        }

        private string f_str_desactivarEquipoAtributo(int p_int_idEquipoAtributo)
        {
            // Deactivates a single equipoAtributo record by id and returns the data layer's
            // message, which is "" on success.
            return new equ_equipoAtributo(p_int_idEquipoAtributo, m_int_idUsuario) { a_bol_active = false }.f_strActivar();
        }
    }
}
