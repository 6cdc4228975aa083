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

-- ---------------------------------------------------------------- nucleo (registro de peticiones, licencia, versiones)

-- ---------------------------------------------------------------- maestros

-- ---------------------------------------------------------------- catalogo, inventario y activos

-- ---------------------------------------------------------------- mantenimiento (equipos y contratos)

-- ---------------------------------------------------------------- servicio (reportes tecnicos, gastos)

-- ---------------------------------------------------------------- documentos e indicadores

-- ---------------------------------------------------------------- utilitario

-- ---------------------------------------------------------------- sincronizacion

-- ---------------------------------------------------------------- click

-- ---------------------------------------------------------------- integraciones de clientes

-- ---------------------------------------------------------------- notificaciones
