namespace samcore
{
    public static class MiscelaneaBD
    {
        /// <summary>Escapes a value for a SQL string literal: quotes doubled, backslashes escaped; with
        /// p_bol_comodines also the LIKE wildcards.</summary>
        public static string f_str_AsegurarSQL(string p_str_valor, bool p_bol_comodines)
        {
            if (p_str_valor == null)
                return "";
            string valor = p_str_valor.Replace("\\", "\\\\").Replace("'", "''");
            return p_bol_comodines ? valor.Replace("%", "\\%").Replace("_", "\\_") : valor;
        }
    }
}
