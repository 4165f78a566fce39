-- Seed of the stand-in server (server.py runs it on a new database).
-- GLC_FIRMAS.FICHERO 'file:NAME' is replaced by server.py with the bytes of the file NAME beside this seed.
create table XW_USUARIOS (GERINI text, WEB text, EMPRESA text, USUARIO text, EMAIL text, PASSWORD text);
insert into XW_USUARIOS values
 ('GER1', 'WEB1', 'EMP1', 'ANA', 'ana@telmeno.test', 'clave1'),
 ('GER1', 'WEB2', 'EMP2', 'ANA', 'ana@telmeno.test', 'clave1'),
 ('GER2', 'WEB1', 'EMP1', 'LUIS', 'luis@telmeno.test', 'clave2');

create table GLC_APLICA (FACTRECI text);
insert into GLC_APLICA values ('S');

create table GI_DOCU_NOMBRE (IDOCU text primary key);
insert into GI_DOCU_NOMBRE values ('@ALBARAN'), ('CONTRATO'), ('NOMINA'), ('TICKET');

create table GLC_FIRMAS (IDENTI integer primary key, WEB text, EMPRESA text, FIRMA text, DESCRIPCION text,
 TIPOFIRMA text, FICHERO_TIPO text, FICHERO_SIZE integer, ACTIVO text, CLAVE text, FICHERO blob);
insert into GLC_FIRMAS values
 (1, 'WEB1', 'EMP1', 'FIRMA PRUEBAS', 'Certificado de pruebas', 'PFX', 'PFX', 0, 'S', 'telmeno', 'file:firma.pfx'),
 (2, 'WEB1', 'EMP1', 'FIRMA ANTIGUA', 'Certificado dado de baja', 'PFX', 'PFX', 0, 'N', 'telmeno', 'file:firma.pfx');

create table GLC_ZENBEVIK_CONFIG (WEB text, EMPRESA text, EMAIL text, HTTP_URL text);
insert into GLC_ZENBEVIK_CONFIG values
 ('WEB1', 'EMP1', 'ana@telmeno.test', 'http://127.0.0.1:8765/'),
 ('WEB1', 'EMP1', 'luis@telmeno.test', 'http://127.0.0.1:8765/');

-- PRESCAN settings per document type; FIRMA = GLC_FIRMAS.IDENTI of the PFX to sign with (null: no PFX).
create table GI_DOCU_CONFIG (IDOCU text primary key, IMAGEN_DPI text, IMAGEN_PIXEL text, IMAGEN_IFMT text,
 IMAGEN_ITIF text, IMAGEN_IJPG text, IMAGEN_OCR_DPI text, IMAGEN_OCR_PIXEL text, IMAGEN_OCR_IFMT text,
 IMAGEN_OCR_ITIF text, IMAGEN_OCR_IJPG text, FIRMA integer);
insert into GI_DOCU_CONFIG values
 ('@FACTURA', '200', 'True Color', 'JPG', 'LZW', '80', '200', 'True Color', 'JPG', 'LZW', '80', 1),
 ('@ALBARAN', '200', 'True Color', 'JPG', 'LZW', '80', '200', 'True Color', 'JPG', 'LZW', '80', null),
 ('CONTRATO', '200', 'True Color', 'JPG', 'LZW', '80', '', '', '', '', '', 1),
 ('NOMINA', '', '', '', '', '', '200', 'Gray Color', 'JPG', 'LZW', '80', null),
 ('TICKET', '', '', '', '', '', '', '', '', '', '', null);

create table XW_DOCUMENTOS (ID integer primary key autoincrement, OPE text, IDOCU text, WEB text, EMPRESA text,
 USUARIO text, EMAIL text, FIRMADA text, FECHA text);
