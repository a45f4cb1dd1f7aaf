/* Company database, accounting: the chart of accounts, the journal entries (pólizas) and their
   lines, the financial statements defined on them and the accounting preferences. The statements
   menu lists ESTADOS_FIN; the statement generator (stubs/GeneradorEdoFin) computes each statement's
   lines from the entries for the dates it is given.

   An account's amount for some dates is the sum of its entry lines dated within them, shown as
   debits less credits when its NATURALEZA is 'D' (assets, costs, expenses) and credits less debits
   when it is 'A' (liabilities, equity, income). A balance sheet (TIPO 'S') takes every entry up to
   each cut-off date; an income statement (TIPO 'R') the entries of each period. */

/* Identifiers of accounts, entries and their lines, and statements. */
CREATE GENERATOR ID_CONTABILIDAD;

/* Chart of accounts. */
CREATE TABLE CUENTAS_CO (
  CUENTA_ID   INTEGER NOT NULL PRIMARY KEY,
  CUENTA_PT   VARCHAR(30) NOT NULL UNIQUE,
  NOMBRE      VARCHAR(100) NOT NULL,
  NATURALEZA  CHAR(1) DEFAULT 'D' NOT NULL CHECK (NATURALEZA IN ('D', 'A'))
);

/* Journal entries and their lines (one account, a debit or a credit each). */
CREATE TABLE POLIZAS (
  POLIZA_ID    INTEGER NOT NULL PRIMARY KEY,
  FECHA        DATE NOT NULL,
  DESCRIPCION  VARCHAR(200) DEFAULT '' NOT NULL
);

CREATE INDEX POLIZAS_FECHA ON POLIZAS (FECHA);

CREATE TABLE POLIZAS_DET (
  POLIZA_DET_ID  INTEGER NOT NULL PRIMARY KEY,
  POLIZA_ID      INTEGER NOT NULL REFERENCES POLIZAS (POLIZA_ID) ON DELETE CASCADE,
  CUENTA_ID      INTEGER NOT NULL REFERENCES CUENTAS_CO (CUENTA_ID),
  CARGO          NUMERIC(15,2) DEFAULT 0 NOT NULL,
  ABONO          NUMERIC(15,2) DEFAULT 0 NOT NULL
);

/* Financial statements defined in accounting. TIPO: 'S' balance sheet (cut-off dates), 'R' income
   statement (periods). CONTENIDO: 'P' one date or period, 'C' two compared side by side. */
CREATE TABLE ESTADOS_FIN (
  ESTADO_FIN_ID  INTEGER NOT NULL PRIMARY KEY,
  NOMBRE         VARCHAR(100) NOT NULL,
  TIPO           CHAR(1) NOT NULL CHECK (TIPO IN ('S', 'R')),
  CONTENIDO      CHAR(1) DEFAULT 'P' NOT NULL CHECK (CONTENIDO IN ('P', 'C'))
);

/* A statement's lines, in RENGLON order. TIPO: 'E' a heading (TEXTO only), 'C' the amount of the
   account CUENTA_ID, 'S' the sum of the 'C' lines since the previous 'S', 'R' the result: credits
   less debits of all the 'C' lines above it (income less costs and expenses). */
CREATE TABLE ESTADOS_FIN_RENGLONES (
  ESTADO_FIN_ID  INTEGER NOT NULL REFERENCES ESTADOS_FIN (ESTADO_FIN_ID) ON DELETE CASCADE,
  RENGLON        INTEGER NOT NULL,
  TIPO           CHAR(1) DEFAULT 'C' NOT NULL CHECK (TIPO IN ('E', 'C', 'S', 'R')),
  TEXTO          VARCHAR(100) NOT NULL,
  CUENTA_ID      INTEGER REFERENCES CUENTAS_CO (CUENTA_ID),
  PRIMARY KEY (ESTADO_FIN_ID, RENGLON)
);

/* Accounting preferences (one row): the capture period, the dates a statement first opens with.
   Without the row the current month is taken. */
CREATE TABLE PREFERENCIAS_CONTABILIDAD (
  PREFERENCIAS_ID        INTEGER DEFAULT 1 NOT NULL PRIMARY KEY CHECK (PREFERENCIAS_ID = 1),
  FECHA_INI_PER_CAPTURA  DATE NOT NULL,
  FECHA_FIN_PER_CAPTURA  DATE NOT NULL
);
