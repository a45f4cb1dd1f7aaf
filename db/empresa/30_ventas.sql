/* Sales: the documents the sales queries (Ventas de un período, Ventas del año, Mayores ventas)
   read, the sellers they can be broken down by, and the view that gives every sales line in the
   company's currency.

   A sales document (DOCTOS_VE) is an invoice (TIPO_DOCTO 'F') or a return ('D') of a client,
   out of a warehouse, by a seller, in a currency at an exchange rate to the company's currency
   (TIPO_CAMBIO, 1 for the company's own). ES_PDV 'S' marks the documents that come from the point
   of sale. Its lines (DOCTOS_VE_DET) carry the article, the units and the line's amount before
   taxes in the document's currency (PRECIO_TOTAL_NETO). Cancelled documents (CANCELADO 'S') count
   for nothing. Ids come from ID_DOCTOS (documents and lines) and ID_CATALOGOS (sellers). */

CREATE TABLE VENDEDORES (
  VENDEDOR_ID  INTEGER NOT NULL PRIMARY KEY,
  NOMBRE       VARCHAR(50) NOT NULL
);

CREATE TABLE DOCTOS_VE (
  DOCTO_VE_ID  INTEGER NOT NULL PRIMARY KEY,
  TIPO_DOCTO   CHAR(1) DEFAULT 'F' NOT NULL CHECK (TIPO_DOCTO IN ('F', 'D')),
  FOLIO        VARCHAR(9) NOT NULL,
  FECHA        DATE NOT NULL,
  CLIENTE_ID   INTEGER NOT NULL REFERENCES CLIENTES (CLIENTE_ID),
  ALMACEN_ID   INTEGER NOT NULL REFERENCES ALMACENES (ALMACEN_ID),
  VENDEDOR_ID  INTEGER REFERENCES VENDEDORES (VENDEDOR_ID),
  MONEDA_ID    INTEGER NOT NULL REFERENCES MONEDAS (MONEDA_ID),
  TIPO_CAMBIO  NUMERIC(18,6) DEFAULT 1 NOT NULL CHECK (TIPO_CAMBIO > 0),
  ES_PDV       CHAR(1) DEFAULT 'N' NOT NULL CHECK (ES_PDV IN ('S', 'N')),
  CANCELADO    CHAR(1) DEFAULT 'N' NOT NULL CHECK (CANCELADO IN ('S', 'N'))
);
CREATE INDEX DOCTOS_VE_FECHA ON DOCTOS_VE (FECHA);

CREATE TABLE DOCTOS_VE_DET (
  DOCTO_VE_DET_ID    INTEGER NOT NULL PRIMARY KEY,
  DOCTO_VE_ID        INTEGER NOT NULL REFERENCES DOCTOS_VE (DOCTO_VE_ID) ON DELETE CASCADE,
  ARTICULO_ID        INTEGER NOT NULL REFERENCES ARTICULOS (ARTICULO_ID),
  UNIDADES           NUMERIC(18,5) NOT NULL,
  PRECIO_TOTAL_NETO  NUMERIC(15,2) NOT NULL
);

/* Every line of the live sales documents with what the queries filter and group by: units and
   amount in the company's currency (rounded to cents), both negative on returns. */
CREATE VIEW VENTAS_DET (FECHA, ES_PDV, CLIENTE_ID, TIPO_CLIENTE_ID, ZONA_CLIENTE_ID, ALMACEN_ID,
  VENDEDOR_ID, ARTICULO_ID, LINEA_ARTICULO_ID, GRUPO_LINEA_ID, UNIDADES, IMPORTE) AS
SELECT D.FECHA, D.ES_PDV, D.CLIENTE_ID, C.TIPO_CLIENTE_ID, C.ZONA_CLIENTE_ID, D.ALMACEN_ID,
  D.VENDEDOR_ID, R.ARTICULO_ID, A.LINEA_ARTICULO_ID, L.GRUPO_LINEA_ID,
  IIF(D.TIPO_DOCTO = 'D', -R.UNIDADES, R.UNIDADES),
  CAST(IIF(D.TIPO_DOCTO = 'D', -1, 1) * R.PRECIO_TOTAL_NETO * D.TIPO_CAMBIO AS NUMERIC(18,2))
FROM DOCTOS_VE D
JOIN DOCTOS_VE_DET R ON R.DOCTO_VE_ID = D.DOCTO_VE_ID
JOIN CLIENTES C ON C.CLIENTE_ID = D.CLIENTE_ID
JOIN ARTICULOS A ON A.ARTICULO_ID = R.ARTICULO_ID
LEFT JOIN LINEAS_ARTICULOS L ON L.LINEA_ARTICULO_ID = A.LINEA_ARTICULO_ID
WHERE D.CANCELADO = 'N';
