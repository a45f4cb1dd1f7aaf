/* Company database: what the client card reads of a client beyond the columns of 20_consultas.sql
   and 50_cxc.sql: its contact, why it is suspended (ESTATUS 'S'), and the keys it is known by
   (a key names one client; its first key in order is the one shown). */
ALTER TABLE CLIENTES ADD CONTACTO1 VARCHAR(50);
ALTER TABLE CLIENTES ADD CAUSA_SUSP VARCHAR(100);

CREATE TABLE CLAVES_CLIENTES (
  CLAVE_CLIENTE  VARCHAR(20) NOT NULL PRIMARY KEY,
  CLIENTE_ID     INTEGER NOT NULL REFERENCES CLIENTES (CLIENTE_ID) ON DELETE CASCADE
);
CREATE INDEX CLAVES_CLIENTES_CLIENTE ON CLAVES_CLIENTES (CLIENTE_ID);
