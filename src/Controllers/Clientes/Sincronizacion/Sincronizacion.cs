/*
 * Syncs one SAMM object through one root integration point. It checks that the object qualifies,
 * reads the object's data for each configured point, fills placeholders in the target URL, then
 * hands the data to the handler class chosen by the point's system code. Callers set
 * m_int_idObjetoSAMM and m_int_idPuntoIntegracion and then call f_sincronizar. That method runs
 * the steps in a fixed order, because each step reads what the previous one left in
 * a_dtt_puntosIntegracion and a_dts_puntosIntegracion. Expected failures are thrown as
 * ApplicationException with an "error|" prefix.
 */
using capadatos.samm_datos;
using samcore;
using System;
using System.Data;

namespace Controllers.Clientes.Sincronizacion
{
    public class Sincronizacion
    {
        /// <summary>
        /// All syn_puntoIntegracion rows for the eid, loaded once per instance. Each step replaces
        /// RowFilter, so a filter only holds until the next step sets its own.
        /// </summary>
        private DataView a_dtv_puntosIntegrar { get; set; }

        /// <summary>
        /// All syn_campoIntegracion rows for the eid. f_extraerDatos filters it to data fields
        /// (tipoDato not 6) and f_str_obtenerURLConsumir to URL fields (tipoDato 6).
        /// </summary>
        private DataView a_dtv_camposIntegrar { get; set; }

        /// <summary>
        /// The root point plus its direct children, set by f_detectarPuntoIntegracion and read by
        /// every later step.
        /// </summary>
        private DataTable a_dtt_puntosIntegracion { get; set; }

        /// <summary>
        /// One table per point that produced columns, named after the point; rebuilt on each
        /// f_extraerDatos call.
        /// </summary>
        private DataSet a_dts_puntosIntegracion { get; set; }

        private ConsultaBD a_consultaBD;

        public int m_int_idObjetoSAMM { get; set; }

        public int m_int_idPuntoIntegracion { get; set; }

        public int m_int_idUsuario { get; set; }

        public string m_str_eid { get; set; }

        public string m_str_uid { get; set; }

