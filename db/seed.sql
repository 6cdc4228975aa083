-- Only what a start needs. The superadministrator (id 1, eid "01") logs in as "admin" with password "admin"
-- (stored as its SHA-256, as samcore.GestionUsuario checks it); the asset survey jobs stamp the first 17 characters
-- of a user's uid.
INSERT INTO seg_perfil (id, perfil, perfil_codigo) VALUES (1, 'Superadministrador', 'SUPERADMIN');
INSERT INTO seg_usuario (id, usuario, clave, nombre, id_perfil, uid, eid)
VALUES (1, 'admin', SHA2('admin', 256), 'Superadministrador', 1, 'ADMIN-UID-0000001', '01');

-- the default subtype of each kind of catalogue item (samcore.GestionCatalogo)
INSERT INTO cat_subtipoCatalogo (id, subtipoCatalogo, subtipoCatalogo_codigo, id_tipoCatalogo) VALUES
  (1, 'Repuesto', 'REP', 1), (2, 'Equipo', 'EQU', 2), (3, 'Tempario', 'TEM', 4), (4, 'Producto', 'PRO', 5),
  (5, 'Actividad', 'ACT', 3), (6, 'Otro', 'OTR', 6);
-- The document kinds, by the fixed ids of samcore.enu_tipoDocumento.
INSERT INTO doc_tipoDocumento (id, tipoDocumento, tipoDocumento_codigo) VALUES
  (1, 'Solicitud', 'SOL'), (2, 'Orden de trabajo', 'OT'), (3, 'Cotización', 'COT'), (4, 'Entrada', 'ENT'),
  (5, 'Salida', 'SAL'), (6, 'Gasto', 'GAS'), (7, 'Alquiler', 'ALQ');

-- Codes the technical report looks up: the OT state "CUR", the OT priority "MEDIA", and the expense document's subtype
-- "GIC_REG" with its priority "ALTA".
INSERT INTO doc_estadoTipoDocumento (estadoTipoDocumento, estadoTipoDocumento_codigo, id_tipoDocumento) VALUES ('En curso', 'CUR', 2);
INSERT INTO doc_prioridadDocumento (prioridadDocumento, prioridadDocumento_codigo, id_tipoDocumento, tiempoRespuesta) VALUES ('Media', 'MEDIA', 2, 24), ('Alta', 'ALTA', 6, 8);
INSERT INTO doc_subtipoDocumento (subtipoDocumento, subtipoDocumento_codigo, prefijo, id_tipoDocumento) VALUES ('Gasto registrado', 'GIC_REG', 'GIC', 6);
-- document states the synchronisation looks up by code (SELVIRO: NUEXITOSO sent, FALLOCSIAB failed), for solicitudes (1) and OTs (2)
INSERT INTO doc_estadoTipoDocumento (id_tipoDocumento, estadoTipoDocumento, estadoTipoDocumento_codigo) VALUES
  (1, 'Enviado a SELVIRO', 'NUEXITOSO'), (1, 'Falla en SELVIRO', 'FALLOCSIAB'),
  (2, 'Enviado a SELVIRO', 'NUEXITOSO'), (2, 'Falla en SELVIRO', 'FALLOCSIAB');
