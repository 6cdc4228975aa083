using capadatos.samm_datos;
using Controllers.Miscelanea;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Data;

namespace Controllers.Servicios.SELVIRO
{
    /// <summary>
    /// Clase de negocio de Servicios SELVIRO
    /// </summary>
    public class SELVIRO : ISIAB
    {
        /// <summary>
        /// Guid del usuario dueño de la eid
        /// </summary>
        public int m_int_idUsuario { get; set; }
        /// <summary>
        /// Eid del usuario
        /// </summary>
        public string m_str_eid { get; set; }
        /// <summary>
        /// Uid del usuario
        /// </summary>
        public string m_str_uid { get; set; }
        /// <summary>
        /// Constructor de la clase de negocio de Servicio SELVIRO
        /// </summary>
        /// <param name="p_int_idUsuario">Guid de usuario dueño de la entidad</param>
        /// <param name="p_str_eid">Eid del usuario que realiza la petición</param>
        /// <param name="p_str_uid">Uid del usuario que realiza la petición</param>
        public SELVIRO(int p_int_idUsuario,
        string p_str_eid,
            string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Función que permite agregar causas al tipo servicio Causa para la EID que hace la peticiòn
        /// </summary>
        /// <param name="p_str_request">Request de la peticion => {
        /// 	      1. JObject causas => Causas que se deben asociar a ese producto y ramo;
        /// 	        1.1 string causa => Codigo de la causa;
        /// 	        1.2 string descripcion => Descripcion de la causa;
        /// 	        1.3 string ramo => Ramo de la causa;
        /// 	        1.4 string producto => Producto de la causa;
        /// }</param>
        /// <returns>JObject => {
        ///         -En caso de todo bien retorna un {"1" : "xx"} donde 1 y xx son la clave y valor de la causa creada;
        ///         -En caso de error o schema de request incompleta retorna un codigo {"x" : "Mensaje -> estado|Mensaje"   => x: código mensaje, estado: '[error|schema|ok|Exception|Enviado|Tarea]'};
        /// }</returns>
        public string f_str_crearCausas(string p_str_request)
        {
            // Holds the outcome of the current item only: it is reassigned for each causa, so one
            // item's error never reaches the next.
            string l_str_result = "";
            IMiscelaneaWS l_misc = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject l_jobj_request = JObject.Parse(p_str_request);
            JArray l_jarr_result = new JArray();
            JObject l_jobj_result = new JObject();
            // A missing or empty "causas" token yields a single schema response instead of the
            // per-item array.
            if (l_jobj_request.SelectToken("causas") != null && l_jobj_request.SelectToken("causas").ToString() != "")
            {
                // Each element must be a JSON object; an array element of any other type makes the
                // foreach cast throw and the whole request fails.
                foreach (JObject l_jobj_causa in JArray.Parse(l_jobj_request.SelectToken("causas").ToString()))
                {
                    int l_int_idConfiguracion = 0;
                    // Missing fields keep "xx", so the response key still has three parts, e.g.
                    // ramo missing gives "xx-P1-C7".
                    string l_str_ramo = "xx";
                    string l_str_producto = "xx";
                    string l_str_causa = "xx";
                    string l_str_causaText = "";
                    // Returns the missing field names joined by ";", e.g. "ramo;causa;"; empty
                    // means ramo, producto and causa are all present.
                    l_str_result = f_str_evaluarCamposCausa(l_jobj_causa, ref l_str_producto, ref l_str_causa, ref l_str_ramo);
                    if (l_jobj_causa.SelectToken("descripcion") == null || l_jobj_causa.SelectToken("descripcion").ToString() == "")
                    {
                        l_str_result += "descripcion;";
                    }
                    else
                    {
                        l_str_causaText = l_jobj_causa.SelectToken("descripcion").ToString();
                    }
                    // The key echoes the item back to the client so each result can be matched to
                    // its input.
                    string l_str_key = l_str_ramo + "-" + l_str_producto + "-" + l_str_causa;
                    if (l_str_result == "")
                    {
                        // The third party is found by the "ramo-producto" pair; zero means no
                        // match.
                        int l_int_idTercero = f_int_buscarTercero(l_str_ramo, l_str_producto);
                        if (l_int_idTercero > 0)
                        {
                            int l_int_idCausa = 0;
                            bool l_bol_insertar = false;
                            DataTable l_dtt = new ConsultaBD().f_dtt_datosXtabla("gen_tipoServicio",
                                $"tipoServicio_codigo = '{f_str_escaparValor(l_str_causa)}'",
                                "id, tipoServicio", m_str_eid);
                            // An unknown cause code creates a new service type with no guarantee
                            // and zero guarantee days.
                            if (l_dtt.Rows.Count == 0)
                            {
                                gen_tipoServicio l_gen = new gen_tipoServicio(m_int_idUsuario)
                                { a_str_tipoServicio_codigo = l_str_causa, a_str_tipoServicio = l_str_causaText,
                                a_bol_tieneGarantia = false, a_int_diasGarantia = 0};
                                l_str_result = l_gen.f_strInsertar(m_str_uid, m_str_eid);
                                if (l_str_result == "")
                                {
                                    l_int_idCausa = l_gen.a_int_id;
                                    l_bol_insertar = true;
                                }
                            }
                            else
                            {
                                // An existing code is reused only when the stored description
                                // equals the one sent; otherwise the item is rejected and nothing
                                // is overwritten.
                                l_int_idCausa = int.Parse(l_dtt.Rows[0]["id"].ToString());
                                l_bol_insertar =
                                    l_dtt.Select($"tipoServicio = '{f_str_escaparValor(l_str_causaText)}'").Length > 0 ? true : false;
                            }
                            if (l_bol_insertar == true)
                            {
                                DataTable l_conf = new ConsultaBD().f_dtt_datosXtabla(
                                    "gen_configuracionServicio",
                                    $"id_tercero = {l_int_idTercero} and id_tipoServicio = {l_int_idCausa} and id_catalogo = 0",
                                    "id", m_str_eid);
                                // The configuration row with catalogue zero is created only once per
                                // third party and service type; a repeat request returns the existing id.
                                if (l_conf.Rows.Count == 0)
                                {
                                    // Zero for the catalogue marks the configuration that links
                                    // the cause itself, with no specific service.
                                    gen_configuracionServicio l_gen_conf = new gen_configuracionServicio(m_int_idUsuario)
                                    {
                                        a_int_id_catalogo = 0,
                                        a_int_id_tercero = l_int_idTercero,
                                        a_int_id_tipoServicio = l_int_idCausa
                                    };
                                    l_str_result = l_gen_conf.f_strInsertar(m_str_uid, m_str_eid);
                                    // Read even when the insert failed; the id is then whatever
                                    // the entity left, and the result string carries the error.
                                    l_int_idConfiguracion = l_gen_conf.a_int_id;
                                }
                                else
                                {
                                    l_int_idConfiguracion = int.Parse(l_conf.Rows[0]["id"].ToString());
                                }
                            }
                            else if (l_str_result == "")
                            {
                                l_str_result = $"error|El tipo servicio '{l_str_causaText}' con codigo {l_str_causa} no puede ser modificado";
                            }
                            // An empty result at this point means every step succeeded; it is
                            // turned into an explicit "ok|" state.
                            if (l_str_result == "")
                            {
                                l_str_result = "ok|";
                            }
                        }
                        else
                        {
                            l_str_result = "error|No existe el tercero con el ramo-producto: " + l_str_ramo + "-" + l_str_producto;
                        }
                    }
                    else
                    {
                        // Built as e.g. "schema|Falta el campo: descripcion;, no debe ser
                        // vacio/null;".
                        l_str_result = "schema|Falta el campo: " + l_str_result + ", no debe ser vacio/null;";
                    }

                    l_jarr_result.Add(l_misc.f_job_armarRespuesta(l_str_key, l_str_result, l_int_idConfiguracion));

                }
                l_jobj_result.Add("causas", l_jarr_result);
            }
            else
            {
                // The key is null and the id is 0 because no individual item could be identified.
                l_jobj_result = l_misc.f_job_armarRespuesta(null, "schema|El campo causas es requerido no null/vacio", 0);
            }

            return l_jobj_result.ToString();
        }
        /// <summary>
        /// Función encargada de guardar los servicios correspondientes a las actividades y ocupaciones de la EID
        /// </summary>
        /// <param name="p_str_request">Request de la peticion => {
        ///     1.   string causa, ramo, producto => Datos de la causa;
        ///     2.   JObject servicios   => Son los servicios que quiere registrar;
        ///         2.1.  string claseServicio  => Codigo de la clase de servicio;
        ///         2.2.  string servicio       => Código del servicio a reportar;
        ///         2.3.  string descripcion    => Descripción del servicio a reportar;
        /// }</param>
        /// <returns>JObject => {
        ///         -En caso de todo bien retorna un {"1" : "xx"} donde 1 y xx son la clave y valor del servicio creado;
        ///         -En caso de error o schema de request incompleta retorna un codigo {"x" : "Mensaje -> estado|Mensaje"   => x: código mensaje, estado: '[error|schema|ok|Exception|Enviado|Tarea]'};
        /// }</returns>
        public string f_str_crearServicios(string p_str_request)
        {
            string l_str_result = "";
            IMiscelaneaWS l_misc = new MiscelaneaWS(m_int_idUsuario, m_str_eid, m_str_uid);
            JObject l_jobj_request = JObject.Parse(p_str_request);
            JObject l_jobj_result = new JObject();
            JArray l_jarr_result = new JArray();
            JArray l_jarr_servicio = new JArray();
            string l_str_ramo = "";
            string l_str_producto = "";
            string l_str_causa = "";

            // Here ramo, producto and causa come from the request root, not from each service, so
            // they are shared by all services.
            l_str_result = f_str_evaluarCamposCausa(l_jobj_request, ref l_str_producto, ref l_str_causa, ref l_str_ramo);

            if (l_jobj_request.SelectToken("servicios") == null || l_jobj_request.SelectToken("servicios").ToString() == "")
            {
                // An empty "servicios" array passes this check and produces an empty "servicios"
                // result.
                l_str_result += "servicios;";
            }
            else
            {
                l_jarr_servicio = JArray.Parse(l_jobj_request.SelectToken("servicios").ToString());
            }
            // Any missing field stops the whole request; no service is processed.
            if (l_str_result == "")
            {
                int l_int_idTipoServicio = 0;
                int l_int_idTercero = f_int_buscarTercero(l_str_ramo, l_str_producto);
                if (l_int_idTercero > 0)
                {
                    DataTable
                        l_dtt = new ConsultaBD().f_dtt_datosXtabla("gen_tipoServicio",
                            $"tipoServicio_codigo = '{f_str_escaparValor(l_str_causa)}'",
                            "id, tipoServicio", m_str_eid);
                    // Unlike cause creation, an unknown cause code is never created here; it has
                    // to be registered through "causas" first.
                    if (l_dtt.Rows.Count > 0)
                    {
                        l_int_idTipoServicio = int.Parse(l_dtt.Rows[0]["id"].ToString());
                        // Each service is processed on its own, so one failing service does not
                        // stop the others.
                        foreach (JObject l_jobj_servicio in l_jarr_servicio)
                        {
                            l_jarr_result.Add(f_job_insertarServicio(l_jobj_servicio, l_int_idTercero,
                                l_int_idTipoServicio, l_misc));
                        }
                    }
                    else
                    {
                        l_str_result = "error|No existe el tipo servicio con codigo: " + l_str_causa;
                    }
                }
                else
                {
                    l_str_result = "error|No existe el tercero con el ramo-producto: " + l_str_ramo + "-" + l_str_producto;
                }
            }
            if (l_str_result == "")
            {
                l_jobj_result.Add("servicios", l_jarr_result);
            }
            else
            {
                // Request-level failures replace the array with a single error response.
                l_jobj_result = l_misc.f_job_armarRespuesta(null, l_str_result, 0);
            }

            return l_jobj_result.ToString();
        }
        /// <summary>
        /// Función encargada de insertar servicios (Relacionado con la tabla catalogo.actividad)
        /// </summary>
        /// <param name="p_job_servicio">Objeto Json => {
        ///     JObject servicios   => Son los servicios que quiere registrar;
        ///         1.  string claseServicio  => Codigo de la clase de servicio;
        ///         2.  string servicio       => Código del servicio a reportar;
        ///         3.  string descripcion    => Descripción del servicio a reportar;
        /// }</param>
        /// <param name="p_int_idTercero">Identificador del tercero de la eid</param>
        /// <param name="p_int_idTipoServicio">Identificador tipo servicio</param>
        /// <param name="p_miscelanea">Objeto miscelanea para las respuestas ante la peticion</param>
        /// <returns>JObject</returns>
        private JObject f_job_insertarServicio(JObject p_job_servicio,
            int p_int_idTercero,
            int p_int_idTipoServicio,
            IMiscelaneaWS p_miscelanea)
        {
            string l_str_result = "";
            int l_int_idConfig = 0;
            string l_str_claseServ = "xx";
            string l_str_servicio = "xx";
            string l_str_descrip = "";
            if (p_job_servicio.SelectToken("claseServicio") == null ||
                p_job_servicio.SelectToken("claseServicio").ToString() == "")
            {
                l_str_result += "claseServicio;";
            }
            else
            {
                l_str_claseServ = p_job_servicio.SelectToken("claseServicio").ToString();
            }
            if (p_job_servicio.SelectToken("servicio") == null || p_job_servicio.SelectToken("servicio").ToString() == "")
            {
                l_str_result += "servicio;";
            }
            else
            {
                l_str_servicio = p_job_servicio.SelectToken("servicio").ToString();
            }
            if (p_job_servicio.SelectToken("descripcion") == null ||
                p_job_servicio.SelectToken("descripcion").ToString() == "")
            {
                l_str_result += "descripcion;";
            }
            else
            {
                l_str_descrip = p_job_servicio.SelectToken("descripcion").ToString();
            }
  
            // The catalogue code is "claseServicio-servicio", e.g. "A1-S9"; missing parts show as
            // "xx".
            string l_str_key = l_str_claseServ + "-" + l_str_servicio;
            if (l_str_result == "")
            {
                int l_int_idServicio = 0;
                
                bool l_bol_insertar = false;
                DataTable l_dtt = new ConsultaBD().f_dtt_datosXtabla("cat_catalogo.actividad",
                    $"cat_catalogo_actividad_catalogo_codigo = '{f_str_escaparValor(l_str_key)}'",
                    "id, [catalogo.actividad] as catalogo", m_str_eid);
                if (l_dtt.Rows.Count == 0)
                {
                   
                        // Catalogue entries are matched by the composite code only, not by third
                        // party or cause.
                        cat_catalogo_actividad l_ocup = new cat_catalogo_actividad(m_int_idUsuario)
                        { a_str_catalogo_actividad = l_str_descrip }; //Se agregan Atributos Padre [i]
                        l_ocup.a_str_catalogo = l_str_descrip;
                        l_ocup.a_str_catalogo_codigo = l_str_key;
                        // Fixed sub-type id stored on every activity created here.
                        l_ocup.a_int_id_subTipoCatalogo = 5;
                        l_str_result = l_ocup.f_strInsertar(m_str_uid, m_str_eid);
                        if (l_str_result == "")
                        {
                            l_int_idServicio = l_ocup.a_int_id;      //[i]
                            l_bol_insertar = true;
                        }
                    

                }
                else
                {

                    // As with causes, an existing code is accepted only when its description
                    // matches the one sent exactly.
                    l_bol_insertar = l_dtt.Select($"catalogo = '{f_str_escaparValor(l_str_descrip)}'").Length > 0 ? true : false;
                    l_int_idServicio = int.Parse(l_dtt.Rows[0]["id"].ToString());
                   

                }
                if (l_bol_insertar == true)
                {
                    // The configuration is unique per third party, service type and catalogue
                    // entry.
                    DataTable l_conf = new ConsultaBD().f_dtt_datosXtabla("gen_configuracionServicio",
                        $"id_tercero = {p_int_idTercero.ToString()} and id_tipoServicio = {p_int_idTipoServicio.ToString()} and id_catalogo = {l_int_idServicio.ToString()}",
                        "id", m_str_eid);
                    if (l_conf.Rows.Count == 0)
                    {
                        gen_configuracionServicio l_gen_conf = new gen_configuracionServicio(m_int_idUsuario)
                        {
                            a_int_id_catalogo = l_int_idServicio,
                            a_int_id_tercero = p_int_idTercero,
                            a_int_id_tipoServicio = p_int_idTipoServicio
                        };
                        l_str_result = l_gen_conf.f_strInsertar(m_str_uid, m_str_eid);
                        l_int_idConfig = l_gen_conf.a_int_id;
                    }
                    else
                    {
                        l_int_idConfig = int.Parse(l_conf.Rows[0]["id"].ToString());
                    }

                    if (l_str_result == "")
                    {
                        l_str_result = "ok|";
                    }
                }
                else if (l_str_result == "")
                {
                    l_str_result = $"error|La actividad '{l_str_descrip}' con codigo {l_str_key} no puede ser modificada";
                }
                
                
            }
            else
            {
                l_str_result = "schema|Falta el campo: " + l_str_result + ", no debe ser vacio/null";
            }
            return p_miscelanea.f_job_armarRespuesta(l_str_key, l_str_result, l_int_idConfig);
        }
        /// <summary>
        /// Función que permite buscar el tercero en base de datos de la EID
        /// </summary>
        /// <param name="p_str_ramo">Ramo del tercero</param>
        /// <param name="p_str_producto">Producto del tercero</param>
        /// <returns>El id del tercero en caso de encontrarlo sino retorna cero</returns>
        private int f_int_buscarTercero(string p_str_ramo,
            string p_str_producto)
        {
            // The third party is identified by its fax column holding "ramo-producto", e.g.
            // "R1-P2".
            DataTable l_dtt = new ConsultaBD().f_dtt_datosXtabla("ter_tercero", $"fax = '{f_str_escaparValor(p_str_ramo + "-" + p_str_producto)}'", "id", m_str_eid);
            if (l_dtt.Rows.Count > 0)
            {
                return int.Parse(l_dtt.Rows[0]["id"].ToString());
            }
            // Zero means not found; callers treat any value other than a positive one as missing.
            return 0;
        }
        /// <summary>
        /// Función que permite evaluar los campos de la causa y retornar los datos necesarios
        /// </summary>
        /// <param name="p_job_causa">Objeto JSON datos de la causa</param>
        /// <param name="p_str_producto">Referencia del producto</param>
        /// <param name="p_str_causa">Referencia de la causa</param>
        /// <param name="p_str_ramo">Referencia del ramo</param>
        /// <returns>string
        ///         -Retorna los nombres de los campos faltantes separados por ";" o vacio si estan todos</returns>
        private string f_str_evaluarCamposCausa(JObject p_job_causa,
            ref string p_str_producto,
            ref string p_str_causa,
            ref string p_str_ramo)
        {
            string l_str_result = "";
            if (p_job_causa.SelectToken("ramo") == null || p_job_causa.SelectToken("ramo").ToString() == "")
            {
                l_str_result += "ramo;";
            }
            else
            {
                p_str_ramo = p_job_causa.SelectToken("ramo").ToString();
            }
            if (p_job_causa.SelectToken("producto") == null || p_job_causa.SelectToken("producto").ToString() == "")
            {
                l_str_result += "producto;";
            }
            else
            {
                p_str_producto = p_job_causa.SelectToken("producto").ToString();
            }
            if (p_job_causa.SelectToken("causa") == null || p_job_causa.SelectToken("causa").ToString() == "")
            {
                l_str_result += "causa;";
            }
            else
            {
                p_str_causa = p_job_causa.SelectToken("causa").ToString();
            }

            return l_str_result;
        }
        /// <summary>
        /// Función que escapa las comillas simples de un valor usado dentro de un filtro
        /// </summary>
        /// <param name="p_str_valor">Valor a escapar</param>
        /// <returns>Valor con las comillas simples duplicadas</returns>
        private static string f_str_escaparValor(string p_str_valor)
        {
            // Doubling single quotes keeps the value inside its quoted literal in filter strings;
            // null passes through unchanged.
            return p_str_valor == null ? p_str_valor : p_str_valor.Replace("'", "''");
        }
    }
}
