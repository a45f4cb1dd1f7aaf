/* Custom reports (ReportesPers). REPORTES_PERS (20_consultas.sql) names them; here, what the report
   engine runs for each: the query, the style of the page, its width in pixels and an image shown above
   the rows. */
ALTER TABLE REPORTES_PERS
  ADD CONSULTA BLOB SUB_TYPE TEXT CHARACTER SET UTF8,
  ADD ESTILO BLOB SUB_TYPE TEXT CHARACTER SET UTF8,
  ADD ANCHO INTEGER DEFAULT 600 NOT NULL,
  ADD IMAGEN BLOB SUB_TYPE BINARY;

/* Parameters of a custom report, in the order the page shows them. Without CAMPO the query takes the
   parameter as a query parameter named NOMBRE (and NOMBRE_2, the second value of ENTRE); with CAMPO the parameter filters that
   column of the query's rows with OPERADOR and the page offers "Todos" (MODIFICADOR: TODOS checked,
   FILTRA unchecked, SIEMPRE not offered). VALOR and VALOR2 are the default values as text: dd/MM/yyyy,
   dd/MM/yyyy HH:mm:ss, HH:mm:ss, numbers with '.', 'S'/'N', the items of a list separated by '|'. */
CREATE TABLE REPORTES_PERS_PARAMS (
  REPORTE_ID   INTEGER NOT NULL REFERENCES REPORTES_PERS (REPORTE_ID) ON DELETE CASCADE,
  POSICION     SMALLINT NOT NULL,
  NOMBRE       VARCHAR(31) NOT NULL,
  NOMBRE_IMP   VARCHAR(60) NOT NULL,
  TIPO         VARCHAR(10) NOT NULL CHECK (TIPO IN ('FECHA', 'FECHAHORA', 'NUMERO', 'ENTERO', 'SINO', 'TEXTO', 'TIEMPO')),
  OPERADOR     VARCHAR(12) DEFAULT '=' NOT NULL CHECK (OPERADOR IN ('=', '<>', '>', '>=', '<', '<=', 'COMIENZA', 'NO COMIENZA',
                 'EN', 'NO EN', 'ENTRE', 'NO ENTRE', 'VACIO', 'NO VACIO')),
  CAMPO        VARCHAR(31),
  MODIFICADOR  VARCHAR(8) DEFAULT 'FILTRA' NOT NULL CHECK (MODIFICADOR IN ('TODOS', 'FILTRA', 'SIEMPRE')),
  VALOR        VARCHAR(250),
  VALOR2       VARCHAR(250),
  PRIMARY KEY (REPORTE_ID, POSICION)
);
