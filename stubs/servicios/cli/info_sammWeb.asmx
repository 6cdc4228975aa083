<%@ WebService Language="C#" Class="info_sammWeb" %>
// Stand-in for the SAMM web site's SOAP service info_sammWeb (the proxy is BRIVINEX/SAMM_info/Reference.cs).
// A plain stand-in for the report renderer: each method reads the document's rows from the database and writes
// them as a one-page PDF of text lines to {ubicacionSitioPrincipal}\archivos\temp\, returning that file's path.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web.Services;
using MySqlConnector;
using Newtonsoft.Json.Linq;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1, Name = "info_sammWebSoap")]
public class info_sammWeb : WebService
{
    [WebMethod]
    public string f_str_pathReporteDocumento(int p_int_id, int p_int_idReporte, string p_str_eid)
    {
        var lineas = new List<string>();
        if (!f_bol_agregarFilas(lineas, "Documento", "select * from doc_documento where id = @p", p_int_id))
            return "error|El documento " + p_int_id + " no existe";
        lineas.InsertRange(0, f_lst_titulo(p_int_idReporte));
        f_bol_agregarFilas(lineas, "Reporte tecnico", "select * from ort_reporteTecnico where id in (select id_reportetecnico from ort_programacion where [id_documento.ot] = @p)", p_int_id);
        return f_str_escribir("reporte_" + p_int_idReporte + "_" + p_int_id, lineas);
    }

    [WebMethod]
    public string f_str_pathReporteGeneral(string p_str_request, int p_int_idUsuario, string p_str_eid)
    {
        JObject request = JObject.Parse(p_str_request);
        int idReporte = 0;
        DataTable rep = f_dtt_consultar("select * from rep_reporte where reporte_codigo = @p", (string)request["reporte_codigo"]);
        if (rep != null && rep.Rows.Count > 0) idReporte = Convert.ToInt32(rep.Rows[0]["id"]);
        var lineas = f_lst_titulo(idReporte);
        lineas.Add("Usuario: " + p_int_idUsuario);
        foreach (var campo in request.Properties()) lineas.Add(campo.Name + ": " + campo.Value.ToString(Newtonsoft.Json.Formatting.None));
        JToken valor = request.SelectToken("campoReporte[0].valor");
        int id;
        if (valor != null && int.TryParse(valor.ToString(), out id))
            f_bol_agregarFilas(lineas, "Documento", "select * from doc_documento where id = @p", id);
        return "link|" + f_str_escribir("reporte_" + (string)request["reporte_codigo"] + "_" + p_int_idUsuario, lineas);
    }

    private List<string> f_lst_titulo(int idReporte)
    {
        var lineas = new List<string>();
        DataTable rep = f_dtt_consultar("select * from rep_reporte where id = @p", idReporte);
        lineas.Add("Reporte " + idReporte + (rep != null && rep.Rows.Count > 0 && rep.Columns.Contains("reporte") ? " - " + rep.Rows[0]["reporte"] : ""));
        lineas.Add("Generado " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        return lineas;
    }

    // adds "title" and "column: value" lines for each row; false when the query gives no rows (or its table is missing)
    private bool f_bol_agregarFilas(List<string> lineas, string titulo, string sql, object valor)
    {
        DataTable dtt = f_dtt_consultar(sql, valor);
        if (dtt == null || dtt.Rows.Count == 0) return false;
        foreach (DataRow fila in dtt.Rows)
        {
            lineas.Add("");
            lineas.Add(titulo);
            foreach (DataColumn col in dtt.Columns) lineas.Add("  " + col.ColumnName + ": " + fila[col]);
        }
        return true;
    }

    private DataTable f_dtt_consultar(string sql, object valor)
    {
        try
        {
            using (var cn = new MySqlConnection(ConfigurationManager.ConnectionStrings["samm"].ConnectionString))
            {
                cn.Open();
                new MySqlCommand("SET sql_mode='MSSQL'", cn).ExecuteNonQuery();
                var cmd = new MySqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@p", valor);
                var dtt = new DataTable();
                new MySqlDataAdapter(cmd).Fill(dtt);
                return dtt;
            }
        }
        catch (MySqlException) { return null; }
    }

    // a one-page PDF (Helvetica, one text line per entry)
    private string f_str_escribir(string nombre, List<string> lineas)
    {
        var contenido = new StringBuilder("BT /F1 9 Tf 11 TL 40 800 Td\n");
        foreach (string l in lineas)
            contenido.Append("(").Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", " ").Replace("\n", " ")).Append(") Tj T*\n");
        contenido.Append("ET");
        byte[] stream = Encoding.GetEncoding(28591).GetBytes(contenido.ToString());
        var objetos = new[] {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            "<< /Length " + stream.Length + " >>\nstream\n" };
        var pdf = new MemoryStream();
        var offsets = new List<long>();
        Action<string> w = s => { byte[] b = Encoding.GetEncoding(28591).GetBytes(s); pdf.Write(b, 0, b.Length); };
        w("%PDF-1.4\n");
        for (int i = 0; i < objetos.Length; i++)
        {
            offsets.Add(pdf.Position);
            w((i + 1) + " 0 obj\n" + objetos[i]);
            if (i == objetos.Length - 1) { pdf.Write(stream, 0, stream.Length); w("\nendstream"); }
            w("\nendobj\n");
        }
        long xref = pdf.Position;
        w("xref\n0 " + (objetos.Length + 1) + "\n0000000000 65535 f \n");
        foreach (long o in offsets) w(o.ToString("0000000000") + " 00000 n \n");
        w("trailer\n<< /Size " + (objetos.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");

        string carpeta = ConfigurationManager.AppSettings["ubicacionSitioPrincipal"] + "archivos\\temp\\";
        Directory.CreateDirectory(carpeta);
        string ruta = carpeta + nombre + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf";
        File.WriteAllBytes(ruta, pdf.ToArray());
        return ruta;
    }
}
