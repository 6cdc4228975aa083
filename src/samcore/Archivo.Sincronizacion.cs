/*
 * Returns the active gen_archivo rows attached to one object, matched by table name and the
 * object's id.
 */
using System.Data;
using capadatos.samm_datos;

namespace samcore
{
    public partial class Archivo
    {
        public DataTable p_dtt_archivosXTabla(string p_str_tabla, int p_int_idObjeto)
        {
            return tablas.f_dtt_ejecutarParametros("select * from gen_archivo where tabla = @p0 and idObjeto = @p1 and active = 1", p_str_tabla, p_int_idObjeto);
        }
    }
}
