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


-- ---------------------------------------------------------------- catalogo, inventario y activos

-- ---------------------------------------------------------------- mantenimiento (equipos y contratos)

-- ---------------------------------------------------------------- servicio (reportes tecnicos, gastos)

-- ---------------------------------------------------------------- documentos e indicadores

-- ---------------------------------------------------------------- utilitario

-- ---------------------------------------------------------------- sincronizacion

-- ---------------------------------------------------------------- click

-- ---------------------------------------------------------------- integraciones de clientes

-- ---------------------------------------------------------------- notificaciones
