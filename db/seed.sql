-- Only what a start needs. The superadministrator (id 1, eid "01") logs in as "admin" with password "admin"
-- (stored as its SHA-256, as samcore.GestionUsuario checks it).
INSERT INTO seg_perfil (id, perfil, perfil_codigo) VALUES (1, 'Superadministrador', 'SUPERADMIN');
INSERT INTO seg_usuario (id, usuario, clave, nombre, id_perfil, uid, eid)
VALUES (1, 'admin', SHA2('admin', 256), 'Superadministrador', 1, '', '01');
-- The document kinds, by the fixed ids of samcore.enu_tipoDocumento.
INSERT INTO doc_tipoDocumento (id, tipoDocumento, tipoDocumento_codigo) VALUES
  (1, 'Solicitud', 'SOL'), (2, 'Orden de trabajo', 'OT'), (3, 'Cotización', 'COT'), (4, 'Entrada', 'ENT'),
  (5, 'Salida', 'SAL'), (6, 'Gasto', 'GAS'), (7, 'Alquiler', 'ALQ');
