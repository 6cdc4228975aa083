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

-- ---------------------------------------------------------------- catalogo, inventario y activos

-- ---------------------------------------------------------------- mantenimiento (equipos y contratos)
CREATE TABLE cat_catalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  catalogo VARCHAR(300),
  codigoInventario VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE cat_atributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  atributo VARCHAR(300),
  atributo_codigo VARCHAR(100),
  id_tipoAtributo INT NOT NULL DEFAULT 0,
  esVariable TINYINT(1) NOT NULL DEFAULT 0,
  esObligatorio TINYINT(1) NOT NULL DEFAULT 0,
  valorMinimo DOUBLE,
  ValorMaximo DOUBLE,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

-- the attributes of an equipment catalogue (its technical sheet, checklist and variables)
CREATE TABLE cat_catalogo_atributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_catalogo INT NOT NULL,
  id_atributo INT NOT NULL,
  orden INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE equ_equipo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_equipo INT NOT NULL DEFAULT 0,
  equipo VARCHAR(300),
  equipo_serial VARCHAR(100),
  equipo_codigo VARCHAR(100),
  id_catalogo_equipo INT NOT NULL DEFAULT 0,
  id_sucursal INT NOT NULL DEFAULT 0,
  id_tercero INT NOT NULL DEFAULT 0,
  id_zona INT NOT NULL DEFAULT 0,
  id_sistema INT NOT NULL DEFAULT 0,
  id_estadoEquipo INT NOT NULL DEFAULT 0,
  ubicacion VARCHAR(500),
  nombreContacto VARCHAR(200),
  telefonoContacto VARCHAR(100),
  horometroActual DOUBLE NOT NULL DEFAULT 0,
  ultimaLectura_fh DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT
);

CREATE TABLE equ_equipoAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_equipo INT NOT NULL DEFAULT 0,
  id_atributo INT NOT NULL DEFAULT 0,
  equipoAtributo TEXT,
  id_opcionAtributo INT NOT NULL DEFAULT 0,
  id_pruebaCheckList INT NOT NULL DEFAULT 0,
  id_reporteTecnico INT NOT NULL DEFAULT 0,
  `id_documento.ot` INT NOT NULL DEFAULT 0,
  fecha_ff DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT
);
CREATE VIEW view_equ_equipoAtributo AS
  SELECT ea.*, a.atributo AS cat_atributo_atributo, e.id_sucursal AS equ_equipo_id_sucursal, e.equipo_serial AS equ_equipo_equipo_serial
  FROM equ_equipoAtributo ea LEFT JOIN cat_atributo a ON a.id = ea.id_atributo LEFT JOIN equ_equipo e ON e.id = ea.id_equipo;

-- events sent by devices
CREATE TABLE dis_evento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  codigo VARCHAR(100),
  evento VARCHAR(1000),
  fecha_fh DATETIME DEFAULT CURRENT_TIMESTAMP,
  detalle TEXT,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

-- the equipment a user sees: a client user (with a third party) only its own
DELIMITER //
CREATE PROCEDURE mob_consultarEquipos(IN p_idUsuario INT)
BEGIN
  SELECT e.id, e.equipo, e.equipo_serial, e.equipo_codigo, e.ubicacion, e.id_sucursal, e.id_tercero, e.id_catalogo_equipo
  FROM equ_equipo e
  WHERE e.active = 1
    AND (COALESCE((SELECT u.id_tercero FROM seg_usuario u WHERE u.id = p_idUsuario), 0) = 0
         OR e.id_tercero = (SELECT u.id_tercero FROM seg_usuario u WHERE u.id = p_idUsuario))
  ORDER BY e.equipo;
END //
DELIMITER ;

