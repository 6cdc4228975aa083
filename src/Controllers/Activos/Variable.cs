/*
 * Reads the recorded values of one attribute, m_int_idAtributo, for one piece of equipment from
 * equ_equipoAtributo, and lists the attributes flagged as variables from cat_atributo. The value
 * queries build a condition text, request id, fecha_ff as fecha and equipoAtributo as valor
 * ordered by fecha_ff, and turn the returned DataTable into a JSON array whose text the explicit
 * IVariable methods return.
 */
using samm_datos = capadatos.samm_datos;
using Newtonsoft.Json.Linq;
using System;
using System.Web;

namespace Controllers.Activos
{
    public class Variable : IVariable
    {
        #region MiembrosPrivados

        #region Propiedades

        public int m_int_idUsuario { get; set; }
        public int m_int_idAtributo { get; set; }
        public string m_str_eid { get; set; }
        public string m_str_uid { get; set; }

        #endregion

        #region Metodos
        #endregion

        #endregion

        #region MiembrosPublicos

        #region Constructor
        /// <summary>
        /// Without an attribute id, m_int_idAtributo is -1, so value queries filter on
        /// id_atributo=-1; f_str_listarVariables does not use it.
        /// </summary>
        public Variable(Int32 p_int_idUsuario, String p_str_eid, String p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_int_idAtributo = -1;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        public Variable(Int32 p_int_idUsuario, String p_str_eid, String p_str_uid, Int32 p_int_idAtributo)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_int_idAtributo = p_int_idAtributo;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }
        #endregion
        #region Metodos

        /// <summary>
        /// Both bounds are formatted as yyyyMMdd HH:mm:ss and matched with between, which includes
        /// rows stamped exactly at either end; Json.NET turns each row into an object keyed by
        /// column name.
        /// </summary>
        private JArray f_jar_consultarVariables(Int32 p_int_idEquipo, DateTime p_dat_fechaInicio, DateTime p_dat_fechaFin)
        {
            string str_condicion;
            str_condicion = "id_equipo=" + p_int_idEquipo.ToString() + " and id_atributo=" + m_int_idAtributo.ToString() +
                    " and fecha_ff between '" + p_dat_fechaInicio.ToString("yyyyMMdd HH:mm:ss") + "' and '" + p_dat_fechaFin.ToString("yyyyMMdd HH:mm:ss") + "'";
            return JArray.FromObject(samm_datos.equ_equipoAtributo.f_dttequ_equipoAtributos(str_condicion, "fecha_ff", "id,fecha_ff fecha, equipoAtributo valor", "01"));
        }

        /// <summary>
        /// Keeps only rows whose id exceeds p_idPiso, so passing the last id already seen yields
        /// only later rows; for 500 the condition ends in id&gt;500.
        /// </summary>
        private JArray f_jar_consultarVariablesXidPiso(Int32 p_int_idEquipo, int p_idPiso)
        {
            string str_condicion;
            str_condicion = "id_equipo=" + p_int_idEquipo.ToString() + " and id_atributo=" + m_int_idAtributo.ToString() +
                    " and id>" + p_idPiso.ToString();
            return JArray.FromObject(samm_datos.equ_equipoAtributo.f_dttequ_equipoAtributos(str_condicion, "fecha_ff", "id,fecha_ff fecha, equipoAtributo valor", "01"));
        }

        /// <summary>
        /// Default window: the seven days up to now, both ends read from the clock at call time.
        /// </summary>
        private JArray f_jar_consultarVariables(Int32 p_int_idEquipo)
        {
            return this.f_jar_consultarVariables(p_int_idEquipo, DateTime.Now.AddDays(-7), DateTime.Now);
        }

        string IVariable.f_str_consultarVariables(int p_int_idEquipo, DateTime p_dat_fechaInicial, DateTime p_dat_fechaFinal)
        {
            return this.f_jar_consultarVariables(p_int_idEquipo, p_dat_fechaInicial, p_dat_fechaFinal).ToString();
        }

        string IVariable.f_str_consultarVariables(int p_int_idEquipo)
        {
            return this.f_jar_consultarVariables(p_int_idEquipo).ToString();
        }

        string IVariable.f_str_consultarVariables(int p_int_idEquipo, int p_int_idUltimo)
        {
            return this.f_jar_consultarVariablesXidPiso(p_int_idEquipo, p_int_idUltimo).ToString();
        }

        /// <summary>
        /// Lists every attribute with esVariable=1 as id, atributo, gen_unidad_unidad and
        /// atributo_codigo.
        /// </summary>
        string IVariable.f_str_listarVariables()
        {
            return JArray.FromObject(samm_datos.cat_atributo.f_dttcat_atributos("esVariable=1", "", "id,atributo,gen_unidad_unidad,atributo_codigo", "01")).ToString();
        }

        #endregion

        #endregion
    }
}
