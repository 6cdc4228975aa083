/*
 * Runs the office lookups behind the client endpoints. Both call stored procedures through the
 * data layer and turn the results into JSON text. The list lookup flattens every value to a string
 * under an oficinas array, while the single-office lookup serializes a whole data set with named
 * tables.
 */
using capadatos;
using Controllers.Seguridad;
using Newtonsoft.Json.Linq;
using samcore;
using System;
using System.Data;
using System.Web;
using System.Web.Http;

namespace Controllers.Servicios.Clientes.GestionOnLine
{
    /// <summary>
    /// Servicios digitales a través de la Gestión On Line por parte de los clientes.
    /// </summary>
    public class GestionOnLine : IGestionOnLine
    {
        #region Atributos
        private Controllers.Miscelanea.IMiscelaneaWS m_miscelanea;
        public int m_int_idUsuario { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }
        #endregion Atributos

        /// <summary>
        /// Stores the identity of the calling user as resolved by the controller.
        /// </summary>
        public GestionOnLine(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            this.m_int_idUsuario = p_int_idUsuario;
            this.m_str_eid = p_str_eid;
            this.m_str_uid = p_str_uid;
        }

        /// <summary>
        /// Each row becomes an object mapping column name to string value, and all rows are
        /// collected under an oficinas array. A null table or one with no rows gives an empty
        /// string.
        /// </summary>
        public string f_str_consultarOficinas(string p_str_nit)
        {
            string json = "";

            // The nit is embedded in the exec text with its quotes doubled; a null nit yields an
            // empty quoted value.
            DataTable dtResultado = capadatos.samm_datos.tablas.f_dtt_ejecutarcomando("exec cus_oficinas @p_nit='" + p_str_nit?.Replace("'", "''") + "'");
            
            if (dtResultado != null && dtResultado.Rows.Count > 0)
            {
                var arrayRegistros = new JArray();
                var jsonRegistro = new JObject();

                foreach (DataRow registro in dtResultado.Rows)
                {
                    jsonRegistro = new JObject();
                    foreach (DataColumn columna in dtResultado.Columns)
                    {
                        jsonRegistro.Add(columna.ColumnName, registro[columna.ColumnName].ToString());
                    }

                    arrayRegistros.Add(jsonRegistro);
                }

                jsonRegistro = new JObject();
                jsonRegistro.Add("oficinas", arrayRegistros);

                json = jsonRegistro.ToString();
            }

            return json;
        }

        /// <summary>
        /// Names the result sets by position: datosGenerales, datosAtributos, serviciosPrestados,
        /// visitasPreventivas, componentes. Sets beyond the fifth keep their default names.
        /// </summary>
        public string f_str_consultarOficina(string nit_tercero, string cod_oficina)
        {
            DataSet dtrResultado = capadatos.samm_datos.tablas.f_dts_ejecutarDataSet("cus_oficina", new string[] { "@p_nit", "@p_cod" }, new string[] { nit_tercero, cod_oficina });
            if (dtrResultado.Tables.Count > 0)
                dtrResultado.Tables[0].TableName = "datosGenerales";
            if (dtrResultado.Tables.Count > 1)
                dtrResultado.Tables[1].TableName = "datosAtributos";
            if (dtrResultado.Tables.Count > 2)
                dtrResultado.Tables[2].TableName = "serviciosPrestados";
            if (dtrResultado.Tables.Count > 3)
                dtrResultado.Tables[3].TableName = "visitasPreventivas";
            if (dtrResultado.Tables.Count > 4)
                dtrResultado.Tables[4].TableName = "componentes";
            // Json.NET writes the data set as an object keyed by those table names, so a set the
            // procedure does not return is simply absent.
            return JToken.FromObject(dtrResultado).ToString();
        }
    }
}
