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
  idObjeto INT,
  tabla VARCHAR(100),
  archivo VARCHAR(500),
  archivo_codigo VARCHAR(200),
  descripcion VARCHAR(1000),
  esPrincipal TINYINT(1) NOT NULL DEFAULT 0,
  id_tipoArchivo INT,
  tamano BIGINT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT,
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
  fax VARCHAR(100),
  email VARCHAR(200),
  id_zona INT,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT
);
CREATE VIEW view_ter_sucursal AS
  SELECT s.*, t.tercero AS ter_tercero_tercero, t.tercero_nit AS ter_tercero_tercero_nit,
    t.tercero_nombreCorto AS ter_tercero_tercero_nombreCorto, t.tercero_codigo AS ter_tercero_tercero_codigo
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

CREATE TABLE gen_unidad (
  id INT AUTO_INCREMENT PRIMARY KEY,
  unidad VARCHAR(100),
  unidad_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

-- sections of attributes: the first three letters of the code say where they go (suc branch, equ main
-- equipment, cpt components); a component section names the family its models come from
CREATE TABLE cat_seccionAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  seccionAtributo VARCHAR(200),
  seccionAtributo_codigo VARCHAR(50) NOT NULL,
  id_familia INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE TABLE cat_atributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  atributo VARCHAR(200),
  atributo_codigo VARCHAR(100) NOT NULL DEFAULT '',
  tipo INT NOT NULL DEFAULT 1,
  id_tipoAtributo INT NOT NULL DEFAULT 1,
  id_seccionAtributo INT,
  esVariable TINYINT(1) NOT NULL DEFAULT 0,
  esObligatorio TINYINT(1) NOT NULL DEFAULT 0,
  valorMinimo DOUBLE NOT NULL DEFAULT 0,
  ValorMaximo DOUBLE NOT NULL DEFAULT 0,
  id_unidad INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);
CREATE VIEW view_cat_atributo AS
  SELECT a.*, s.seccionAtributo AS cat_seccionAtributo_seccionAtributo,
    s.seccionAtributo_codigo AS cat_seccionAtributo_seccionAtributo_codigo, u.unidad AS gen_unidad_unidad
  FROM cat_atributo a LEFT JOIN cat_seccionAtributo s ON s.id = a.id_seccionAtributo LEFT JOIN gen_unidad u ON u.id = a.id_unidad;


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

-- ---------------------------------------------------------------- catalogo, inventario y activos
-- the catalogue: one table; each kind (repuesto, equipo, actividad, tempario, producto, otro) is the set of
-- subtypes of one id_tipoCatalogo, read through its view view_cat_catalogo_<kind>
CREATE TABLE cat_subtipoCatalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  subtipoCatalogo VARCHAR(100),
  subtipoCatalogo_codigo VARCHAR(50),
  id_tipoCatalogo INT NOT NULL,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE cat_catalogo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  catalogo VARCHAR(300),
  catalogo_codigo VARCHAR(100),
  codigoInventario VARCHAR(100) UNIQUE,
  manejaHorometro TINYINT(1) NOT NULL DEFAULT 0,
  id_estadoTipoDocumento INT,
  descripcion VARCHAR(1000),
  id_subTipoCatalogo INT NOT NULL DEFAULT 0,
  id_familia INT NOT NULL DEFAULT 0,
  id_unidad INT NOT NULL DEFAULT 0,
  valor DECIMAL(18,4) NOT NULL DEFAULT 0,
  costo DECIMAL(18,4) NOT NULL DEFAULT 0,
  tiempo DECIMAL(18,4) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  fecha_creo DATETIME DEFAULT CURRENT_TIMESTAMP,
  id_usuario_modifico INT
);
CREATE VIEW view_cat_catalogo AS
  SELECT c.*, s.subtipoCatalogo AS cat_subtipoCatalogo_subtipoCatalogo, s.id_tipoCatalogo AS cat_subtipoCatalogo_id_tipoCatalogo
  FROM cat_catalogo c LEFT JOIN cat_subtipoCatalogo s ON s.id = c.id_subTipoCatalogo;
