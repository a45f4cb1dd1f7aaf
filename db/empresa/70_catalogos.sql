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

/* The supplier card's purchases of the year: ORSP_CM_COMPRAS_PROV (10_cxp_inventarios.sql) reads the
   purchase documents (40_compras.sql) in local currency, as the purchase queries count them, rather
   than the payables charges. Purchase lines carry no taxes, so gross ('B') is net. */
SET TERM ^ ;
ALTER PROCEDURE ORSP_CM_COMPRAS_PROV (V_PROVEEDOR_ID INTEGER, V_FECHA_INI DATE, V_FECHA_FIN DATE,
  V_TIPO_COMPRA CHAR(1), V_OPCION1 CHAR(1), V_OPCION2 CHAR(1))
RETURNS (PROVEEDOR_ID INTEGER, COMPRA_IMPORTE NUMERIC(18,2))
AS
BEGIN
  PROVEEDOR_ID = V_PROVEEDOR_ID;
  SELECT COALESCE(SUM(IMPORTE), 0) FROM VISTA_COMPRAS
  WHERE PROVEEDOR_ID = :V_PROVEEDOR_ID AND FECHA BETWEEN :V_FECHA_INI AND :V_FECHA_FIN
  INTO :COMPRA_IMPORTE;
  SUSPEND;
END^
SET TERM ; ^

GRANT SELECT ON VISTA_COMPRAS TO PROCEDURE ORSP_CM_COMPRAS_PROV;