CREATE TABLE cnt_contrato (
  id INT AUTO_INCREMENT PRIMARY KEY,
  contrato VARCHAR(100) NOT NULL,
  id_tercero INT NOT NULL DEFAULT 0,
  id_subtipoDocumento INT NOT NULL DEFAULT 0,
  id_subtipoDocumento_solicitud INT NOT NULL DEFAULT 0,
  fechaInicio_ff DATETIME,
  fechaFin_ff DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE cnt_contratoEquipo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_contrato INT NOT NULL,
  id_equipo INT NOT NULL,
  id_catalogo INT NOT NULL DEFAULT 0,
  tipoPeriodo CHAR(1),
  periodo DOUBLE NOT NULL DEFAULT 0,
  diaHabil CHAR(1),
  dia VARCHAR(20),
  estrategia INT NOT NULL DEFAULT 0,
  valor DECIMAL(18,2) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE VIEW view_cnt_contratoEquipo AS
  SELECT ce.*, c.contrato AS cnt_contrato_contrato, e.equipo AS equ_equipo_equipo, e.equipo_serial AS equ_equipo_equipo_serial
  FROM cnt_contratoEquipo ce JOIN cnt_contrato c ON c.id = ce.id_contrato LEFT JOIN equ_equipo e ON e.id = ce.id_equipo;

CREATE TABLE cnt_visitaFija (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_contratoEquipo INT NOT NULL,
  fecha_ff DATETIME NOT NULL,
  `id_documento.ot` INT NOT NULL DEFAULT 0,
  `id_documento.solicitud` INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT
);
CREATE VIEW view_cnt_visitaFija AS
  SELECT v.*, ce.id_equipo AS cnt_contratoEquipo_id_equipo, ce.id_contrato AS cnt_contratoEquipo_id_contrato
  FROM cnt_visitaFija v JOIN cnt_contratoEquipo ce ON ce.id = v.id_contratoEquipo;

-- the general parameters (gen_parametroGeneral) the code reads by name and module
CREATE TABLE gen_parametroGeneral (
  id INT AUTO_INCREMENT PRIMARY KEY,
  parametroGeneral VARCHAR(100) NOT NULL,
  modulo VARCHAR(50) NOT NULL,
  valor VARCHAR(1000),
  eid VARCHAR(10) DEFAULT '01'
);

-- ---------------------------------------------------------------- servicio (reportes tecnicos, gastos)

-- ---------------------------------------------------------------- documentos e indicadores
CREATE TABLE doc_subtipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  subtipoDocumento VARCHAR(200),
  subtipoDocumento_codigo VARCHAR(50),
  id_tipoDocumento INT NOT NULL,
  prefijo VARCHAR(20),
  consecutivo INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE TABLE doc_estadoTipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  estadoTipoDocumento VARCHAR(200),
  estadoTipoDocumento_codigo VARCHAR(50),
  id_tipoDocumento INT NOT NULL,
  orden INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- every document kind in one table; doc_documento_ot and doc_documento_solicitud are its rows of type 2 and 1
CREATE TABLE doc_documento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tipoDocumento INT NOT NULL DEFAULT 0,
  id_subtipoDocumento INT NOT NULL DEFAULT 0,
  id_estadoTipoDocumento INT NOT NULL DEFAULT 0,
  prefijo VARCHAR(20),
  documento_numero INT NOT NULL DEFAULT 0,
  documento_ot VARCHAR(1000),
  fecha_fh DATETIME,
  fechaSugerida_fh DATETIME,
  fechaLimite_fh DATETIME,
  fechaEstado_fh DATETIME,
  id_equipo INT NOT NULL DEFAULT 0,
  id_sucursal INT NOT NULL DEFAULT 0,
  id_tercero_cliente INT NOT NULL DEFAULT 0,
  id_zona INT NOT NULL DEFAULT 0,
  id_sistema INT NOT NULL DEFAULT 0,
  id_prioridadDocumento INT NOT NULL DEFAULT 0,
  telefono VARCHAR(100),
  direccionUbicacion VARCHAR(500),
  contacto VARCHAR(200),
  motivoServicio VARCHAR(2000),
  total DECIMAL(18,2) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT
);
CREATE VIEW doc_documento_ot AS SELECT * FROM doc_documento WHERE id_tipoDocumento = 2;
CREATE VIEW doc_documento_solicitud AS SELECT * FROM doc_documento WHERE id_tipoDocumento = 1;

CREATE TABLE doc_itemDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL,
  id_catalogo INT NOT NULL DEFAULT 0,
  itemDocumento VARCHAR(1000),
  cantidad DOUBLE NOT NULL DEFAULT 1,
  valorUnitario DECIMAL(18,2) NOT NULL DEFAULT 0,
  valorTotal DECIMAL(18,2) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

-- the contract path of planearOTpreventivaConSP: the items of an OT from the contract equipment of its visits
DELIMITER //
CREATE PROCEDURE cnt_planearOT(IN p_idOT INT)
BEGIN
  INSERT INTO doc_itemDocumento (id_documento, id_catalogo, itemDocumento, cantidad, valorUnitario, valorTotal)
  SELECT p_idOT, ce.id_catalogo, CONCAT('Visita ', DATE_FORMAT(v.fecha_ff, '%Y-%m-%d')), 1, ce.valor, ce.valor
  FROM cnt_visitaFija v JOIN cnt_contratoEquipo ce ON ce.id = v.id_contratoEquipo
  WHERE v.`id_documento.ot` = p_idOT AND v.active = 1
    AND NOT EXISTS (SELECT 1 FROM doc_itemDocumento i WHERE i.id_documento = p_idOT AND i.active = 1 AND i.itemDocumento = CONCAT('Visita ', DATE_FORMAT(v.fecha_ff, '%Y-%m-%d')));
END //
DELIMITER ;

-- ---------------------------------------------------------------- utilitario

-- ---------------------------------------------------------------- sincronizacion

-- ---------------------------------------------------------------- click

-- ---------------------------------------------------------------- integraciones de clientes

-- ---------------------------------------------------------------- notificaciones
