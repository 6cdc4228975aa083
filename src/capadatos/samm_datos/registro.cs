// The common part of the generated table classes of samm_datos: a row of one table, loaded by id or new, with
// f_strInsertar, f_strActualizar and f_strActivar returning "" when they worked, or the error text.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace capadatos.samm_datos
{
    /// <summary>
    /// Holds one row as a column-to-value map plus the set of columns assigned since loading; typed
    /// subclasses read and write through them, and the f_str methods turn them into parameterized
    /// SQL.
    /// </summary>
    public abstract class registro
    {
        /// <summary>
        /// Table name used in every statement built here and in the column lookup.
        /// </summary>
        private readonly string m_str_tabla;
        /// <summary>
        /// Column names match ignoring case, so "Direccion" and "direccion" are one entry; loaded
        /// database nulls are kept as DBNull.
        /// </summary>
        private readonly Dictionary<string, object> m_dic_valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Columns set through s_asignar: inserts write these, and updates write and then drop
        /// them, so loaded values that were never set are never written back.
        /// </summary>
        private readonly HashSet<string> m_hst_cambios = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Stamped as id_usuario_creo on insert and as id_usuario_modifico on update where the
        /// table has those columns.
        /// </summary>
        protected int m_int_idUsuario;

        /// <summary>A new row.</summary>
        protected registro(string p_str_tabla, int p_int_idUsuario)
        {
            m_str_tabla = p_str_tabla;
            m_int_idUsuario = p_int_idUsuario;
        }

        /// <summary>The row of that id (no values when there is none).</summary>
        protected registro(string p_str_tabla, int p_int_id, int p_int_idUsuario) : this(p_str_tabla, p_int_idUsuario)
        {
            // Every column of the first row is copied without being marked as changed; with no row
            // the map stays empty, so a_int_id reads 0.
            DataTable fila = tablas.f_dtt_ejecutarParametros("select * from " + p_str_tabla + " where id = @p0", p_int_id);
            if (fila.Rows.Count > 0)
                foreach (DataColumn columna in fila.Columns)
                    m_dic_valores[columna.ColumnName] = fila.Rows[0][columna];
        }

        /// <summary>
        /// Reads 0 before loading or inserting; f_strInsertar stores the new id here without
        /// marking it changed.
        /// </summary>
        public int a_int_id { get { return f_int_valor("id"); } set { s_asignar("id", value); } }
        public bool a_bol_active { get { return f_bol_valor("active"); } set { s_asignar("active", value); } }

        /// <summary>
        /// A missing column and a database null both give null, which the typed readers turn into
        /// their defaults.
        /// </summary>
        protected object f_obj_valor(string p_str_columna)
        {
            object valor;
            return m_dic_valores.TryGetValue(p_str_columna, out valor) && valor != DBNull.Value ? valor : null;
        }

        /// <summary>
        /// The defaults are null text, 0 for numbers, false and DateTime.MinValue; a stored value
        /// that does not convert, such as non-numeric text read as int, throws.
        /// </summary>
        protected string f_str_valor(string c) { object v = f_obj_valor(c); return v == null ? null : Convert.ToString(v); }
        protected int f_int_valor(string c) { object v = f_obj_valor(c); return v == null ? 0 : Convert.ToInt32(v); }
        protected double f_dbl_valor(string c) { object v = f_obj_valor(c); return v == null ? 0 : Convert.ToDouble(v); }
        protected decimal f_dec_valor(string c) { object v = f_obj_valor(c); return v == null ? 0 : Convert.ToDecimal(v); }
        protected bool f_bol_valor(string c) { object v = f_obj_valor(c); return v != null && Convert.ToBoolean(v); }
        protected DateTime f_dat_valor(string c) { object v = f_obj_valor(c); return v == null ? DateTime.MinValue : Convert.ToDateTime(v); }

        /// <summary>Sets a column by its name (the services that copy the JSON fields that name columns).</summary>
        public void s_asignarCampo(string p_str_columna, object p_obj_valor) { s_asignar(p_str_columna, p_obj_valor); }

        /// <summary>
        /// Any column name is accepted, even one the table lacks, which then fails only when
        /// written.
        /// </summary>
        protected void s_asignar(string p_str_columna, object p_obj_valor)
        {
            // dates (columns _fh/_ff) sent as text day first (dd/MM/yyyy), as the database of the callers read them
            DateTime fecha;
            // Only text values for columns ending in _fh or _ff (case-sensitive) are tried;
            // day-first text, with or without time, becomes a DateTime, and any other text is
            // stored unchanged.
            if (p_obj_valor is string && (p_str_columna.EndsWith("_fh") || p_str_columna.EndsWith("_ff")) && DateTime.TryParseExact((string)p_obj_valor,
                new[] { "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out fecha))
                p_obj_valor = fecha;
            // A null value is stored and marked changed as well.
            m_dic_valores[p_str_columna] = p_obj_valor;
            m_hst_cambios.Add(p_str_columna);
        }

        /// <summary>Inserts the values set, stamping uid, eid and the user that creates it; sets a_int_id. The values stay set,
        /// so inserting the same object again writes another row with them.</summary>
        public virtual string f_strInsertar(string uid, string eid)
        {
            // Any exception is returned as its message instead of being thrown.
            try
            {
                // The table's columns decide only which stamps apply; set values are not checked
                // against them.
                List<string> columnas = tablas.f_lst_columnas(m_str_tabla);
                // id is never inserted, and only columns set since loading are sent.
                var valores = m_hst_cambios.Where(c => !c.Equals("id", StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(c => c, c => m_dic_valores[c], StringComparer.OrdinalIgnoreCase);
                // Each stamp applies only when the table has the column and the caller did not set
                // it; an empty eid falls back to "01".
                if (columnas.Contains("uid", StringComparer.OrdinalIgnoreCase) && !valores.ContainsKey("uid")) valores["uid"] = uid;
                if (columnas.Contains("eid", StringComparer.OrdinalIgnoreCase) && !valores.ContainsKey("eid")) valores["eid"] = string.IsNullOrEmpty(eid) ? "01" : eid;
                if (columnas.Contains("id_usuario_creo", StringComparer.OrdinalIgnoreCase) && !valores.ContainsKey("id_usuario_creo")) valores["id_usuario_creo"] = m_int_idUsuario;
                var nombres = valores.Keys.ToList();
                // Names and parameters share one order, since values are taken from the same list;
                // for example, {nombre, email} plus a uid stamp give ([nombre], [email], [uid])
                // values (@p0, @p1, @p2).
                string sql = "insert into " + m_str_tabla + " (" + string.Join(", ", nombres.Select(n => "[" + n + "]")) + ") values ("
                    + string.Join(", ", nombres.Select((n, i) => "@p" + i)) + ")";
                long id = tablas.f_lng_ejecutarNoConsulta(sql, nombres.Select(n => valores[n]).ToArray());
                // The returned number is taken as the new id.
                m_dic_valores["id"] = (int)id;
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Writes the values set since loading, except active (f_strActivar writes that).</summary>
        public virtual string f_strActualizar()
        {
            try
            {
                // id and active are never updated here; active is written only through
                // f_strActivar.
                var nombres = m_hst_cambios.Where(c => !c.Equals("id", StringComparison.OrdinalIgnoreCase) && !c.Equals("active", StringComparison.OrdinalIgnoreCase)).ToList();
                // The stamp is added whenever the table has id_usuario_modifico, so such tables
                // get an update even when nothing else changed.
                if (tablas.f_lst_columnas(m_str_tabla).Contains("id_usuario_modifico", StringComparer.OrdinalIgnoreCase) && !nombres.Contains("id_usuario_modifico"))
                {
                    m_dic_valores["id_usuario_modifico"] = m_int_idUsuario;
                    nombres.Add("id_usuario_modifico");
                }
                // With nothing to write, it returns success without running a query.
                if (nombres.Count == 0)
                    return "";
                // The id parameter comes last: [nombre, id_usuario_modifico] give set [nombre] =
                // @p0, [id_usuario_modifico] = @p1 where id = @p2.
                string sql = "update " + m_str_tabla + " set " + string.Join(", ", nombres.Select((n, i) => "[" + n + "] = @p" + i))
                    + " where id = @p" + nombres.Count;
                // An object never loaded or inserted targets id 0.
                tablas.f_lng_ejecutarNoConsulta(sql, nombres.Select(n => m_dic_valores[n]).Concat(new object[] { a_int_id }).ToArray());
                // Columns are cleared only after success, so a failed update leaves them pending
                // for the next call.
                foreach (string n in nombres)
                    m_hst_cambios.Remove(n);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Writes a_bol_active.</summary>
        public virtual string f_strActivar()
        {
            try
            {
                // Writes active for the row of a_int_id, whether or not it was set.
                tablas.f_lng_ejecutarNoConsulta("update " + m_str_tabla + " set active = @p0 where id = @p1", a_bol_active, a_int_id);
                // Drops active from the pending set, so a later insert of this object leaves it
                // out.
                m_hst_cambios.Remove("active");
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
