using capadatos.samm_datos;
using Newtonsoft.Json.Linq;

namespace samcore
{
    public partial class Miscelanea
    {
        /// <summary>The fields a client can send for a table: name, type, length and whether it is required.</summary>
        public JArray f_jar_listarCamposXTabla(string p_str_tabla)
        {
            return JArray.FromObject(tablas.f_dtt_ejecutarParametros(
                "select column_name campo, data_type tipo, character_maximum_length longitud, "
                + "case when is_nullable = 'NO' and column_default is null then 1 else 0 end obligatorio "
                + "from information_schema.columns where table_schema = database() and table_name = @p0 "
                + "and column_name not in ('id', 'uid', 'eid', 'active', 'id_usuario_creo', 'id_usuario_modifico') order by ordinal_position", p_str_tabla));
        }
    }
}