CREATE VIEW view_cat_catalogo_repuesto AS
  SELECT c.*, c.catalogo AS `catalogo.repuesto`, c.id_familia AS cat_catalogo_repuesto_id_familia
  FROM cat_catalogo c JOIN cat_subtipoCatalogo s ON s.id = c.id_subTipoCatalogo WHERE s.id_tipoCatalogo = 1;
CREATE VIEW view_cat_catalogo_equipo AS
  SELECT c.*, c.catalogo AS `catalogo.equipo`, c.id_familia AS cat_catalogo_equipo_id_familia
  FROM cat_catalogo c JOIN cat_subtipoCatalogo s ON s.id = c.id_subTipoCatalogo WHERE s.id_tipoCatalogo = 2;
CREATE VIEW view_cat_catalogo_actividad AS
  SELECT c.*, c.catalogo AS `catalogo.actividad`, c.id_familia AS cat_catalogo_actividad_id_familia, c.catalogo_codigo AS cat_catalogo_actividad_catalogo_codigo
  FROM cat_catalogo c JOIN cat_subtipoCatalogo s ON s.id = c.id_subTipoCatalogo WHERE s.id_tipoCatalogo = 3;
CREATE VIEW view_cat_catalogo_tempario AS
  SELECT c.*, c.catalogo AS `catalogo.tempario`, c.id_familia AS cat_catalogo_tempario_id_familia
  FROM cat_catalogo c JOIN cat_subtipoCatalogo s ON s.id = c.id_subTipoCatalogo WHERE s.id_tipoCatalogo = 4;
CREATE VIEW view_cat_catalogo_producto AS
  SELECT c.*, c.catalogo AS `catalogo.producto`, c.id_familia AS cat_catalogo_producto_id_familia
  FROM cat_catalogo c JOIN cat_subtipoCatalogo s ON s.id = c.id_subTipoCatalogo WHERE s.id_tipoCatalogo = 5;
CREATE VIEW view_cat_catalogo_otro AS
  SELECT c.*, c.catalogo AS `catalogo.otro`, c.id_familia AS cat_catalogo_otro_id_familia
  FROM cat_catalogo c JOIN cat_subtipoCatalogo s ON s.id = c.id_subTipoCatalogo WHERE s.id_tipoCatalogo = 6;

-- stock of a catalogue item in a warehouse
CREATE TABLE cat_catalogo_bodega (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_catalogo INT NOT NULL,
  id_bodega INT NOT NULL,
  catalogo_bodega VARCHAR(300),
  existencia DECIMAL(18,4) NOT NULL DEFAULT 0,
  existenciaMinima DECIMAL(18,4) NOT NULL DEFAULT 0,
  existenciaMaxima DECIMAL(18,4) NOT NULL DEFAULT 0,
  disponible DECIMAL(18,4) NOT NULL DEFAULT 0,
  enOrdenes DECIMAL(18,4) NOT NULL DEFAULT 0,
  reservado DECIMAL(18,4) NOT NULL DEFAULT 0,
  costo DECIMAL(18,4) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT,
  UNIQUE (id_catalogo, id_bodega)
);

