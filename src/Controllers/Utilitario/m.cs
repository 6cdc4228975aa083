namespace Controllers.Utilitario
{
    /// <summary>An attachment as the adjuntos reply lists it (the JSON keys are these names).</summary>
    public class m<T1, T2, T3, T4>
    {
        public T1 Nombre { get; }
        public T2 Url { get; }
        public T3 Descripcion { get; }
        public T4 TipoArchivo { get; }

        public m(T1 Nombre, T2 Url, T3 Descripcion, T4 TipoArchivo)
        {
            this.Nombre = Nombre;
            this.Url = Url;
            this.Descripcion = Descripcion;
            this.TipoArchivo = TipoArchivo;
        }
    }
}
