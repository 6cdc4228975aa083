// Runs SQL against the MariaDB database of the connection string "samm". Each connection sets
// sql_mode='MSSQL' so the given SQL's [bracket] names work. The given SQL text runs as it stands, except for
// the few SQL-Server-only forms that MariaDB has no syntax for, which f_str_adaptarSQL alone rewrites:
// "select top n ..." (to LIMIT n), "exec/execute proc @p=v, ..." and a bare "proc args" (to CALL proc(v, ...)),
// CONVERT(type, value[, style]) (to CAST(value AS type)), the unseparated date literal 'yyyyMMdd HH:mm:ss'
// (to 'yyyy-MM-dd HH:mm:ss'), a "+" after a CONVERT to varchar (string concatenation there, to ||),
// DATEADD(part, n, date) / DATEDIFF(part, a, b) (to TIMESTAMPADD / TIMESTAMPDIFF, the date 0 being 1900-01-01 as in
// SQL Server), and the schema prefix dbo. / [dbo]. (dropped).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace capadatos.samm_datos
{
    public static class tablas
    {
        private static readonly Dictionary<string, List<string>> m_dic_columnas = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public static MySqlConnection f_con_abrir()
        {
            var conexion = new MySqlConnection(ConfigurationManager.ConnectionStrings["samm"].ConnectionString);
            conexion.Open();
            using (var modo = new MySqlCommand("SET sql_mode='MSSQL'", conexion))
                modo.ExecuteNonQuery();
            return conexion;
        }

        /// <summary>Runs a given SQL text and returns its first result.</summary>
        public static DataTable f_dtt_ejecutarcomando(string p_str_sql)
        {
            return f_dtt_ejecutarParametros(f_str_adaptarSQL(p_str_sql));
        }

        /// <summary>Runs a stored procedure with named parameters and returns every result it gives.</summary>
        public static DataSet f_dts_ejecutarDataSet(string p_str_procedimiento, string[] p_arr_parametros, string[] p_arr_valores)
        {
            using (var conexion = f_con_abrir())
            using (var comando = new MySqlCommand(p_str_procedimiento, conexion) { CommandType = CommandType.StoredProcedure })
            {
                for (int i = 0; i < p_arr_parametros.Length; i++)
                    comando.Parameters.AddWithValue(p_arr_parametros[i].TrimStart('@'), p_arr_valores[i]);
                var datos = new DataSet();
                new MySqlDataAdapter(comando).Fill(datos);
                return datos;
            }
        }

        /// <summary>Runs new SQL whose values go as parameters @p0, @p1, ...</summary>
        public static DataTable f_dtt_ejecutarParametros(string p_str_sql, params object[] p_arr_valores)
        {
            using (var conexion = f_con_abrir())
            using (var comando = f_cmd_parametros(p_str_sql, conexion, p_arr_valores))
            {
                // the adapter adds no key from the result's schema, so joined rows that repeat a key all stay
                var tabla = new DataTable();
                new MySqlDataAdapter(comando).Fill(tabla);
                return tabla;
            }
        }

        /// <summary>Runs new SQL whose values go as parameters and returns the id it inserted.</summary>
        public static long f_lng_ejecutarNoConsulta(string p_str_sql, params object[] p_arr_valores)
        {
            using (var conexion = f_con_abrir())
            using (var comando = f_cmd_parametros(p_str_sql, conexion, p_arr_valores))
            {
                comando.ExecuteNonQuery();
                return comando.LastInsertedId;
            }
        }

        /// <summary>The command of new SQL with its values as the parameters @p0, @p1, ... (null as NULL).</summary>
        private static MySqlCommand f_cmd_parametros(string p_str_sql, MySqlConnection p_con_conexion, object[] p_arr_valores)
        {
            var comando = new MySqlCommand(p_str_sql, p_con_conexion);
            for (int i = 0; i < p_arr_valores.Length; i++)
                comando.Parameters.AddWithValue("@p" + i, p_arr_valores[i] ?? DBNull.Value);
            return comando;
        }

        /// <summary>
        /// The generated lookups: columns (which may start with "top n"), the given where and order texts, over the
        /// view view_tabla where it exists, else the table.
        /// </summary>
        public static DataTable f_dtt_consultar(string p_str_tabla, string p_str_where, string p_str_orden, string p_str_columnas)
        {
            string fuente = f_lst_columnas("view_" + p_str_tabla).Count > 0 ? "view_" + p_str_tabla : p_str_tabla;
            string columnas = string.IsNullOrWhiteSpace(p_str_columnas) ? "*" : p_str_columnas;
            string sql = "select " + columnas + " from " + (fuente.Contains(".") ? "[" + fuente + "]" : fuente)
                + (string.IsNullOrWhiteSpace(p_str_where) ? "" : " where " + p_str_where)
                + (string.IsNullOrWhiteSpace(p_str_orden) ? "" : " order by " + p_str_orden);
            DataTable tabla = f_dtt_ejecutarcomando(sql);
            tabla.TableName = p_str_tabla;
            return tabla;
        }

        /// <summary>Updates the row of that id with the given set text; "" when done, else the error.</summary>
        public static string f_str_actualizar(string p_str_tabla, string p_str_set, int p_int_id)
        {
            try
            {
                f_lng_ejecutarNoConsulta("update " + p_str_tabla + " set " + p_str_set + " where id = @p0", p_int_id);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>The columns of a table or view (empty when it does not exist), read once.</summary>
        public static List<string> f_lst_columnas(string p_str_tabla)
        {
            lock (m_dic_columnas)
            {
                List<string> columnas;
                if (!m_dic_columnas.TryGetValue(p_str_tabla, out columnas))
                {
                    columnas = f_dtt_ejecutarParametros("select column_name from information_schema.columns where table_schema = database() and table_name = @p0 order by ordinal_position", p_str_tabla)
                        .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
                    m_dic_columnas[p_str_tabla] = columnas;
                }
                return columnas;
            }
        }

        private static readonly Regex m_rgx_top = new Regex(@"^(\s*select\s+(?:distinct\s+)?)top\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
        private static readonly Regex m_rgx_procedimiento = new Regex(@"^\s*(?:exec(?:ute)?\s+)?([A-Za-z_][\w.]*)(\s+.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex m_rgx_convert = new Regex(@"\bconvert\s*\(\s*([a-z]+(?:\s*\(\s*[\d,\s]+\))?)\s*,\s*((?:[^(),]|\((?:[^()]|\([^()]*\))*\))+?)\s*(?:,\s*\d+\s*)?\)", RegexOptions.IgnoreCase);
        private static readonly Regex m_rgx_fecha = new Regex(@"'(\d{4})(\d{2})(\d{2}) (\d{2}:\d{2}(?::\d{2}(?:\.\d+)?)?)'");
        private static readonly string[] m_arr_sentencias = { "select", "insert", "update", "delete", "with", "call", "set", "create", "drop", "alter", "replace", "show" };

        public static string f_str_adaptarSQL(string p_str_sql)
        {
            string sql = p_str_sql.Trim().TrimEnd(';');
            Match procedimiento = m_rgx_procedimiento.Match(sql);
            if (procedimiento.Success && !m_arr_sentencias.Contains(procedimiento.Groups[1].Value.ToLowerInvariant()))
            {
                var argumentos = f_lst_dividirArgumentos(procedimiento.Groups[2].Value)
                    .Select(a => Regex.Replace(a.Trim(), @"^@\w+\s*=\s*", "").Trim());
                return "call " + procedimiento.Groups[1].Value + "(" + string.Join(", ", argumentos) + ")";
            }
            sql = m_rgx_convert.Replace(sql, m => "cast(" + m.Groups[2].Value + " as " + f_str_tipoCast(m.Groups[1].Value) + ")");
            sql = m_rgx_fecha.Replace(sql, "'$1-$2-$3 $4'");
            sql = f_str_adaptarFechas(Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase));
            sql = Regex.Replace(sql, @"(\bas char(?:\(\d+\))?\))\s*\+", "$1 ||", RegexOptions.IgnoreCase);
            Match top = m_rgx_top.Match(sql);
            if (top.Success)
                sql = top.Groups[1].Value + sql.Substring(top.Length) + " limit " + top.Groups[2].Value;
            return sql;
        }

        private static readonly Regex m_rgx_funcionFecha = new Regex(@"\b(dateadd|datediff)\s*\(\s*(year|quarter|month|week|day|hour|minute|second)\s*,", RegexOptions.IgnoreCase);

        /// <summary>DATEADD(part, n, date) and DATEDIFF(part, a, b) to TIMESTAMPADD / TIMESTAMPDIFF, with the date 0 as '1900-01-01'.</summary>
        private static string f_str_adaptarFechas(string p_str_sql)
        {
            Match m;
            while ((m = m_rgx_funcionFecha.Match(p_str_sql)).Success)
            {
                // the arguments after the part, up to the closing parenthesis of the call
                int nivel = 0, fin = m.Index + m.Length;
                var argumentos = new List<string>();
                var actual = new System.Text.StringBuilder();
                for (; fin < p_str_sql.Length; fin++)
                {
                    char c = p_str_sql[fin];
                    if (c == '(') nivel++;
                    if (c == ')' && nivel-- == 0) break;
                    if (c == ',' && nivel == 0) { argumentos.Add(actual.ToString().Trim()); actual.Clear(); continue; }
                    actual.Append(c);
                }
                argumentos.Add(actual.ToString().Trim());
                bool suma = m.Groups[1].Value.Equals("dateadd", StringComparison.OrdinalIgnoreCase);
                int posicionFecha = suma ? 1 : 0;
                for (int i = posicionFecha; i < argumentos.Count; i++)
                    if (argumentos[i] == "0") argumentos[i] = "'1900-01-01'";
                p_str_sql = p_str_sql.Substring(0, m.Index) + (suma ? "timestampadd(" : "timestampdiff(") + m.Groups[2].Value + ", "
                    + string.Join(", ", argumentos) + ")" + p_str_sql.Substring(Math.Min(fin + 1, p_str_sql.Length));
            }
            return p_str_sql;
        }

        private static string f_str_tipoCast(string p_str_tipo)
        {
            string tipo = p_str_tipo.ToLowerInvariant();
            if (tipo.StartsWith("varchar") || tipo.StartsWith("nvarchar") || tipo.StartsWith("char") || tipo.StartsWith("nchar") || tipo.StartsWith("text"))
            {
                Match largo = Regex.Match(tipo, @"\(\s*(\d+)\s*\)");
                return largo.Success ? "char(" + largo.Groups[1].Value + ")" : "char";
            }
            if (tipo == "int" || tipo == "bigint" || tipo == "smallint" || tipo == "tinyint" || tipo == "bit")
                return "signed";
            if (tipo == "datetime" || tipo == "smalldatetime" || tipo == "datetime2")
                return "datetime";
            if (tipo == "float" || tipo == "real")
                return "double";
            return tipo;
        }

        private static List<string> f_lst_dividirArgumentos(string p_str_argumentos)
        {
            var partes = new List<string>();
            if (string.IsNullOrWhiteSpace(p_str_argumentos))
                return partes;
            var actual = new System.Text.StringBuilder();
            bool enTexto = false;
            foreach (char c in p_str_argumentos)
            {
                if (c == '\'') enTexto = !enTexto;
                if (c == ',' && !enTexto) { partes.Add(actual.ToString()); actual.Clear(); continue; }
                actual.Append(c);
            }
            partes.Add(actual.ToString());
            return partes.Where(p => p.Trim().Length > 0).ToList();
        }
    }
}