-- asset survey checklists: a branch's list has the code PLA-<tercero_codigo> of its third party
CREATE TABLE cat_pruebaCheckList (
  id INT AUTO_INCREMENT PRIMARY KEY,
  pruebaCheckList VARCHAR(200),
  pruebaCheckList_codigo VARCHAR(100),
  esInicio TINYINT(1) NOT NULL DEFAULT 0,
  activo TINYINT(1) NOT NULL DEFAULT 1,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

-- pruebaCheckList_atributo: the attribute's default value in the list
CREATE TABLE cat_pruebaCheckList_atributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_pruebaCheckList INT NOT NULL,
  id_atributo INT NOT NULL,
  pruebaCheckList_atributo VARCHAR(500) NOT NULL DEFAULT '',
  orden INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

DELIMITER //
-- the items of the checklist of a branch (that of its third party), by section and order
CREATE PROCEDURE cat_pruebaCheckList_itemsListaAllenar_sucursal(IN p_idSucursal INT)
BEGIN
  SELECT l.id + 0 AS id_lista, a.id + 0 AS id, sa.seccionAtributo_codigo AS seccion_codigo, sa.id + 0 AS id_seccionAtributo,
    sa.id_familia, COALESCE(f.familia, '') AS familia
  FROM cat_pruebaCheckList l
  JOIN cat_pruebaCheckList_atributo la ON la.id_pruebaCheckList = l.id AND la.active = 1
  JOIN cat_atributo a ON a.id = la.id_atributo
  JOIN cat_seccionAtributo sa ON sa.id = a.id_seccionAtributo
  LEFT JOIN gen_familia f ON f.id = sa.id_familia
  WHERE l.activo = 1 AND l.active = 1 AND l.pruebaCheckList_codigo = CONCAT('PLA-',
    (SELECT t.tercero_codigo FROM ter_sucursal s JOIN ter_tercero t ON t.id = s.id_tercero WHERE s.id = p_idSucursal))
  ORDER BY sa.id, la.orden, la.id;
END //
-- the same for the branch of a work order
CREATE PROCEDURE cat_pruebaCheckList_itemsListaAllenar_ot(IN p_idOT INT)
BEGIN
  DECLARE v_idSucursal INT;
  SELECT id_sucursal INTO v_idSucursal FROM doc_documento_ot WHERE id = p_idOT;
  CALL cat_pruebaCheckList_itemsListaAllenar_sucursal(v_idSucursal);
END //
DELIMITER ;


-- The catalogue items a work order of a service type may carry, per client (0 = all); esGarantia marks the
-- activity a reopened (warranty) work order of that service type carries.
CREATE TABLE cat_catalogo_tipoServicio (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_catalogo INT NOT NULL,
  id_tipoServicio INT NOT NULL,
  id_tercero INT NOT NULL DEFAULT 0,
  esGarantia TINYINT(1) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- ---------------------------------------------------------------- mantenimiento (equipos y contratos)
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
  fechaPuestaMarcha_fh DATETIME,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  fecha_creo DATETIME DEFAULT CURRENT_TIMESTAMP,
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
  fecha_ff DATETIME DEFAULT CURRENT_TIMESTAMP,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT,
  id_usuario_modifico INT,
  fechaModificacion DATETIME
);
-- the current (active) values of the equipment's attributes, with their joined columns
CREATE VIEW view_equ_equipoAtributo AS
  SELECT ea.*, a.atributo AS cat_atributo_atributo, e.id_sucursal AS equ_equipo_id_sucursal, e.equipo_serial AS equ_equipo_equipo_serial,
    e.equipo AS equ_equipo_equipo
  FROM equ_equipoAtributo ea LEFT JOIN cat_atributo a ON a.id = ea.id_atributo LEFT JOIN equ_equipo e ON e.id = ea.id_equipo
  WHERE ea.active = 1;

CREATE TABLE equ_estadoEquipo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  estadoEquipo VARCHAR(100),
  estadoEquipo_codigo VARCHAR(50),
  activo TINYINT(1) NOT NULL DEFAULT 1,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

CREATE VIEW view_equ_equipo AS
  SELECT e.*, s.sucursal AS ter_sucursal_sucursal, c.catalogo AS cat_catalogo_equipo_catalogo,
    es.estadoEquipo AS equ_estadoEquipo_estadoEquipo, es.activo AS equ_estadoEquipo_activo, t.tercero AS ter_tercero_tercero
  FROM equ_equipo e LEFT JOIN ter_sucursal s ON s.id = e.id_sucursal LEFT JOIN cat_catalogo c ON c.id = e.id_catalogo_equipo
    LEFT JOIN equ_estadoEquipo es ON es.id = e.id_estadoEquipo LEFT JOIN ter_tercero t ON t.id = e.id_tercero;

DELIMITER //
-- inactivates an equipment and, for a main one, its components
CREATE PROCEDURE equ_equipo_inactivarEquipo(IN p_idEquipo INT)
BEGIN
  UPDATE equ_equipo SET active = 0 WHERE id = p_idEquipo OR id_equipo = p_idEquipo;
  SELECT ROW_COUNT() AS inactivados;
END //
-- the checklist attributes of an equipment for the survey, by section (and for components by component):
-- suc/equ: those of the list's sections with that code, for the main equipment p_idEquipo; cpt: for each active
-- component of p_idEquipo, those of the cpt sections it has inventory values in (ids as expressions: a reader
-- marks primary key columns, and DataTable.Load would keep one row per key)
CREATE PROCEDURE equ_equipoAtributo_levantamientoActivos(IN p_idEquipo INT, IN p_idCheckList INT, IN p_codSeccion VARCHAR(10), IN p_eid VARCHAR(10), IN p_idSucursal INT)
BEGIN
  IF p_codSeccion = 'cpt' THEN
    SELECT la.id_atributo, e.id + 0 AS id_equipo, e.equipo AS equ_equipo_equipo, COALESCE(f.familia, '') AS familia,
      sa.id_familia, sa.id + 0 AS cat_atributo_id_seccionAtributo, sa.seccionAtributo AS seccion, sa.seccionAtributo_codigo AS seccion_codigo
    FROM equ_equipo e
    JOIN cat_seccionAtributo sa ON sa.id IN (SELECT a2.id_seccionAtributo FROM equ_equipoAtributo ea JOIN cat_atributo a2 ON a2.id = ea.id_atributo
      WHERE ea.id_equipo = e.id AND ea.active = 1 AND ea.`id_documento.ot` = 0 AND ea.id_reporteTecnico = 0)
    JOIN cat_atributo a ON a.id_seccionAtributo = sa.id
    JOIN cat_pruebaCheckList_atributo la ON la.id_atributo = a.id AND la.id_pruebaCheckList = p_idCheckList AND la.active = 1
    LEFT JOIN gen_familia f ON f.id = sa.id_familia
    WHERE e.id_equipo = p_idEquipo AND e.active = 1 AND sa.seccionAtributo_codigo LIKE 'cpt%'
    ORDER BY sa.id, e.id, la.orden, la.id;
  ELSE
    SELECT la.id_atributo, e.id + 0 AS id_equipo, e.equipo AS equ_equipo_equipo, COALESCE(f.familia, '') AS familia,
      sa.id_familia, sa.id + 0 AS cat_atributo_id_seccionAtributo, sa.seccionAtributo AS seccion, sa.seccionAtributo_codigo AS seccion_codigo
    FROM equ_equipo e
    JOIN cat_pruebaCheckList_atributo la ON la.id_pruebaCheckList = p_idCheckList AND la.active = 1
    JOIN cat_atributo a ON a.id = la.id_atributo
    JOIN cat_seccionAtributo sa ON sa.id = a.id_seccionAtributo
    LEFT JOIN gen_familia f ON f.id = sa.id_familia
    WHERE e.id = p_idEquipo AND sa.seccionAtributo_codigo LIKE CONCAT(p_codSeccion, '%')
    ORDER BY sa.id, la.orden, la.id;
  END IF;
END //
-- keeps for a work order (and its technical report) a copy of the inventory values of the equipments listed
-- (comma separated), replacing an earlier copy; answers the text to add to the reply
CREATE PROCEDURE equ_equipoAtributo_generarHistoria(IN p_idsEquipos VARCHAR(4000), IN p_idOT INT, IN p_idReporteTecnico INT, IN p_idUsuario INT)
BEGIN
  UPDATE equ_equipoAtributo SET active = 0, id_usuario_modifico = p_idUsuario, fechaModificacion = NOW()
  WHERE FIND_IN_SET(id_equipo, p_idsEquipos) AND `id_documento.ot` = p_idOT AND id_reporteTecnico = p_idReporteTecnico;
  INSERT INTO equ_equipoAtributo (id_equipo, id_atributo, equipoAtributo, id_opcionAtributo, id_pruebaCheckList,
    id_reporteTecnico, `id_documento.ot`, fecha_ff, active, uid, eid, id_usuario_creo)
  SELECT id_equipo, id_atributo, equipoAtributo, id_opcionAtributo, id_pruebaCheckList, p_idReporteTecnico, p_idOT, NOW(), 1, uid, eid, p_idUsuario
  FROM equ_equipoAtributo
  WHERE FIND_IN_SET(id_equipo, p_idsEquipos) AND `id_documento.ot` = 0 AND id_reporteTecnico = 0 AND active = 1;
  SELECT '' AS historia;
END //
DELIMITER ;

-- events sent by devices
CREATE TABLE dis_evento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  codigo VARCHAR(100),
  evento VARCHAR(1000),
  id_falla INT,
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

-- the systems (parts grouped by function) of an equipment
CREATE TABLE equ_sistema (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_equipo INT NOT NULL,
  sistema VARCHAR(200),
  sistema_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1
);

-- the time scheduled on an OT; rows of a technical report carry its id
CREATE TABLE ort_programacion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_reporteTecnico INT NOT NULL DEFAULT 0,
  id_reporteTecnico_origen INT NOT NULL DEFAULT 0,
  `id_documento.ot` INT NOT NULL DEFAULT 0,
  id_catalogo_actividad INT NOT NULL DEFAULT 0,
  desde_fh DATETIME,
  duracion DOUBLE NOT NULL DEFAULT 0,
  hasta_h VARCHAR(5),
  programacion VARCHAR(200),
  id_tipoProgramacion INT NOT NULL DEFAULT 0,
  id_usuario INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

-- the general parameters (gen_parametroGeneral) the code reads by name and module
CREATE TABLE gen_parametroGeneral (
  id INT AUTO_INCREMENT PRIMARY KEY,
  parametroGeneral VARCHAR(100) NOT NULL,
  modulo VARCHAR(50) NOT NULL,
  valor VARCHAR(1000),
  eid VARCHAR(10) DEFAULT '01'
);

-- the contract path of planearOTpreventivaConSP: the items of an OT from the contract equipment of its visits
DELIMITER //
CREATE PROCEDURE cnt_planearOT(IN p_idOT INT)
BEGIN
  INSERT INTO doc_itemDocumento (id_documento, item_codigo, item, cantidad, valorUnitario, valorTotal)
  SELECT p_idOT, c.codigoInventario, CONCAT('Visita ', DATE_FORMAT(v.fecha_ff, '%Y-%m-%d')), 1, ce.valor, ce.valor
  FROM cnt_visitaFija v JOIN cnt_contratoEquipo ce ON ce.id = v.id_contratoEquipo LEFT JOIN cat_catalogo c ON c.id = ce.id_catalogo
  WHERE v.`id_documento.ot` = p_idOT AND v.active = 1
    AND NOT EXISTS (SELECT 1 FROM doc_itemDocumento i WHERE i.id_documento = p_idOT AND i.active = 1 AND i.item = CONCAT('Visita ', DATE_FORMAT(v.fecha_ff, '%Y-%m-%d')));
END //
DELIMITER ;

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

-- ---------------------------------------------------------------- servicio (reportes tecnicos, gastos)
CREATE TABLE doc_prioridadDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  prioridadDocumento VARCHAR(100),
  prioridadDocumento_codigo VARCHAR(50),
  id_tipoDocumento INT,
  tiempoRespuesta INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE doc_pendienteDocumento (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT,
  id_tipoDocumento INT,
  id_catalogo INT,
  id_reporteTecnico INT,
  cantidad DOUBLE,
  pendienteDocumento VARCHAR(500),
  active TINYINT(1) NOT NULL DEFAULT 1,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE gas_detalleGasto (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT NOT NULL,
  id_catalogo INT,
  cantidad DOUBLE,
  valor DOUBLE,
  detalleGasto VARCHAR(1000),
  id_usuario_creo INT
);

CREATE TABLE mob_plantillaListaChequeo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_pruebaCheckList INT NOT NULL,
  id_atributo INT NOT NULL,
  id_subtipoDocumento INT,
  orden INT NOT NULL DEFAULT 0,
  esDependiente TINYINT(1) NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE `doc_documento.ot_pruebaCheckList` (
  id INT AUTO_INCREMENT PRIMARY KEY,
  `id_documento.ot` INT NOT NULL,
  id_pruebaCheckList INT NOT NULL,
  active TINYINT(1) NOT NULL DEFAULT 1,
  id_usuario_creo INT
);

CREATE TABLE equ_trazabilidad (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_documento INT,
  id_reporteTecnico INT,
  horometro DOUBLE,
  id_equipo INT,
  id_estadoEquipo INT,
  id_evento INT,
  id_tipoTrazabilidad INT,
  id_tercero INT,
  id_sucursal INT,
  fecha_ff DATETIME,
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  id_usuario_creo INT
);

CREATE TABLE ort_reporteTecnico (
  id INT AUTO_INCREMENT PRIMARY KEY,
  reporteTecnico_codigo VARCHAR(50),
  `id_documento.ot` INT,
  id_documento_gasto INT,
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

CREATE TABLE ort_evaluacion (
  id INT AUTO_INCREMENT PRIMARY KEY,
  `id_documento.ot` INT NOT NULL,
  fecha DATETIME,
  calificacion INT,
  observacion VARCHAR(2000),
  evaluacion TEXT,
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
  destinatarios VARCHAR(2000),
  asunto VARCHAR(500),
  active TINYINT(1) NOT NULL DEFAULT 1
);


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
  id_documento INT NOT NULL DEFAULT 0,
  id_contrato INT,
  id_tercero_cliente INT,
  id_tercero_proveedor INT,
  diagnosticoInicial TEXT,
  enTaller TINYINT(1) NOT NULL DEFAULT 0,
  id_motivoestado INT,
  id_equipo INT,
  id_sucursal INT,
  id_usuario_responsable INT,
  motivoServicio VARCHAR(2000),
  id_zona INT,
  id_sistema INT,
  telefono VARCHAR(100),
  direccionUbicacion VARCHAR(500),
  contacto VARCHAR(200),
  documento_ot VARCHAR(1000),
  fechaSugerida_fh DATETIME,
  direccion VARCHAR(300),
  solicitante VARCHAR(200),
  id_departamentoSolicitud INT,
  id_tipoServicio INT,
  solucionTelefonica TINYINT(1) NOT NULL DEFAULT 0,
  observaciones VARCHAR(4000),
  mensajeEstado VARCHAR(2000),
  fecha_fh DATETIME DEFAULT CURRENT_TIMESTAMP,
  valorTotal DECIMAL(18,2) NOT NULL DEFAULT 0,
  fecha_ff DATETIME,
  fechaLimite_fh DATETIME,
  id_prioridadDocumento INT,
  documento VARCHAR(500),
  id_moneda INT,
  id_usuario_solicitante INT,
  concepto VARCHAR(2000),
  uid VARCHAR(100),
  eid VARCHAR(10) DEFAULT '01',
  active TINYINT(1) NOT NULL DEFAULT 1,
  id_usuario_creo INT,
  id_usuario_modifico INT,
  fecha_creo DATETIME DEFAULT CURRENT_TIMESTAMP
);
CREATE VIEW view_doc_documento AS
  SELECT d.*, d.prefijo AS doc_documento_prefijo, d.documento_numero AS doc_documento_documento_numero,
    s.id_tipoDocumento AS doc_subtipoDocumento_id_tipoDocumento, s.subtipoDocumento_codigo AS doc_subtipoDocumento_subtipoDocumento_codigo,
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
  id_motivoestado INT NOT NULL DEFAULT 0,
  email VARCHAR(2000),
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
  documentoAtributo_codigo VARCHAR(50) DEFAULT '',
  id_opcionAtributo INT,
  id_usuario_creo INT,
  active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE equ_opcionAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_atributo INT NOT NULL,
  opcionAtributo VARCHAR(200),
  opcionAtributo_codigo VARCHAR(50),
  orden INT NOT NULL DEFAULT 0,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

-- The attributes an option of a value list makes show.
CREATE TABLE cat_atributo_opcionAtributo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  id_opcionAtributo INT NOT NULL,
  id_atributo INT NOT NULL,
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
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


-- Requests (kind 1) with their joined columns.
CREATE VIEW view_doc_documento_solicitud AS
  SELECT d.*, d.prefijo AS doc_documento_solicitud_prefijo, d.documento_numero AS doc_documento_solicitud_documento_numero,
    e.estadoTipoDocumento AS doc_estadoTipoDocumento_estadoTipoDocumento, dep.departamentoSolicitud AS ort_departamentoSolicitud_departamentoSolicitud
  FROM doc_documento d JOIN doc_subtipoDocumento s ON s.id = d.id_subtipoDocumento AND s.id_tipoDocumento = 1
  LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento LEFT JOIN ort_departamentoSolicitud dep ON dep.id = d.id_departamentoSolicitud;

-- ---------------------------------------------------------------- utilitario
CREATE TABLE gen_config (
  id INT AUTO_INCREMENT PRIMARY KEY,
  config VARCHAR(100) NOT NULL,
  modulo VARCHAR(50) NOT NULL,
  valor VARCHAR(2000),
  descripcion VARCHAR(500),
  active TINYINT(1) NOT NULL DEFAULT 1,
  eid VARCHAR(10) DEFAULT '01'
);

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

-- the logged requests marked to be sent again (s_marcarRespuestaPeticion with reenviar) that have not worked yet
CREATE VIEW v_peticionesReenviar AS
  SELECT id, url AS URLlimpia, rutaJSON
  FROM seg_registroPeticion
  WHERE reenviar = 1 AND (esExitosa = 0 OR esExitosa IS NULL) AND active = 1 AND url IS NOT NULL AND rutaJSON IS NOT NULL;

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
CREATE VIEW view_doc_itemDocumento AS
  SELECT i.*, c.codigoInventario AS cat_catalogo_codigoInventario, c.id_subTipoCatalogo AS cat_catalogo_id_subTipoCatalogo
  FROM doc_itemDocumento i LEFT JOIN cat_catalogo c ON c.id = i.id_catalogo;
CREATE VIEW view_equ_opcionAtributo AS
  SELECT o.*, c.atributo_codigo AS cat_atributo_atributo_codigo FROM equ_opcionAtributo o LEFT JOIN cat_atributo c ON c.id = o.id_atributo;
CREATE TABLE equ_falla (
  id INT AUTO_INCREMENT PRIMARY KEY,
  falla VARCHAR(200),
  falla_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1
);
CREATE TABLE gen_tipoArchivo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  tipoArchivo VARCHAR(200),
  tipoArchivo_codigo VARCHAR(50),
  active TINYINT(1) NOT NULL DEFAULT 1
);
-- the files in force (active), with their type's code
CREATE VIEW view_gen_archivo AS
  SELECT a.*, t.tipoArchivo_codigo AS gen_tipoArchivo_tipoArchivo_codigo FROM gen_archivo a LEFT JOIN gen_tipoArchivo t ON t.id = a.id_tipoArchivo
  WHERE a.active = 1;
-- Whether a Click corrective plan creates a child work order ('si': the OT is in a final state) or only keeps its files.
CREATE VIEW v_crearOthijaclick AS
  SELECT d.id, CASE WHEN e.esFinal = 1 THEN 'si' ELSE 'no' END AS crear
  FROM doc_documento d LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento;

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

-- the OTs with their parent document (id_documento), as the synchronisation filters them, and their joined columns;
-- an OT's code is its prefix-number when it was given none
CREATE VIEW view_doc_documento_ot AS
  SELECT o.*, o.id_documento AS doc_documento_ot_id_documento, p.documento_codigo AS doc_documento_ot_doc_documento_padre_documento_codigo,
    o.prefijo AS doc_documento_ot_prefijo, o.documento_numero AS doc_documento_ot_documento_numero, COALESCE(o.documento_codigo, CONCAT(o.prefijo, '-', o.documento_numero)) AS doc_documento_ot_documento_codigo,
    e.estadoTipoDocumento AS doc_estadoTipoDocumento_estadoTipoDocumento, ts.tipoServicio AS gen_tipoServicio_tipoServicio,
    dep.departamentoSolicitud_codigo AS ort_departamentoSolicitud_departamentoSolicitud_codigo
  FROM doc_documento_ot o LEFT JOIN doc_documento p ON p.id = o.id_documento
    LEFT JOIN doc_estadoTipoDocumento e ON e.id = o.id_estadoTipoDocumento LEFT JOIN gen_tipoServicio ts ON ts.id = o.id_tipoServicio
    LEFT JOIN ort_departamentoSolicitud dep ON dep.id = o.id_departamentoSolicitud;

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
    SELECT COALESCE(d.documento_codigo, CONCAT(d.prefijo, '-', d.documento_numero)) AS documento_codigo, d.fecha_fh, ts.tipoServicio, e.estadoTipoDocumento AS estado, d.motivoServicio, eq.equipo_codigo
    FROM doc_documento d JOIN doc_subtipoDocumento s ON s.id = d.id_subtipoDocumento AND s.id_tipoDocumento = 2
    LEFT JOIN gen_tipoServicio ts ON ts.id = d.id_tipoServicio LEFT JOIN doc_estadoTipoDocumento e ON e.id = d.id_estadoTipoDocumento
    LEFT JOIN equ_equipo eq ON eq.id = d.id_equipo
    WHERE d.id_sucursal = v_id AND d.active = 1 ORDER BY d.fecha_fh DESC;
    SELECT v.fecha_ff, eq.equipo_codigo, eq.equipo, c.contrato, COALESCE(ot.documento_codigo, CONCAT(ot.prefijo, '-', ot.documento_numero)) AS ot
    FROM cnt_visitaFija v JOIN cnt_contratoEquipo ce ON ce.id = v.id_contratoEquipo JOIN cnt_contrato c ON c.id = ce.id_contrato
    JOIN equ_equipo eq ON eq.id = ce.id_equipo LEFT JOIN doc_documento ot ON ot.id = v.`id_documento.ot`
    WHERE eq.id_sucursal = v_id AND v.active = 1 ORDER BY v.fecha_ff;
    SELECT eq.equipo_codigo, eq.equipo, eq.equipo_serial, es.estadoEquipo AS estado, p.equipo_codigo AS equipo_padre
    FROM equ_equipo eq LEFT JOIN equ_estadoEquipo es ON es.id = eq.id_estadoEquipo LEFT JOIN equ_equipo p ON p.id = eq.id_equipo
    WHERE eq.id_sucursal = v_id AND eq.active = 1 ORDER BY eq.equipo_codigo;
  END IF;
END //

-- The catalogue code (codigoInventario) of the warranty activity for reopening a work order: the one of its service
-- type, else the general one.
CREATE FUNCTION f_asis_actividadGarantia(p_idOT INT) RETURNS VARCHAR(100) READS SQL DATA
RETURN (SELECT c.codigoInventario FROM cat_catalogo_tipoServicio ct JOIN cat_catalogo c ON c.id = ct.id_catalogo
  WHERE ct.esGarantia = 1 AND ct.active = 1 AND ct.id_tipoServicio IN (0, (SELECT d.id_tipoServicio FROM doc_documento d WHERE d.id = p_idOT))
  ORDER BY ct.id_tipoServicio DESC, ct.id LIMIT 1) //
DELIMITER ;


-- ---------------------------------------------------------------- notificaciones
