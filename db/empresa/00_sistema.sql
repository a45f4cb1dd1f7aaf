/* Company database: users of the application, their privileges, mail accounts and stored options. */
CREATE TABLE USUARIOS (
  USUARIO_ID  INTEGER NOT NULL PRIMARY KEY,
  NOMBRE      VARCHAR(31) NOT NULL UNIQUE
);

/* Any server user may see whether he is registered here; the rest needs the application's role. */
GRANT SELECT ON USUARIOS TO PUBLIC;

/* Privileges of a user in this company: C10 queries, C20 articles, C30 clients, C40 suppliers,
   C50 financial statements, and the finer codes each page checks. */
CREATE TABLE PRIVILEGIOS_USUARIOS (
  USUARIO_ID        INTEGER NOT NULL REFERENCES USUARIOS (USUARIO_ID) ON DELETE CASCADE,
  CLAVE_PRIVILEGIO  VARCHAR(10) NOT NULL,
  PRIMARY KEY (USUARIO_ID, CLAVE_PRIVILEGIO)
);

/* Accounts mail is sent from: the company's (no user) and each user's. */
CREATE TABLE CUENTAS_CORREO (
  CUENTA_CORREO_ID  INTEGER NOT NULL PRIMARY KEY,
  USUARIO_ID        INTEGER REFERENCES USUARIOS (USUARIO_ID) ON DELETE CASCADE,
  CORREO            VARCHAR(100) NOT NULL,
  NOMBRE            VARCHAR(100) DEFAULT '' NOT NULL
);

CREATE GENERATOR ID_USUARIOS;

/* Stored options: preferences of the company (\PreferenciasEmpresa) and of each user
   (\<Sistema>\<Usuario>\...), and saved queries as XML. */
CREATE TABLE OPCIONES (
  LLAVE   VARCHAR(250) NOT NULL,
  NOMBRE  VARCHAR(100) NOT NULL,
  VALOR   BLOB SUB_TYPE TEXT CHARACTER SET UTF8,
  PRIMARY KEY (LLAVE, NOMBRE)
);

/* Custom fields of an object (supplier, payables document, ...). */
CREATE TABLE CAMPOS_PARTICULARES (
  CLAVE_OBJETO  VARCHAR(40) NOT NULL,
  OBJETO_ID     INTEGER NOT NULL,
  NOMBRE_CAMPO  VARCHAR(31) NOT NULL,
  VALOR         VARCHAR(250),
  PRIMARY KEY (CLAVE_OBJETO, OBJETO_ID, NOMBRE_CAMPO)
);
