/* Company database: the bank position. Each bank account (CUENTAS_BANCARIAS, of the payables
   schema) belongs to a bank, is of an account type (the catalogs of the selection lists) and is
   kept in one currency; its movements make its balances. At a cut-off date an account's total
   balance is its deposits less its withdrawals dated up to then; a movement the bank had not yet
   applied by then (FECHA_APLIC_BANCO empty or later) is in transit; the available balance is the
   total less the deposits in transit (a withdrawal already counts when it is issued). Cancelled
   movements (CANCELADO 'S') count for nothing. */
ALTER TABLE CUENTAS_BANCARIAS
  ADD BANCO_ID        INTEGER REFERENCES BANCOS (BANCO_ID),
  ADD TIPO_CTABAN_ID  INTEGER REFERENCES TIPOS_CTAS_BAN (TIPO_CTABAN_ID),
  ADD MONEDA_ID       INTEGER REFERENCES MONEDAS (MONEDA_ID);

CREATE GENERATOR ID_MOVTOS_BAN;

/* Movements of an account: deposits (NATURALEZA 'D') and withdrawals ('R'), amounts positive. */
CREATE TABLE MOVTOS_BAN (
  MOVTO_BAN_ID       INTEGER NOT NULL PRIMARY KEY,
  CUENTA_BAN_ID      INTEGER NOT NULL REFERENCES CUENTAS_BANCARIAS (CUENTA_BAN_ID) ON DELETE CASCADE,
  FECHA              DATE NOT NULL,
  NATURALEZA         CHAR(1) NOT NULL CHECK (NATURALEZA IN ('D', 'R')),
  IMPORTE            NUMERIC(15,2) NOT NULL CHECK (IMPORTE >= 0),
  FECHA_APLIC_BANCO  DATE,
  CANCELADO          CHAR(1) DEFAULT 'N' NOT NULL CHECK (CANCELADO IN ('S', 'N'))
);
CREATE INDEX MOVTOS_BAN_CUENTA_FECHA ON MOVTOS_BAN (CUENTA_BAN_ID, FECHA);
