using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace samcore
{
    /// <summary>A table as a JSON object: { "TableName": [ {column: value, ...}, ... ] } ("Table" when it has no name).</summary>
    public class Serializar
    {
        public string Serialize(DataTable p_dtt_tabla)
        {
            var objeto = new JObject { { string.IsNullOrEmpty(p_dtt_tabla.TableName) ? "Table" : p_dtt_tabla.TableName, JArray.Parse(JsonConvert.SerializeObject(p_dtt_tabla)) } };
            return objeto.ToString(Formatting.None);
        }
    }
}
