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
  fax VARCHAR(100),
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


-- ---------------------------------------------------------------- catalogo, inventario y activos
CREATE TABLE cat_catalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  catalogo VARCHAR(300),
  catalogo_codigo VARCHAR(100),
  id_subTipoCatalogo INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

-- cat_catalogo.actividad of the given SQL ([catalogo.actividad] is its own description column)
CREATE TABLE cat_catalogo_actividad (
  id INT AUTO_INCREMENT PRIMARY KEY,
  `catalogo.actividad` VARCHAR(300),
  catalogo VARCHAR(300),
  catalogo_codigo VARCHAR(100),
  id_subTipoCatalogo INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE VIEW view_cat_catalogo_actividad AS
  SELECT a.*, a.catalogo_codigo AS cat_catalogo_actividad_catalogo_codigo FROM cat_catalogo_actividad a;

CREATE TABLE cat_catalogo_bodega (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_catalogo INT,
  id_bodega INT,
  catalogo_bodega VARCHAR(300),
  existencia DOUBLE, costo DOUBLE, existenciaMaxima DOUBLE, existenciaMinima DOUBLE,
  disponible DOUBLE, enOrdenes DOUBLE, reservado DOUBLE,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);


-- ---------------------------------------------------------------- mantenimiento (equipos y contratos)

-- ---------------------------------------------------------------- servicio (reportes tecnicos, gastos)

-- ---------------------------------------------------------------- documentos e indicadores
CREATE TABLE doc_estadoTipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tipoDocumento INT,
  estadoTipoDocumento VARCHAR(200),
  estadoTipoDocumento_codigo VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE TABLE doc_documento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL DEFAULT 0,
  documento_codigo VARCHAR(100),
  id_estadoTipoDocumento INT,
  id_subtipoDocumento INT,
  prefijo VARCHAR(20),
  documento_numero INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT
);

-- doc_documento.ot: the OT part of a doc_documento (same id)
CREATE TABLE doc_documento_ot (
  id INT PRIMARY KEY,
  id_contrato INT
);

CREATE VIEW view_doc_documento_ot AS
  SELECT o.*, d.id_documento AS doc_documento_ot_id_documento, p.documento_codigo AS doc_documento_ot_doc_documento_padre_documento_codigo
  FROM doc_documento_ot o JOIN doc_documento d ON d.id = o.id LEFT JOIN doc_documento p ON p.id = d.id_documento;

-- the state changes of each document
CREATE TABLE doc_documento_estadoTipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT,
  id_estadoTipoDocumento INT,
  id_motivoestado INT NOT NULL DEFAULT 0,
  mensaje TEXT,
  fecha DATETIME,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);


-- ---------------------------------------------------------------- utilitario

-- ---------------------------------------------------------------- sincronizacion
-- id_tipoAutenticacion: 0 none, 1 Basic (usuario, clave), 2 token from urlAutenticacion; token caches the headers
CREATE TABLE syn_sistemaIntegrar (
  id INT AUTO_INCREMENT PRIMARY KEY,
  sistemaIntegrar VARCHAR(200),
  sistemaIntegrar_codigo VARCHAR(100),
  usuario VARCHAR(200),
  clave VARCHAR(200),
  token TEXT,
  urlAutenticacion VARCHAR(500),
  id_tipoAutenticacion INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

-- id_puntoIntegracion 0 = a root point, else the root it belongs to
CREATE TABLE syn_puntoIntegracion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_puntoIntegracion INT NOT NULL DEFAULT 0,
  puntoIntegracion VARCHAR(200),
  puntoIntegracion_codigo VARCHAR(100),
  id_sistemaIntegrar INT,
  tablaLocal VARCHAR(200),
  condicion VARCHAR(1000),
  urlConsumir VARCHAR(1000),
  metodo VARCHAR(10),
  mascaraJSON TEXT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

-- tipoDato 6 = URL placeholder, 5 = own column though campoEnlace is set
CREATE TABLE syn_campoIntegracion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_puntoIntegracion INT,
  campoIntegracion VARCHAR(200),
  campoLocal VARCHAR(300),
  campoEnlace VARCHAR(200),
  tablaAuxiliar VARCHAR(200),
  valorXDefecto VARCHAR(300),
  tipoDato INT NOT NULL DEFAULT 0,
  orden INT NOT NULL DEFAULT 0,
  esLlave INT NOT NULL DEFAULT 0,
  eid VARCHAR(10) DEFAULT '01'
);

-- idRolEstado: 0 the state that puts a document up for sending, 1 its state after a good send, 2 after a failed one
CREATE TABLE syn_puntoIntegracion_estadoTipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_puntoIntegracion INT,
  idRolEstado INT,
  id_estadoTipoDocumento INT
);


-- ---------------------------------------------------------------- click

-- ---------------------------------------------------------------- integraciones de clientes
CREATE TABLE gen_tipoServicio (
  id INT AUTO_INCREMENT PRIMARY KEY,
  tipoServicio VARCHAR(300),
  tipoServicio_codigo VARCHAR(100),
  tieneGarantia TINYINT(1) NOT NULL DEFAULT 0,
  diasGarantia INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE gen_configuracionServicio (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_tercero INT,
  id_tipoServicio INT,
  id_catalogo INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);


-- ---------------------------------------------------------------- notificaciones
