namespace Controllers.Utilitario
{
    /// <summary>A resource text as the recursos reply lists it: its key and its value (the JSON keys are these names).</summary>
    public class l<T1, T2>
    {
        public T1 m_str_key { get; }
        public T2 m_str_valor { get; }

        public l(T1 m_str_key, T2 m_str_valor)
        {
            this.m_str_key = m_str_key;
            this.m_str_valor = m_str_valor;
        }
    }
}
