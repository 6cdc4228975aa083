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
  usuario_codigo VARCHAR(100),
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
  tipo INT NOT NULL DEFAULT 1,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);


-- ---------------------------------------------------------------- catalogo, inventario y activos

-- ---------------------------------------------------------------- mantenimiento (equipos y contratos)

-- ---------------------------------------------------------------- servicio (reportes tecnicos, gastos)

-- ---------------------------------------------------------------- documentos e indicadores
-- A document's kind (enu_tipoDocumento: fixed ids, seeded) comes from its subtype; each kind is a view of
-- doc_documento (insertable), numbered per subtype from doc_subtipoDocumento.consecutivo.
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

CREATE TABLE doc_documento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_subtipoDocumento INT NOT NULL,
  id_estadoTipoDocumento INT,
  prefijo VARCHAR(20),
  documento_numero INT,
  documento_codigo VARCHAR(100),
  id_documento_origen INT,
  id_tercero_cliente INT,
  id_tercero_proveedor INT,
  diagnosticoInicial VARCHAR(4000),
  enTaller TINYINT(1) NOT NULL DEFAULT 0,
  id_motivoestado INT,
  id_equipo INT,
  id_sucursal INT,
  id_usuario_responsable INT,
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
  SELECT d.*, d.id_documento_origen AS id_documento, s.id_tipoDocumento AS doc_subtipoDocumento_id_tipoDocumento, s.subtipoDocumento_codigo AS doc_subtipoDocumento_subtipoDocumento_codigo,
    t.tipoDocumento_codigo AS doc_tipoDocumento_tipoDocumento_codigo, e.id_tipoDocumento AS doc_estadoTipoDocumento_id_tipoDocumento,
    e.estadoTipoDocumento_codigo AS doc_estadoTipoDocumento_estadoTipoDocumento_codigo, e.estadoTipoDocumento AS doc_estadoTipoDocumento_estadoTipoDocumento
  FROM doc_documento d JOIN doc_subtipoDocumento s ON s.id = d.id_subtipoDocumento JOIN doc_tipoDocumento t ON t.id = s.id_tipoDocumento
  LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento;
CREATE VIEW doc_documento_solicitud AS SELECT * FROM doc_documento WHERE id_subtipoDocumento IN (SELECT id FROM doc_subtipoDocumento WHERE id_tipoDocumento = 1);
CREATE VIEW doc_documento_ot AS SELECT * FROM doc_documento WHERE id_subtipoDocumento IN (SELECT id FROM doc_subtipoDocumento WHERE id_tipoDocumento = 2);
CREATE VIEW doc_documento_cotizacion AS SELECT * FROM doc_documento WHERE id_subtipoDocumento IN (SELECT id FROM doc_subtipoDocumento WHERE id_tipoDocumento = 3);
CREATE VIEW doc_documento_entrada AS SELECT * FROM doc_documento WHERE id_subtipoDocumento IN (SELECT id FROM doc_subtipoDocumento WHERE id_tipoDocumento = 4);
CREATE VIEW doc_documento_salida AS SELECT * FROM doc_documento WHERE id_subtipoDocumento IN (SELECT id FROM doc_subtipoDocumento WHERE id_tipoDocumento = 5);
CREATE VIEW doc_documento_gasto AS SELECT * FROM doc_documento WHERE id_subtipoDocumento IN (SELECT id FROM doc_subtipoDocumento WHERE id_tipoDocumento = 6);
CREATE VIEW doc_documento_alquiler AS SELECT * FROM doc_documento WHERE id_subtipoDocumento IN (SELECT id FROM doc_subtipoDocumento WHERE id_tipoDocumento = 7);

CREATE TABLE doc_itemDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL,
  item_codigo VARCHAR(100),
  item VARCHAR(500),
  cantidad DECIMAL(18,4) NOT NULL DEFAULT 0,
  valorUnitario DECIMAL(18,2) NOT NULL DEFAULT 0,
  valorTotal DECIMAL(18,2) NOT NULL DEFAULT 0,
  id_catalogo INT,
  itemDocumento VARCHAR(500),
  cantidadPlaneado DOUBLE NOT NULL DEFAULT 0,
  valorUnitarioPlaneado DOUBLE NOT NULL DEFAULT 0,
  totalPlaneado DOUBLE NOT NULL DEFAULT 0,
  cantidadEjecutado DOUBLE NOT NULL DEFAULT 0,
  totalEjecutado DOUBLE NOT NULL DEFAULT 0,
  id_usuario_creo INT,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- The states a document went through.