        public Sincronizacion (int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;

            a_consultaBD = new ConsultaBD();
            a_dtt_puntosIntegracion = new DataTable();
            a_dtv_puntosIntegrar = new DataView(a_consultaBD.f_dtt_datosXtabla(set_tabla: "syn_puntoIntegracion", p_str_condicion: "", p_str_campos: "", p_str_eid: m_str_eid), "", "", DataViewRowState.CurrentRows);
            a_dtv_camposIntegrar = new DataView(a_consultaBD.f_dtt_datosXtabla(set_tabla: "syn_campoIntegracion", p_str_condicion: "", p_str_campos: "", p_str_eid: m_str_eid), "", "", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// Detection and extraction run first, so the URL step and the send see the current
        /// object's rows. The row with id_puntoIntegracion = 0 is the root, which detection
        /// guarantees is present. A blank URL after substitution throws instead of sending.
        /// </summary>
        public void f_sincronizar()
        {
            f_detectarPuntoIntegracion();
            f_extraerDatos();

            DataRow l_dtr_puntoIntegracion = a_dtt_puntosIntegracion.Select("id_puntoIntegracion = 0")[0];
            string l_str_urlConsumir = f_str_obtenerURLConsumir(l_dtr_puntoIntegracion["urlConsumir"].ToString());

            if (!f_bol_isNullOrEmptyOrWhiteSpace(l_str_urlConsumir))
            {
                f_enviarDatos(l_str_urlConsumir, l_dtr_puntoIntegracion["metodo"].ToString());
            }
            else
            {
                throw new ApplicationException ("error|No existe urlConsumir para punto de integración con id = " + m_int_idPuntoIntegracion.ToString());
            }
        }

        /// <summary>
        /// Only a root point (id_puntoIntegracion = 0) can be synced directly; any other id throws
        /// "No existe". When the point names a tablaLocal, the object must match exactly one row
        /// there by id plus the optional condicion. For example, id 42 with condicion "estado = 1"
        /// queries "id = 42 and estado = 1"; zero or several matches throw. Without a tablaLocal
        /// this check is skipped.
        /// </summary>
        private void f_detectarPuntoIntegracion()
        {
            string l_str_condicion = string.Empty;
            a_dtv_puntosIntegrar.RowFilter  = "id = " + m_int_idPuntoIntegracion.ToString() + " and id_puntoIntegracion = 0";
            DataTable l_dtt_puntoIntegracion = a_dtv_puntosIntegrar.ToTable();

            if (l_dtt_puntoIntegracion.Rows.Count > 0)
            {
                if (!f_bol_isNullOrEmptyOrWhiteSpace(l_dtt_puntoIntegracion.Rows[0]["tablaLocal"].ToString()))
                {
                    if (!f_bol_isNullOrEmptyOrWhiteSpace(l_dtt_puntoIntegracion.Rows[0]["condicion"].ToString()))
                    {
                        // The stored condicion is appended as raw SQL text, so it must be a valid
                        // expression over the tablaLocal columns.
                        l_str_condicion = " and " + l_dtt_puntoIntegracion.Rows[0]["condicion"].ToString();
                    }

                    if (a_consultaBD.f_dtt_datosXtabla(l_dtt_puntoIntegracion.Rows[0]["tablaLocal"].ToString().Trim(), "id = " + m_int_idObjetoSAMM.ToString() + l_str_condicion, "id", m_str_eid).Rows.Count == 1)
                    {
                        // Keeps the root and each point whose parent is the root; points one level
                        // further down are not included.
                        a_dtv_puntosIntegrar.RowFilter = "id = " + m_int_idPuntoIntegracion.ToString() + " or id_puntoIntegracion = " + m_int_idPuntoIntegracion.ToString();
                        a_dtt_puntosIntegracion = a_dtv_puntosIntegrar.ToTable();
                    }
                    else
                    {
                        throw new ApplicationException ("error|El punto de integración con id = " + m_int_idPuntoIntegracion.ToString() + " no cumple con las condiciones configuradas");
                    }
                }
                else
                {
                    a_dtv_puntosIntegrar.RowFilter = "id = " + m_int_idPuntoIntegracion.ToString () + " or id_puntoIntegracion = " + m_int_idPuntoIntegracion.ToString();
                    a_dtt_puntosIntegracion = a_dtv_puntosIntegrar.ToTable();
                }

            }
            else
            {
                throw new ApplicationException("error|No existe el punto de integración con id = " + m_int_idPuntoIntegracion.ToString());
            }
        }

        /// <summary>
        /// A do-while fits here because detection always leaves at least one row. Each point row,
        /// root or child, adds a table only when it has data fields and a tablaLocal, so the
        /// DataSet can hold fewer tables than there are points.
        /// </summary>
        private void f_extraerDatos()
        {
            a_dts_puntosIntegracion = new DataSet("Datos");
            int l_int_contador = 0;
            DataTable l_dtt_datos;

            do
            {
                // URL fields (tipoDato 6) are left out here; they only serve to fill the URL.
                a_dtv_camposIntegrar.RowFilter = "id_puntoIntegracion = " + a_dtt_puntosIntegracion.Rows[l_int_contador]["id"].ToString() + " and tipoDato <> 6";
                // Sorting by orden fixes the column order of the SELECT and therefore of the data
                // sent.
                a_dtv_camposIntegrar.Sort = "orden ASC";

                DataTable l_dtt_camposIntegracion = a_dtv_camposIntegrar.ToTable();
                DataRow l_dtr_puntoIntegracion = a_dtt_puntosIntegracion.Rows[l_int_contador];

                if (l_dtt_camposIntegracion.Rows.Count > 0 && !f_bol_isNullOrEmptyOrWhiteSpace(l_dtr_puntoIntegracion["tablaLocal"].ToString()))
                {
                    string l_str_columnas = f_str_obtenerColumnas(l_dtt_camposIntegracion);
                    l_dtt_datos = f_dtt_consultarDatos(l_dtr_puntoIntegracion["tablaLocal"].ToString().Trim(), l_str_columnas, l_dtt_camposIntegracion);
                    // DataSet table names must be unique, so two points sharing a puntoIntegracion
                    // name make Tables.Add throw.
                    l_dtt_datos.TableName = l_dtr_puntoIntegracion["puntoIntegracion"].ToString();
                    l_dtt_datos.ExtendedProperties.Add("tablaSamm", l_dtr_puntoIntegracion["tablaLocal"].ToString().Trim ());

                    a_dts_puntosIntegracion.Tables.Add(l_dtt_datos.Copy());
                }

                l_int_contador++;

            } while (l_int_contador < a_dtt_puntosIntegracion.Rows.Count);
        }

        /// <summary>
        /// Reads the object's rows from p_str_tabla by a key column. The key is the campoLocal of
        /// the first field flagged esLlave = 1, or id when no field is flagged. Dots in the table
        /// name become underscores, so inv.bodega is queried as inv_bodega. For object 42 keyed on
        /// codigo, the filter reads [codigo] = '42'.
        /// </summary>
        private DataTable f_dtt_consultarDatos (string p_str_tabla, string p_str_columnas, DataTable p_dtt_camposIntegrar)
        {
            string l_str_campoLlave;

            if (p_dtt_camposIntegrar.Select("esLlave = 1").Length == 0)
            {
                l_str_campoLlave = "id";
            }
            else
            {
                l_str_campoLlave = p_dtt_camposIntegrar.Select("esLlave = 1")[0]["campoLocal"].ToString();
            }

            return a_consultaBD.f_dtt_datosXtabla(p_str_tabla.Replace ('.', '_'), string.Format ("[{0}] = '{1}'", l_str_campoLlave, m_int_idObjetoSAMM), p_str_columnas, m_str_eid);
        }

        /// <summary>
        /// True for null, empty or whitespace-only text.
        /// </summary>
        private bool f_bol_isNullOrEmptyOrWhiteSpace (string p_str_valor)
        {
            return String.IsNullOrEmpty(p_str_valor) || String.IsNullOrWhiteSpace(p_str_valor);
        }

        /// <summary>
        /// Fills {name} placeholders in the URL from the root point's URL fields (tipoDato 6).
        /// Those fields are read like data fields, from the first detected point's tablaLocal, or
        /// from gen_config when that is blank. Only the first returned row is used. With no URL
        /// fields or no row, the URL comes back unchanged. For example, pedido/{codigo} with column
        /// codigo holding A17 becomes pedido/A17.
        /// </summary>
        private string f_str_obtenerURLConsumir (string p_str_urlConsumir)
        {
            // Replaces the filter that f_extraerDatos set, so this must run after extraction.
            a_dtv_camposIntegrar.RowFilter = string.Format ("id_puntoIntegracion = {0} and tipoDato = 6", m_int_idPuntoIntegracion);

            if (a_dtv_camposIntegrar.ToTable().Rows.Count == 0)
            {
                return p_str_urlConsumir;
            }

            string l_str_columnas = f_str_obtenerColumnas (a_dtv_camposIntegrar.ToTable());
            string l_str_tabla = a_dtt_puntosIntegracion.Rows[0]["tablaLocal"].ToString().Trim ();

            if (f_bol_isNullOrEmptyOrWhiteSpace(l_str_tabla))
            {
                l_str_tabla = "gen_config";
            }

            DataTable l_dtt_datosConsumirURL = f_dtt_consultarDatos (l_str_tabla, l_str_columnas, a_dtv_camposIntegrar.ToTable ());

            if (l_dtt_datosConsumirURL.Rows.Count ==  0)
            {
                return p_str_urlConsumir;
            }

            foreach (DataColumn l_dtc_column in l_dtt_datosConsumirURL.Columns)
            {
                p_str_urlConsumir = p_str_urlConsumir.Replace ("{" + l_dtc_column.ColumnName + "}", l_dtt_datosConsumirURL.Rows[0][l_dtc_column.ColumnName].ToString ());
            }

            return p_str_urlConsumir;
        }

        /// <summary>
        /// Builds the SELECT column list, with each field aliased to its campoIntegracion. A plain
        /// campoLocal becomes [campo] as [alias]. A campoLocal with slashes concatenates its parts
        /// as varchar(100); for example, nombre/apellido with alias cliente gives
        /// (convert(varchar(100),nombre)+convert(varchar(100),apellido)) as [cliente]. With a
        /// campoEnlace, each part becomes a subquery on tablaAuxiliar where id equals the
        /// campoEnlace column, except tipoDato 5, which reads campoLocal directly.
        /// </summary>
        private string f_str_obtenerColumnas (DataTable p_dtt_camposIntegracion)
        {
            string l_str_columnas = "";

            foreach (DataRow l_dtr_campoIntegracion in p_dtt_camposIntegracion.Rows)
            {
                if (!f_bol_isNullOrEmptyOrWhiteSpace(l_dtr_campoIntegracion["campoLocal"].ToString()))
                {
                    if (f_bol_isNullOrEmptyOrWhiteSpace(l_dtr_campoIntegracion["campoEnlace"].ToString()))
                    {
                        if (l_dtr_campoIntegracion["campoLocal"].ToString().Split('/').Length > 1)
                        {
                            l_str_columnas += "(";

                            foreach (string l_str_campo in l_dtr_campoIntegracion["campoLocal"].ToString().Split('/'))
                            {
                                l_str_columnas += "convert(varchar(100)," + l_str_campo + ")+";
                            }

                            // Drops the trailing + left by the loop before closing the parenthesis
                            // and adding the alias.
                            l_str_columnas = l_str_columnas.Substring(0, l_str_columnas.Length - 1) + ") as [" + l_dtr_campoIntegracion["campoIntegracion"].ToString() + "],";
                        }
                        else
                        {
                            l_str_columnas += "[" + l_dtr_campoIntegracion["campoLocal"].ToString() + "" + "] as [" + l_dtr_campoIntegracion["campoIntegracion"].ToString() + "],";
                        }
                    }
                    else
                    {
                        // tipoDato must parse as an integer here; a non-numeric value throws.
                        if (int.Parse(l_dtr_campoIntegracion["tipoDato"].ToString()) == 5)
                        {
                            l_str_columnas += "[" + l_dtr_campoIntegracion["campoLocal"].ToString() + "" + "] as [" + l_dtr_campoIntegracion["campoIntegracion"].ToString() + "],";
                        }
                        else
                        {
                            if (l_dtr_campoIntegracion["campoLocal"].ToString().Split('/').Length > 1)
                            {
                                l_str_columnas += "(";

                                foreach (string l_str_campo in l_dtr_campoIntegracion["campoLocal"].ToString().Split('/'))
                                {
                                    l_str_columnas += "convert(varchar(100),(select " + l_str_campo + " from " + l_dtr_campoIntegracion["tablaAuxiliar"].ToString() + " where id=" + l_dtr_campoIntegracion["campoEnlace"].ToString() + "))+";
                                }

                                l_str_columnas = l_str_columnas.Substring (0, l_str_columnas.Length - 1) + ") as [" + l_dtr_campoIntegracion["campoIntegracion"].ToString() + "],";
                            }
                            else
                            {
                                l_str_columnas += "(select " + l_dtr_campoIntegracion["campoLocal"].ToString() + " from " + l_dtr_campoIntegracion["tablaAuxiliar"].ToString() + " where id=" + l_dtr_campoIntegracion["campoEnlace"].ToString() + ") as [" + l_dtr_campoIntegracion["campoIntegracion"].ToString() + "],";
                            }

                        }                      
                    }
                }
                else
                {
                    // With no campoLocal, a non-blank valorXDefecto becomes a quoted literal
                    // column; a field with neither value adds nothing.
                    if (!f_bol_isNullOrEmptyOrWhiteSpace(l_dtr_campoIntegracion["valorXDefecto"].ToString()))
                    {
                        // The default passes through MiscelaneaBD.f_str_AsegurarSQL before it is
                        // placed between single quotes.
                        l_str_columnas += "'" + MiscelaneaBD.f_str_AsegurarSQL(l_dtr_campoIntegracion["valorXDefecto"].ToString(), false) + "' as [" + l_dtr_campoIntegracion["campoIntegracion"].ToString() + "],";
                    }
                }
            }

            // Removes the final comma; the result is an empty string when no field produced a
            // column.
            if (!String.IsNullOrEmpty(l_str_columnas))
            {
                l_str_columnas = l_str_columnas.Substring(0, l_str_columnas.Length - 1);
            }

            return l_str_columnas;
        }

        /// <summary>
        /// Loads the integration system of the requested point and builds the handler for its code.
        /// Codes are compared in lower case, and unknown codes fall back to Generico. The handler
        /// sends the extracted DataSet and then processes the response, in that order, because
        /// response handling reads what the send stored. A missing system record (id 0 or less)
        /// throws.
        /// </summary>
        private void f_enviarDatos (string p_str_urlConsumir, string p_str_metodo)
        {
            syn_sistemaIntegrar l_obj_sistemaIntegrar = new syn_sistemaIntegrar (int.Parse (a_dtt_puntosIntegracion.Select("id=" + m_int_idPuntoIntegracion.ToString ())[0]["id_sistemaIntegrar"].ToString ()), m_int_idUsuario);
            
            if (l_obj_sistemaIntegrar.a_int_id > 0)
            {
                SistemaIntegrar l_obj_sisIntegrar;

                switch (l_obj_sistemaIntegrar.a_str_sistemaIntegrar_codigo.ToLower())
                {
                    case "asistenciawelvelio_claro":
                        // These two handlers take the system's user and password directly instead
                        // of the syn_sistemaIntegrar record and the method.
                        l_obj_sisIntegrar = new AsistenciaWelvelio_Claro (m_int_idUsuario, m_str_eid, m_str_uid, l_obj_sistemaIntegrar.a_str_usuario, l_obj_sistemaIntegrar.a_str_clave, p_str_urlConsumir, m_int_idObjetoSAMM);
                        break;
                    case "asistenciawelvelio_selviro":
                        l_obj_sisIntegrar = new AsistenciaWelvelio_SELVIRO (m_int_idUsuario, m_str_eid, m_str_uid, l_obj_sistemaIntegrar.a_str_usuario, l_obj_sistemaIntegrar.a_str_clave, p_str_urlConsumir, m_int_idObjetoSAMM);
                        break;
                    case "asistenciawelvelio_click":
                        l_obj_sisIntegrar = new AsistenciaWelvelio_Click (l_obj_sistemaIntegrar, m_int_idUsuario, m_str_eid, m_str_uid, p_str_urlConsumir, m_int_idObjetoSAMM, p_str_metodo);
                        break;
                    case "taltavel":
                        l_obj_sisIntegrar = new TALTAVEL(l_obj_sistemaIntegrar, m_int_idUsuario, m_str_eid, m_str_uid, p_str_urlConsumir, m_int_idObjetoSAMM, p_str_metodo);
                        break;
                    case "dynamics":
                        // Dynamics, Ciber and Generico also receive the point id.
                        l_obj_sisIntegrar = new Dynamics (l_obj_sistemaIntegrar, m_int_idUsuario, m_str_eid, m_str_uid, p_str_urlConsumir, m_int_idObjetoSAMM, p_str_metodo, m_int_idPuntoIntegracion);
                        break;
                    case "ciber":
                        l_obj_sisIntegrar = new Ciber(l_obj_sistemaIntegrar, m_int_idUsuario, m_str_eid, m_str_uid, p_str_urlConsumir, m_int_idObjetoSAMM, p_str_metodo, m_int_idPuntoIntegracion);
                        break;
                    case "netsuite":
                        l_obj_sisIntegrar = new Netsuite (l_obj_sistemaIntegrar, m_int_idUsuario, m_str_eid, m_str_uid, p_str_urlConsumir, m_int_idObjetoSAMM, p_str_metodo);
                        break;
                    default:
                        l_obj_sisIntegrar = new Generico (l_obj_sistemaIntegrar, m_int_idUsuario, m_str_eid, m_str_uid, p_str_urlConsumir, m_int_idObjetoSAMM, p_str_metodo, m_int_idPuntoIntegracion);
                        break;
                }

                l_obj_sisIntegrar.f_enviarInformacion(a_dts_puntosIntegracion);
                l_obj_sisIntegrar.f_manejarRespuesta(m_int_idPuntoIntegracion);
            }
            else
            {
                throw new ApplicationException("error|No existe el sistemaIntegracion para el punto integracion : " + m_int_idPuntoIntegracion.ToString ());
            }
        }
    }
}
