/* Configuration database (CONFIG.FDB) of a connection: the companies whose databases lie in the
   same folder as <NOMBRE_CORTO>.FDB. Every user may read it; the server checks the password. */
CREATE GENERATOR ID_EMPRESAS;

CREATE TABLE EMPRESAS (
  EMPRESA_ID    INTEGER NOT NULL PRIMARY KEY,
  NOMBRE_CORTO  VARCHAR(30) NOT NULL UNIQUE,
  NOMBRE        VARCHAR(100) NOT NULL
);

GRANT SELECT ON EMPRESAS TO PUBLIC;