CREATE TABLE doc_documento_estadoTipoDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL,
  id_estadoTipoDocumento INT,
  mensaje VARCHAR(2000),
  motivoEstado_codigo VARCHAR(100),
  email VARCHAR(2000),
  id_motivoestado INT,
  notas VARCHAR(2000),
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
  documentoAtributo_codigo VARCHAR(50),
  id_opcionAtributo INT,
  id_usuario_creo INT,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE equ_opcionAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_atributo INT NOT NULL,
  opcionAtributo VARCHAR(200),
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

CREATE TABLE doc_evaluacion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_subtipoDocumento INT NOT NULL,
  evaluacion VARCHAR(200),
  evaluacion_codigo VARCHAR(100),
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE doc_pregunta (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_evaluacion INT NOT NULL,
  pregunta VARCHAR(1000),
  pregunta_codigo VARCHAR(100),
  orden INT NOT NULL DEFAULT 0,
  valor DECIMAL(18,2) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE doc_opcionRespuesta (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_pregunta INT NOT NULL,
  opcionRespuesta VARCHAR(500),
  opcionRespuesta_codigo VARCHAR(100),
  orden INT NOT NULL DEFAULT 0,
  valor DECIMAL(18,2) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- The spare parts suggested for an OT: those issued (stock-out documents) for the same equipment before.
DELIMITER //
CREATE PROCEDURE mob_repuestosSugeridos(IN p_idOt INT)
BEGIN
  SELECT i.item_codigo, MAX(i.item) AS item, SUM(i.cantidad) AS cantidad, COUNT(DISTINCT d.id) AS veces
  FROM doc_itemDocumento i JOIN doc_documento_salida d ON d.id = i.id_documento AND d.active = 1
  WHERE i.active = 1 AND d.id <> p_idOt AND d.id_equipo = (SELECT id_equipo FROM doc_documento WHERE id = p_idOt)
  GROUP BY i.item_codigo ORDER BY veces DESC, i.item_codigo;
END //
DELIMITER ;

-- Reports; those with esIndicador run their consulta (named parameters @nombre) as indicators.
CREATE TABLE rep_reporte (
  id INT AUTO_INCREMENT PRIMARY KEY,
  reporte VARCHAR(200),
  reporte_codigo VARCHAR(100),
  descripcion VARCHAR(1000),
  consulta TEXT,
  esIndicador TINYINT(1) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);


-- ---------------------------------------------------------------- utilitario
CREATE TABLE gen_moneda (
  id INT AUTO_INCREMENT PRIMARY KEY,
  moneda VARCHAR(100),
  moneda_codigo VARCHAR(10),
  trm DECIMAL(18,4) NOT NULL DEFAULT 1,
  fechaModificacion DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_modifico INT
);


-- ---------------------------------------------------------------- sincronizacion

-- ---------------------------------------------------------------- click
-- The work-order view under its dotted name, and the joined views the Click reports read.
CREATE VIEW `doc_documento.ot` AS SELECT * FROM doc_documento_ot;
CREATE VIEW view_doc_documentoAtributo AS
  SELECT a.*, c.atributo_codigo AS cat_atributo_atributo_codigo, d.documento_codigo AS doc_documento_documento_codigo
  FROM doc_documentoAtributo a LEFT JOIN cat_atributo c ON c.id = a.id_atributo LEFT JOIN doc_documento d ON d.id = a.id_documento;
CREATE TABLE doc_motivoestado (
  id INT AUTO_INCREMENT PRIMARY KEY,
  motivoestado VARCHAR(200),
  motivoestado_codigo VARCHAR(50),
  id_estadoTipoDocumento INT,
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE TABLE cat_catalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  catalogo VARCHAR(300),
  codigoInventario VARCHAR(100),
  id_subTipoCatalogo INT,
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE VIEW view_doc_itemDocumento AS
  SELECT i.*, c.codigoInventario AS cat_catalogo_codigoInventario, c.id_subTipoCatalogo AS cat_catalogo_id_subTipoCatalogo
  FROM doc_itemDocumento i LEFT JOIN cat_catalogo c ON c.id = i.id_catalogo;
CREATE TABLE cat_pruebaCheckList (
  id INT AUTO_INCREMENT PRIMARY KEY,
  pruebaCheckList VARCHAR(300),
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE TABLE `doc_documento.ot_pruebaCheckList` (
  id INT AUTO_INCREMENT PRIMARY KEY,
  `id_documento.ot` INT NOT NULL,
  id_pruebaCheckList INT NOT NULL,
  active TINYINT(1) NOT NULL DEFAULT 1,
  id_usuario_creo INT
);
CREATE VIEW view_equ_opcionAtributo AS
  SELECT o.*, c.atributo_codigo AS cat_atributo_atributo_codigo FROM equ_opcionAtributo o LEFT JOIN cat_atributo c ON c.id = o.id_atributo;
CREATE TABLE equ_equipoAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  equipoAtributo VARCHAR(4000),
  id_atributo INT NOT NULL DEFAULT 0,
  `id_documento.ot` INT,
  id_reporteTecnico INT,
  id_pruebaCheckList INT,
  id_equipo INT,
  fecha_ff DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE TABLE equ_falla (
  id INT AUTO_INCREMENT PRIMARY KEY,
  falla VARCHAR(200),
  falla_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE TABLE dis_evento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  evento VARCHAR(2000),
  id_falla INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE TABLE equ_trazabilidad (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT,
  id_reporteTecnico INT,
  id_equipo INT,
  id_evento INT,
  id_tipoTrazabilidad INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE TABLE ort_reporteTecnico (
  id INT AUTO_INCREMENT PRIMARY KEY,
  reporteTecnico_codigo VARCHAR(50),
  `id_documento.ot` INT,
  trabajos TEXT,
  recomendaciones TEXT,
  compromisos TEXT,
  comentario TEXT,
  numero VARCHAR(50),
  idmob VARCHAR(50),
  latitud VARCHAR(50),
  longitud VARCHAR(50),
  desde_fh DATETIME,
  horas DOUBLE,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  fechacreacion DATETIME DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE ort_programacion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_reportetecnico INT,
  `id_documento.ot` INT,
  `id_catalogo.actividad` INT,
  desde_fh DATETIME,
  duracion DOUBLE,
  hasta_h VARCHAR(5),
  programacion VARCHAR(100),
  id_tipoProgramacion INT,
  id_usuario INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE TABLE gen_firma (
  id INT AUTO_INCREMENT PRIMARY KEY,
  tabla VARCHAR(100) NOT NULL,
  idObjeto INT NOT NULL,
  archivo VARCHAR(500),
  origen VARCHAR(100),
  formato VARCHAR(50),
  fecha DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1,
  id_usuario_creo INT
);
CREATE TABLE gen_envioCorreo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  envioCorreo_codigo VARCHAR(50),
  estrategia INT NOT NULL DEFAULT 0,
  id_subtipoDocumento INT,
  id_estadoTipoDocumento INT,
  id_reporte INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE TABLE gen_tipoArchivo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  tipoArchivo VARCHAR(200),
  tipoArchivo_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE VIEW view_gen_archivo AS
  SELECT a.*, t.tipoArchivo_codigo AS gen_tipoArchivo_tipoArchivo_codigo FROM gen_archivo a LEFT JOIN gen_tipoArchivo t ON t.id = a.id_tipoArchivo;
CREATE TABLE syn_puntoIntegracion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  puntoIntegracion VARCHAR(500),
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE VIEW v_crearOthijaclick AS
  SELECT d.id, CASE WHEN e.estadoTipoDocumento_codigo IN ('CER', 'CERINC', 'FINALIZADO_EJECUTADO') THEN 'si' ELSE 'no' END AS crear
  FROM doc_documento d LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento;

-- ---------------------------------------------------------------- integraciones de clientes

-- ---------------------------------------------------------------- notificaciones
