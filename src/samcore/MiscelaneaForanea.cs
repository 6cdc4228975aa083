// The generic lookup list of a table (its id and its name column), as a foreign-key field's choices.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    public partial class Miscelanea
    {
        protected int m_int_idUsuario;
        protected string m_str_eid = "01";
        protected string m_str_uid = "";

        public Miscelanea() { }

        public Miscelanea(int p_int_idUsuario, string p_str_eid, string p_str_uid)
        {
            m_int_idUsuario = p_int_idUsuario;
            m_str_eid = p_str_eid;
            m_str_uid = p_str_uid;
        }

        /// <summary>
        /// [{id, &lt;nombre&gt;}] of the rows of tabla that pass filtro, sorted by name. tabla is a table's name or its
        /// name without the module prefix ("sucursal" for ter_sucursal); the name column is the one named so.
        /// </summary>
        public JArray f_jar_listarForanea(string p_str_tabla, string p_str_filtro)
        {
            return new JArray(f_lst_filasForanea(p_str_tabla, p_str_filtro, '\0'));
        }

        /// <summary>
        /// The same list as a tree when the table points to itself (id_&lt;nombre&gt;, as gen_familia.id_familia): each
        /// row follows its parent, its name prefixed by the indenter once per level.
        /// </summary>
        public JArray f_jar_listarForanea(string p_str_tabla, string p_str_filtro, char p_chr_indentador)
        {
            return new JArray(f_lst_filasForanea(p_str_tabla, p_str_filtro, p_chr_indentador));
        }

        private static List<JObject> f_lst_filasForanea(string p_str_tabla, string p_str_filtro, char p_chr_indentador)
        {
            string tabla = p_str_tabla;
            if (tablas.f_lst_columnas(tabla).Count == 0)
            {
                DataTable encontradas = tablas.f_dtt_ejecutarParametros("select table_name from information_schema.tables where table_schema = database() "
                    + "and table_type = 'BASE TABLE' and table_name like @p0 order by table_name", "%\\_" + p_str_tabla);
                if (encontradas.Rows.Count == 0)
                    throw new ApplicationException("error|No existe la tabla " + p_str_tabla);
                tabla = encontradas.Rows[0][0].ToString();
            }
            List<string> columnas = tablas.f_lst_columnas(tabla);
            string nombre = tabla.Substring(tabla.IndexOf('_') + 1);
            string texto = columnas.FirstOrDefault(c => c.Equals(nombre, StringComparison.OrdinalIgnoreCase));
            if (texto == null)
                throw new ApplicationException("error|La tabla " + tabla + " no tiene la columna " + nombre);
            string padre = p_chr_indentador == '\0' ? null : columnas.FirstOrDefault(c => c.Equals("id_" + nombre, StringComparison.OrdinalIgnoreCase));

            DataTable filas = tablas.f_dtt_consultar(tabla, p_str_filtro, "[" + texto + "]", "id, [" + texto + "]" + (padre == null ? "" : ", [" + padre + "]"));
            var lista = new List<JObject>();
            if (padre == null)
            {
                foreach (DataRow fila in filas.Rows)
                    lista.Add(new JObject { { "id", Convert.ToInt32(fila["id"]) }, { texto, fila[texto].ToString() } });
                return lista;
            }

            // each row under its parent; rows whose parent is not listed start a branch
            var ids = new HashSet<int>(filas.Rows.Cast<DataRow>().Select(f => Convert.ToInt32(f["id"])));
            Func<DataRow, int> idPadre = f => f[padre] == DBNull.Value ? 0 : Convert.ToInt32(f[padre]);
            var hijos = filas.Rows.Cast<DataRow>().ToLookup(f => ids.Contains(idPadre(f)) && idPadre(f) != Convert.ToInt32(f["id"]) ? idPadre(f) : 0);
            var vistos = new HashSet<int>();
            Action<int, int> agregar = null;
            agregar = (id, nivel) =>
            {
                foreach (DataRow fila in hijos[id])
                {
                    int idFila = Convert.ToInt32(fila["id"]);
                    if (!vistos.Add(idFila))
                        continue;
                    lista.Add(new JObject { { "id", idFila }, { texto, new string(p_chr_indentador, nivel) + fila[texto] } });
                    agregar(idFila, nivel + 1);
                }
            };
            agregar(0, 0);
            return lista;
        }
    }
}
