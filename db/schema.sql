-- Every table, view, procedure and function a job names, with the columns the code reads and writes, in the
-- plainest form. Loaded by scripts/start.sh into a new database (lower_case_table_names=1). Sections follow
-- the parts of the program.

DELIMITER //
CREATE FUNCTION getdate() RETURNS DATETIME NOT DETERMINISTIC RETURN NOW() //
DELIMITER ;

-- ---------------------------------------------------------------- seguridad
CREATE TABLE seg_perfil (
  id INT AUTO_INCREMENT PRIMARY KEY,
  perfil VARCHAR(100),
  perfil_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE TABLE seg_usuario (
  id INT AUTO_INCREMENT PRIMARY KEY,
  usuario VARCHAR(100) NOT NULL UNIQUE,
  clave VARCHAR(128),
  nombre VARCHAR(200),
  email VARCHAR(200),
  id_perfil INT,
  id_tercero INT,
  esTecnico TINYINT(1) NOT NULL DEFAULT 0,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  active TINYINT(1) NOT NULL DEFAULT 1,
  id_usuario_creo INT,
  fecha_creo DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE seg_sesion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  sesion VARCHAR(200) NOT NULL,
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  fecha_creo DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE seg_permiso (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_perfil INT NOT NULL,
  aplicacion VARCHAR(50) NOT NULL,
  permiso VARCHAR(200),
  permiso_codigo VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- ---------------------------------------------------------------- nucleo (registro de peticiones, licencia, versiones)
CREATE TABLE seg_registroPeticion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_usuario INT,
  origen VARCHAR(1000),
  ip VARCHAR(100),
  url VARCHAR(1000),
  modulo VARCHAR(50),
  aplicacion VARCHAR(200),
  registroPeticion LONGTEXT,
  registroPeticion_codigo VARCHAR(200),
  rutaJSON VARCHAR(1000),
  esExitosa TINYINT(1),
  mensajeRespuesta LONGTEXT,
  reenviar TINYINT(1) NOT NULL DEFAULT 0,
  detalle LONGTEXT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  fechacreacion DATETIME DEFAULT CURRENT_TIMESTAMP,
  fechaRespuesta DATETIME
);
CREATE VIEW view_seg_registroPeticion AS
  SELECT r.*, u.nombre AS seg_usuario_nombre, u.usuario AS seg_usuario_usuario
  FROM seg_registroPeticion r LEFT JOIN seg_usuario u ON u.id = r.id_usuario;

CREATE TABLE lic_licencia (
  id INT AUTO_INCREMENT PRIMARY KEY,
  llave VARCHAR(100) NOT NULL,
  horas VARCHAR(100),
  fechaVencimiento DATE,
  soporteActivo VARCHAR(10),
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE act_version (
  id INT AUTO_INCREMENT PRIMARY KEY,
  version VARCHAR(50) NOT NULL,
  versionCliente VARCHAR(50) NOT NULL,
  liberada TINYINT(1) NOT NULL DEFAULT 0,
  fechaLiberacion DATETIME
);

CREATE TABLE act_solicitudAcerca (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_version INT NOT NULL,
  cambio VARCHAR(2000)
);

-- ---------------------------------------------------------------- maestros
CREATE TABLE gen_familia (
  id INT AUTO_INCREMENT PRIMARY KEY,
  familia VARCHAR(200),
  familia_codigo VARCHAR(50),
  id_familia INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE gen_archivo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  archivo VARCHAR(500),
  archivo_codigo VARCHAR(200),
  tabla VARCHAR(100),
  idObjeto INT,
  descripcion VARCHAR(500),
  esPrincipal TINYINT(1) NOT NULL DEFAULT 0,
  id_tipoArchivo INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  fechaCreacion DATETIME DEFAULT CURRENT_TIMESTAMP,
  fechaModificacion DATETIME
);

CREATE TABLE ter_tercero (
  id INT AUTO_INCREMENT PRIMARY KEY,
  tercero VARCHAR(200),
  tercero_nit VARCHAR(50),
  tercero_codigo VARCHAR(50),
  tercero_nombreCorto VARCHAR(100),
  telefono VARCHAR(100),
  direccion VARCHAR(300),
  contacto VARCHAR(200),
  escliente TINYINT(1) NOT NULL DEFAULT 0,
  esProveedor TINYINT(1) NOT NULL DEFAULT 0,
  id_estadoTercero INT,
  id_naturalezaTercero INT,
  id_zona INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE ter_sucursal (
  id INT AUTO_INCREMENT PRIMARY KEY,
  sucursal VARCHAR(200),
  sucursal_codigo VARCHAR(50),
  id_tercero INT,
  direccion VARCHAR(300),
  telefono VARCHAR(100),
  contacto VARCHAR(200),
  id_zona INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE VIEW view_ter_sucursal AS
  SELECT s.*, t.tercero AS ter_tercero_tercero, t.tercero_nit AS ter_tercero_tercero_nit,
    t.tercero_nombreCorto AS ter_tercero_tercero_nombreCorto
  FROM ter_sucursal s LEFT JOIN ter_tercero t ON t.id = s.id_tercero;

CREATE TABLE cat_listaPrecio (
  id INT AUTO_INCREMENT PRIMARY KEY,
  listaPrecio VARCHAR(200),
  listaPrecio_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE cat_atributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  atributo VARCHAR(200),
  atributo_codigo VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);


-- Values of an office (branch) by attribute.
CREATE TABLE ter_sucursalAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_sucursal INT NOT NULL,
  id_atributo INT NOT NULL,
  valor VARCHAR(2000),
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ort_departamentoSolicitud (
  id INT AUTO_INCREMENT PRIMARY KEY,
  departamentoSolicitud VARCHAR(200),
  departamentoSolicitud_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE TABLE gen_tipoServicio (
  id INT AUTO_INCREMENT PRIMARY KEY,
  tipoServicio VARCHAR(200),
  tipoServicio_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

-- The service types a client may ask for.
CREATE TABLE gen_configuracionServicio (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tercero INT NOT NULL,
  id_tipoServicio INT NOT NULL,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE gen_sistema (
  id INT AUTO_INCREMENT PRIMARY KEY,
  sistema VARCHAR(200),
  sistema_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- ---------------------------------------------------------------- catalogo, inventario y activos
CREATE TABLE cat_subtipoCatalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tipoCatalogo INT NOT NULL,
  subtipoCatalogo VARCHAR(200),
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE cat_catalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_subtipoCatalogo INT,
  catalogo VARCHAR(300),
  catalogo_codigo VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

-- Activities (catalogue items of work); esGarantia marks the warranty activity of a service type (0 = any).
CREATE TABLE cat_catalogo_actividad (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_catalogo INT NOT NULL,
  actividad VARCHAR(300),
  id_tipoServicio INT NOT NULL DEFAULT 0,
  esGarantia TINYINT(1) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- The catalogue items a work order of a service type may carry, per client (0 = all).
CREATE TABLE cat_catalogo_tipoServicio (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_catalogo INT NOT NULL,
  id_tipoServicio INT NOT NULL,
  id_tercero INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);


-- ---------------------------------------------------------------- mantenimiento (equipos y contratos)
CREATE TABLE equ_estadoEquipo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  estadoEquipo VARCHAR(100),
  activo TINYINT(1) NOT NULL DEFAULT 1
);

-- Equipment; id_equipo > 0 makes it a component of that equipment.
CREATE TABLE equ_equipo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  equipo VARCHAR(300),
  equipo_codigo VARCHAR(100),
  equipo_serial VARCHAR(100),
  id_equipo INT NOT NULL DEFAULT 0,
  id_tercero INT NOT NULL DEFAULT 0,
  id_sucursal INT NOT NULL DEFAULT 0,
  id_zona INT NOT NULL DEFAULT 0,
  id_sistema INT NOT NULL DEFAULT 0,
  id_estadoEquipo INT,
  ubicacion VARCHAR(300),
  nombreContacto VARCHAR(200),
  telefonoContacto VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE VIEW view_equ_equipo AS
  SELECT e.*, es.estadoEquipo AS equ_estadoEquipo_estadoEquipo, es.activo AS equ_estadoEquipo_activo,
    t.tercero AS ter_tercero_tercero, s.sucursal AS ter_sucursal_sucursal
  FROM equ_equipo e LEFT JOIN equ_estadoEquipo es ON es.id = e.id_estadoEquipo
  LEFT JOIN ter_tercero t ON t.id = e.id_tercero LEFT JOIN ter_sucursal s ON s.id = e.id_sucursal;

CREATE TABLE equ_planMantenimiento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_equipo INT NOT NULL,
  planMantenimiento VARCHAR(300),
  frecuenciaDias INT NOT NULL DEFAULT 30,
  ultimaEjecucion_fh DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- Options of a value list that an option (by code) opens, for an equipment or for all (id_equipo 0).
CREATE TABLE equ_opcionAtributoDependiente (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_equipo INT NOT NULL DEFAULT 0,
  opcionAtributo_codigo VARCHAR(100),
  opcionAtributoDependiente VARCHAR(200),
  opcionAtributoDependiente_codigo VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- Maintenance contracts: id_subtipoDocumento is the subtype of the work orders their fixed visits make.
CREATE TABLE cnt_contrato (
  id INT AUTO_INCREMENT PRIMARY KEY,
  contrato VARCHAR(200),
  contrato_codigo VARCHAR(100),
  id_tercero INT NOT NULL,
  id_subtipoDocumento INT NOT NULL DEFAULT 0,
  id_tipoServicio INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);
CREATE VIEW view_cnt_contrato AS
  SELECT c.*, t.tercero AS ter_tercero_tercero FROM cnt_contrato c LEFT JOIN ter_tercero t ON t.id = c.id_tercero;

CREATE TABLE cnt_contratoEquipo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_contrato INT NOT NULL,
  id_equipo INT NOT NULL,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- The catalogue items (with quantity and value) each work order of a contract carries.
CREATE TABLE cnt_contratoCatalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_contrato INT NOT NULL,
  id_catalogo INT NOT NULL,
  cantidad DECIMAL(18,4) NOT NULL DEFAULT 1,
  valor DECIMAL(18,2) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE cnt_visitaFija (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_contratoEquipo INT NOT NULL,
  fecha_ff DATETIME NOT NULL,
  `id_documento.ot` INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT
);
CREATE VIEW view_cnt_visitaFija AS
  SELECT v.*, ce.id_contrato AS cnt_contratoEquipo_id_contrato, ce.id_equipo AS cnt_contratoEquipo_id_equipo
  FROM cnt_visitaFija v JOIN cnt_contratoEquipo ce ON ce.id = v.id_contratoEquipo;


-- ---------------------------------------------------------------- servicio (reportes tecnicos, gastos)

-- ---------------------------------------------------------------- documentos e indicadores
-- A document's kind (enu_tipoDocumento: fixed ids, seeded) comes from its subtype; every kind is a row of
-- doc_documento, numbered per subtype from doc_subtipoDocumento.consecutivo.
CREATE TABLE doc_tipoDocumento (
  id INT PRIMARY KEY,
  tipoDocumento VARCHAR(100),
  tipoDocumento_codigo VARCHAR(20),
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE doc_subtipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tipoDocumento INT NOT NULL,
  subtipoDocumento VARCHAR(200),
  subtipoDocumento_codigo VARCHAR(50),
  prefijo VARCHAR(20),
  consecutivo INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE TABLE doc_estadoTipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tipoDocumento INT NOT NULL,
  estadoTipoDocumento VARCHAR(200),
  estadoTipoDocumento_codigo VARCHAR(50),
  orden INT NOT NULL DEFAULT 0,
  esFinal TINYINT(1) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE TABLE doc_prioridadDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tipoDocumento INT NOT NULL,
  prioridadDocumento VARCHAR(100),
  prioridadDocumento_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE doc_documento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_subtipoDocumento INT NOT NULL,
  id_estadoTipoDocumento INT,
  prefijo VARCHAR(20),
  documento_numero INT,
  documento_codigo VARCHAR(100),
  id_documento_origen INT,
  id_tercero_cliente INT,
  id_equipo INT,
  id_sucursal INT,
  id_usuario_responsable INT,
  id_prioridadDocumento INT,
  id_departamentoSolicitud INT,
  id_tipoServicio INT,
  id_sistema INT,
  id_zona INT,
  id_contrato INT,
  telefono VARCHAR(100),
  direccion VARCHAR(300),
  direccionUbicacion VARCHAR(300),
  contacto VARCHAR(200),
  solicitante VARCHAR(200),
  solucionTelefonica TINYINT(1) NOT NULL DEFAULT 0,
  fechaSugerida_fh DATETIME,
  motivoServicio VARCHAR(2000),
  observaciones VARCHAR(4000),
  mensajeEstado VARCHAR(2000),
  fecha_fh DATETIME DEFAULT CURRENT_TIMESTAMP,
  valorTotal DECIMAL(18,2) NOT NULL DEFAULT 0,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  active TINYINT(1) NOT NULL DEFAULT 1,
  id_usuario_creo INT,
  id_usuario_modifico INT,
  fecha_creo DATETIME DEFAULT CURRENT_TIMESTAMP
);
CREATE VIEW view_doc_documento AS
  SELECT d.*, s.id_tipoDocumento AS doc_subtipoDocumento_id_tipoDocumento, s.subtipoDocumento_codigo AS doc_subtipoDocumento_subtipoDocumento_codigo,
    t.tipoDocumento_codigo AS doc_tipoDocumento_tipoDocumento_codigo, e.id_tipoDocumento AS doc_estadoTipoDocumento_id_tipoDocumento,
    e.estadoTipoDocumento_codigo AS doc_estadoTipoDocumento_estadoTipoDocumento_codigo, e.estadoTipoDocumento AS doc_estadoTipoDocumento_estadoTipoDocumento
  FROM doc_documento d JOIN doc_subtipoDocumento s ON s.id = d.id_subtipoDocumento JOIN doc_tipoDocumento t ON t.id = s.id_tipoDocumento
  LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento;
-- Requests (kind 1) and work orders (kind 2) with their joined columns.
CREATE VIEW view_doc_documento_solicitud AS
  SELECT d.*, e.estadoTipoDocumento AS doc_estadoTipoDocumento_estadoTipoDocumento, dep.departamentoSolicitud AS ort_departamentoSolicitud_departamentoSolicitud
  FROM doc_documento d JOIN doc_subtipoDocumento s ON s.id = d.id_subtipoDocumento AND s.id_tipoDocumento = 1
  LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento LEFT JOIN ort_departamentoSolicitud dep ON dep.id = d.id_departamentoSolicitud;
CREATE VIEW view_doc_documento_ot AS
  SELECT d.*, d.documento_numero AS doc_documento_ot_documento_numero, d.documento_codigo AS doc_documento_ot_documento_codigo,
    e.estadoTipoDocumento AS doc_estadoTipoDocumento_estadoTipoDocumento, ts.tipoServicio AS gen_tipoServicio_tipoServicio,
    dep.departamentoSolicitud_codigo AS ort_departamentoSolicitud_departamentoSolicitud_codigo
  FROM doc_documento d JOIN doc_subtipoDocumento s ON s.id = d.id_subtipoDocumento AND s.id_tipoDocumento = 2
  LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento LEFT JOIN gen_tipoServicio ts ON ts.id = d.id_tipoServicio
  LEFT JOIN ort_departamentoSolicitud dep ON dep.id = d.id_departamentoSolicitud;

CREATE TABLE doc_itemDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL,
  item_codigo VARCHAR(100),
  item VARCHAR(500),
  cantidad DECIMAL(18,4) NOT NULL DEFAULT 0,
  valorUnitario DECIMAL(18,2) NOT NULL DEFAULT 0,
  valorTotal DECIMAL(18,2) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- The states a document went through.
CREATE TABLE doc_documento_estadoTipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL,
  id_estadoTipoDocumento INT,
  mensaje VARCHAR(2000),
  notas TEXT,
  motivoEstado_codigo VARCHAR(100),
  email VARCHAR(2000),
  id_usuario_creo INT,
  fecha_creo DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- The fields (attributes) a subtype's documents carry; an OT's checklist.
CREATE TABLE doc_subtipoDocumento_atributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_subtipoDocumento INT NOT NULL,
  id_atributo INT NOT NULL,
  orden INT NOT NULL DEFAULT 0,
  obligatorio TINYINT(1) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE doc_documentoAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL,
  id_atributo INT NOT NULL,
  valor VARCHAR(2000),
  documentoAtributo VARCHAR(2000),
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE equ_opcionAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_atributo INT NOT NULL,
  opcionAtributo VARCHAR(200),
  opcionAtributo_codigo VARCHAR(100),
  orden INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- The attributes an option of a value list makes show.
CREATE TABLE cat_atributo_opcionAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_opcionAtributo INT NOT NULL,
  id_atributo INT NOT NULL,
  active TINYINT(1) NOT NULL DEFAULT 1
);


-- ---------------------------------------------------------------- utilitario

-- ---------------------------------------------------------------- sincronizacion

-- ---------------------------------------------------------------- click

-- ---------------------------------------------------------------- integraciones de clientes
-- What each column of a form asks for (requerido, tipo, tamano, expresionRegular), by table and column.
CREATE TABLE _columnas (
  id INT AUTO_INCREMENT PRIMARY KEY,
  tabla VARCHAR(100) NOT NULL,
  columna VARCHAR(100) NOT NULL,
  requerido TINYINT(1) NOT NULL DEFAULT 0,
  tipo VARCHAR(50),
  tamano VARCHAR(20),
  expresionRegular VARCHAR(500)
);

DELIMITER //
-- The offices (branches) of a client, by its nit, with how many active equipment each has.
CREATE PROCEDURE cus_oficinas(IN p_nit VARCHAR(50))
BEGIN
  SELECT s.sucursal_codigo AS cod_oficina, s.sucursal AS oficina, s.direccion, s.telefono, s.contacto,
    (SELECT COUNT(*) FROM equ_equipo e WHERE e.id_sucursal = s.id AND e.active = 1) AS equipos
  FROM ter_sucursal s JOIN ter_tercero t ON t.id = s.id_tercero
  WHERE t.tercero_nit = p_nit AND s.active = 1 ORDER BY s.sucursal_codigo;
END //

-- One office of a client: its data, its attributes, the work orders made there, the fixed (preventive)
-- visits of its equipment and its equipment; nothing when the client has no office of that code.
CREATE PROCEDURE cus_oficina(IN p_nit VARCHAR(50), IN p_cod VARCHAR(50))
BEGIN
  DECLARE v_id INT DEFAULT NULL;
  SELECT s.id INTO v_id FROM ter_sucursal s JOIN ter_tercero t ON t.id = s.id_tercero
  WHERE t.tercero_nit = p_nit AND s.sucursal_codigo = p_cod LIMIT 1;
  IF v_id IS NOT NULL THEN
    SELECT s.sucursal_codigo AS cod_oficina, s.sucursal AS oficina, s.direccion, s.telefono, s.contacto, t.tercero_nit AS nit, t.tercero AS cliente
    FROM ter_sucursal s JOIN ter_tercero t ON t.id = s.id_tercero WHERE s.id = v_id;
    SELECT a.atributo_codigo, a.atributo, sa.valor
    FROM ter_sucursalAtributo sa JOIN cat_atributo a ON a.id = sa.id_atributo WHERE sa.id_sucursal = v_id AND sa.active = 1 ORDER BY a.atributo;
    SELECT d.documento_codigo, d.fecha_fh, ts.tipoServicio, e.estadoTipoDocumento AS estado, d.motivoServicio, eq.equipo_codigo
    FROM doc_documento d JOIN doc_subtipoDocumento s ON s.id = d.id_subtipoDocumento AND s.id_tipoDocumento = 2
    LEFT JOIN gen_tipoServicio ts ON ts.id = d.id_tipoServicio LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento
    LEFT JOIN equ_equipo eq ON eq.id = d.id_equipo
    WHERE d.id_sucursal = v_id AND d.active = 1 ORDER BY d.fecha_fh DESC;
    SELECT v.fecha_ff, eq.equipo_codigo, eq.equipo, c.contrato, ot.documento_codigo AS ot
    FROM cnt_visitaFija v JOIN cnt_contratoEquipo ce ON ce.id = v.id_contratoEquipo JOIN cnt_contrato c ON c.id = ce.id_contrato
    JOIN equ_equipo eq ON eq.id = ce.id_equipo LEFT JOIN doc_documento ot ON ot.id = v.`id_documento.ot`
    WHERE eq.id_sucursal = v_id AND v.active = 1 ORDER BY v.fecha_ff;
    SELECT eq.equipo_codigo, eq.equipo, eq.equipo_serial, es.estadoEquipo AS estado, p.equipo_codigo AS equipo_padre
    FROM equ_equipo eq LEFT JOIN equ_estadoEquipo es ON es.id = eq.id_estadoEquipo LEFT JOIN equ_equipo p ON p.id = eq.id_equipo
    WHERE eq.id_sucursal = v_id AND eq.active = 1 ORDER BY eq.equipo_codigo;
  END IF;
END //

-- The catalogue code of the warranty activity for reopening a work order: the one of its service type, else the general one.
CREATE FUNCTION f_asis_actividadGarantia(p_idOT INT) RETURNS VARCHAR(100) READS SQL DATA
RETURN (SELECT c.catalogo_codigo FROM cat_catalogo_actividad a JOIN cat_catalogo c ON c.id = a.id_catalogo
  WHERE a.esGarantia = 1 AND a.active = 1 AND a.id_tipoServicio IN (0, (SELECT d.id_tipoServicio FROM doc_documento d WHERE d.id = p_idOT))
  ORDER BY a.id_tipoServicio DESC LIMIT 1) //
DELIMITER ;


-- ---------------------------------------------------------------- notificaciones
