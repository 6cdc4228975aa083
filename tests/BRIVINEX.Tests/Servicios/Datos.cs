/*
 * Seeds the rows that integration tests need: shared lookup rows, inserted only when missing, and
 * a per-instance client, office and equipment named with a random key. The constructor inserts
 * them in one batch and then reads back their ids by the office's unique code. Ot then builds a
 * work order on that equipment with a subtype, service type and department of its own, using Id to
 * fetch each new key.
 */
using System;

namespace BRIVINEX.Tests.Servicios
{
    /// <summary>A client of its own (unique nit) with an office and an equipment, and the type rows the integrations look up.</summary>
    public class Datos
    {
        /// <summary>
        /// u is eight hex characters. The nit and the office code derive from it, so the office
        /// code can find this instance's rows again.
        /// </summary>
        public string u, nit, oficina;
        public int tercero, sucursal, equipo;

        public Datos(Sitio s)
        {
            u = Guid.NewGuid().ToString("N").Substring(0, 8);
            nit = "NIT" + u;
            oficina = "OF" + u;
            // Every statement before the equipo state row is guarded by NOT EXISTS, so repeated
            // instances reuse those lookup rows. The branch insert must follow the client insert
            // directly, because it takes LAST_INSERT_ID() for id_tercero. The equipment finds its
            // branch by the unique office code and takes the estadoEquipo row with the highest id.
            s.Sql(@"INSERT INTO doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, prefijo) SELECT 1, 'Solicitud', 'SOL' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM doc_subtipoDocumento WHERE prefijo = 'SOL');
INSERT INTO doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento, estadoTipoDocumento_codigo) SELECT t.id, 'Nuevo', 'NUE' FROM doc_tipoDocumento t
  WHERE t.id IN (1, 2) AND NOT EXISTS (SELECT 1 FROM doc_estadoTipoDocumento e WHERE e.id_tipoDocumento = t.id AND e.estadoTipoDocumento_codigo = 'NUE');
INSERT INTO doc_prioridadDocumento (id_tipoDocumento, prioridadDocumento, prioridadDocumento_codigo) SELECT 1, 'Alta', 'ALTA' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM doc_prioridadDocumento WHERE prioridadDocumento_codigo = 'ALTA' AND id_tipoDocumento = 1);
INSERT INTO cat_atributo (atributo, atributo_codigo) SELECT 'Duración', 'PT_DURACION' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM cat_atributo WHERE atributo_codigo = 'PT_DURACION');
INSERT INTO ort_departamentoSolicitud (departamentoSolicitud, departamentoSolicitud_codigo) SELECT 'Verificar', 'VERIFICA' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM ort_departamentoSolicitud WHERE departamentoSolicitud_codigo = 'VERIFICA');
INSERT INTO ter_tercero (tercero, tercero_nit, telefono, direccion, contacto) SELECT 'Pivote', 'PIVOT', '000', 'Sin dirección', 'Nadie' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM ter_tercero WHERE tercero_nit = 'PIVOT');
INSERT INTO equ_estadoEquipo (estadoEquipo, activo) VALUES ('Operativo " + u + @"', 1);
INSERT INTO ter_tercero (tercero, tercero_nit, telefono, direccion, contacto, escliente) VALUES ('Cliente " + u + "', '" + nit + @"', '555', 'Calle 1', 'Ana', 1);
INSERT INTO ter_sucursal (id_tercero, sucursal, sucursal_codigo, telefono, direccion, contacto) VALUES (LAST_INSERT_ID(), 'Oficina " + u + "', '" + oficina + @"', 'T" + u + @"', 'Norte 12', 'Beto');
INSERT INTO equ_equipo (equipo, equipo_codigo, equipo_serial, id_tercero, id_sucursal, id_zona, id_estadoEquipo, ubicacion, nombreContacto, telefonoContacto)
  SELECT 'Ascensor " + u + "', 'EQ" + u + "', 'SER" + u + @"', s.id_tercero, s.id, 3, (SELECT MAX(id) FROM equ_estadoEquipo), 'Piso 1', 'Carla', '777'
  FROM ter_sucursal s WHERE s.sucursal_codigo = '" + oficina + "';");
            // Splits the tab-separated row into client, branch and equipment ids.
            string[] ids = s.Sql("SELECT s.id_tercero, s.id, e.id FROM ter_sucursal s JOIN equ_equipo e ON e.id_sucursal = s.id WHERE s.sucursal_codigo = '" + oficina + "'").Split('\t');
            tercero = int.Parse(ids[0]);
            sucursal = int.Parse(ids[1]);
            equipo = int.Parse(ids[2]);
        }

        /// <summary>Inserts a row and returns its id.</summary>
        public static int Id(Sitio s, string insert)
        {
            // The SELECT runs in the same batch as the insert, so LAST_INSERT_ID() reports the row
            // that insert created.
            return int.Parse(s.Sql(insert + "; SELECT LAST_INSERT_ID();"));
        }

        /// <summary>A work order of that equipment (OT subtype and service type of their own).</summary>
        public int Ot(Sitio s)
        {
            // A subtype with prefix OT<u>, so this work order's prefix and code don't collide with
            // those of other instances.
            int subtipo = Id(s, "INSERT INTO doc_subtipoDocumento (id_tipoDocumento, subtipoDocumento, prefijo) VALUES (2, 'OT', 'OT" + u + "')");
            int tipo = Id(s, "INSERT INTO gen_tipoServicio (tipoServicio, tipoServicio_codigo) VALUES ('Correctivo " + u + "', 'TS" + u + "')");
            int dep = Id(s, "INSERT INTO ort_departamentoSolicitud (departamentoSolicitud, departamentoSolicitud_codigo) VALUES ('Dep " + u + "', 'D" + u + "')");
            // The document is numbered 7 with code OT<u>-7. It takes the lowest-id state coded NUE
            // for document type 2, which the constructor ensures exists.
            return Id(s, "INSERT INTO doc_documento (id_subtipoDocumento, prefijo, documento_numero, documento_codigo, id_tercero_cliente, id_sucursal, id_equipo, id_tipoServicio, id_departamentoSolicitud, "
                + "id_estadoTipoDocumento, motivoServicio) VALUES (" + subtipo + ", 'OT" + u + "', 7, 'OT" + u + "-7', " + tercero + ", " + sucursal + ", " + equipo + ", " + tipo + ", " + dep
                + ", (SELECT MIN(id) FROM doc_estadoTipoDocumento WHERE id_tipoDocumento = 2 AND estadoTipoDocumento_codigo = 'NUE'), 'Falla')");
        }
    }
}
