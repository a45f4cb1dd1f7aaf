/*
 * Serves a page that shows an article's stock by warehouse, its price lists, its recent purchase
 * prices and its volume-discount policies, and can mail that page as an HTML attachment.
 * ActionInicial builds a new model, checks privileges, loads the article into session and fills
 * every section from the database. The other actions take the posted model, check privileges again
 * and refill it through CargarDatosEnPantalla, mostly from DataTables cached in session so that
 * paging does not query again. Each section is filled only when the user holds its privilege code,
 * and the purchase filter is saved as per-user options that LlenarPreciosCompras reads back on
 * every fill. Mailing takes two requests: ActionEnviarCorreo prepares a mail controller and keeps
 * it in session, and ActionProcesarEnviarCorreo sends through it.
 */
#region
using System;
using System.Configuration;
using System.Data;
using System.Collections.Generic;
using System.Web.Mvc;
using BrilalinComunMVC.Controllers;
using EvbeRix.ViewModels;
using BrilalinVentas;
using BrilalinCompras;
using AllaVo;
using DorreRel;
using BrilalinComun;
using BrilalinComunWeb;
using System.IO;
#endregion

namespace EvbeRix.Controllers
{
    public class ExistenciasPreciosController : TmspController
    {
        /// <summary>
        /// Page size for the warehouse and purchase grids. ActionEnviarCorreo passes int.MaxValue
        /// instead, so the mailed copy holds every row on one page.
        /// </summary>
        private const int cRegistrosPorPagina = 10;

        /// <summary>
        /// Mail controller kept in session between ActionEnviarCorreo, which sets it, and
        /// ActionProcesarEnviarCorreo, which uses it. It is null until the first of these requests
        /// succeeds.
        /// </summary>
        public virtual TmspCompControllerEnviarCorreo ObjEnviarCorreo
        {
            get { return (TmspCompControllerEnviarCorreo)Session["ObjEnviarCorreo"]; }
            set { Session["ObjEnviarCorreo"] = value; }
        }

        /// <summary>
        /// Model for the current request only. Every action assigns it, either as a fresh instance
        /// or as the posted model, before any helper reads it.
        /// </summary>
        public TmspExistenciasPreciosModel Modelo { get; set; }

        /// <summary>
        /// Article id, taken first from the idarticulo query parameter, which is also copied into
        /// session, and then from session. An absent parameter is a null string, which differs from
        /// the text "null", so int.Parse throws and the getter returns 0. Only the literal value
        /// "null" makes it fall back to the session value. Any text that does not parse also gives
        /// 0.
        /// </summary>
        public int IdArticulo
        {
            get
            {   
                if (Request.QueryString["idarticulo"] != "null")
                {
                    try
                    {
                        Session["ExistenciasPrecios.IdArticulo"] = int.Parse(Request.QueryString["idarticulo"]);
                        return int.Parse(Request.QueryString["idarticulo"]);
                    }
                    catch 
                    {
                        return 0;
                    }
                }
                else if (Session["ExistenciasPrecios.IdArticulo"] != null)
                {
                    try
                    {
                        return int.Parse(Session["ExistenciasPrecios.IdArticulo"].ToString());
                    }
                    catch 
                    {
                        return 0;
                    }
                }
                else
                    return 0;
            }
            set { Session["ExistenciasPrecios.IdArticulo"] = value; }
        }

        /// <summary>
        /// Article loaded by CargarBo and reused by every later request for this page. The catch
        /// turns a session value of another type into null.
        /// </summary>
        public TmspBoArticulo BoArticulo
        {
            get
            {
                try
                {
                    return (TmspBoArticulo)Session["ExistenciasPrecios.BoArticulo"];
                }
                catch { return null; }
            }
            set { Session["ExistenciasPrecios.BoArticulo"] = value; }
        }

        /// <summary>
        /// Purchase table from the last query, kept so that paging and refresh requests can page it
        /// without going to the database again.
        /// </summary>
        public DataTable PreciosCompra
        {
            get
            {
                try
                {
                    return (DataTable)Session["ExistenciasPrecios.PreciosCompra"];
                }
                catch { return null; }
            }
            set { Session["ExistenciasPrecios.PreciosCompra"] = value;}
        }
        /// <summary>
        /// Warehouse table kept for paging. LlenarAlmacenes removes zero rows from it in place
        /// before storing it, so the cached copy is already filtered.
        /// </summary>
        public DataTable Existencias
        {
            get
            {
                try
                {
                    return (DataTable)Session["ExistenciasPrecios.Existencias"];
                }
                catch { return null; }
            }
            set { Session["ExistenciasPrecios.Existencias"] = value; }
        }

        /// <summary>
        /// Entry action. ConfigurarPagina must run first, because ValidarPermisos' failure path
        /// aside, CargarDatosEnPantalla writes into Modelo. CargarBo must precede the fill, which
        /// reads BoArticulo from session. Both tables are read fresh from the database here.
        /// </summary>
        public ActionResult ActionInicial()
        {
            ConfigurarPagina();
            try
            {
                ValidarPermisos();
            }
            catch 
            {
                return RedirectToAction("Index", "Home");
            }
            CargarBo();

            Modelo.IdArticulo = IdArticulo;
            CargarDatosEnPantalla(true, true, cRegistrosPorPagina);

            return View("Index", Modelo);
        }

        /// <summary>
        /// Applies the purchase months filter. ModelState is cleared so the view renders the values
        /// set here rather than the posted ones.
        /// </summary>
        public ActionResult ActionAplicarFiltro(TmspExistenciasPreciosModel AModelo)
        {
            ModelState.Clear();
            Modelo = AModelo;

            if (Modelo.UltimosMesesSeleccionado)
            {
                // An invalid month count is neither saved nor used for a new query. The page is
                // rebuilt from the cached tables, and ErrorPreciosCompra carries the message from
                // ValidarMeses.
                if (!ValidarMeses())
                {
                    CargarDatosEnPantalla(false, false, cRegistrosPorPagina);
                    Modelo.FocoEnMeses();

                    return PartialView("ExistenciasPrecios", Modelo);
                }
            }
            // Saving must come before the fill, because LlenarPreciosCompras calls LeerRegistry,
            // which overwrites the model's filter fields with the stored options. Without this
            // step the new filter would be replaced by the old one.
            GuardarRegistry();
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            // Stock comes from session, but purchases are queried again because the filter may
            // have changed.
            CargarDatosEnPantalla(false, true, cRegistrosPorPagina);

            return PartialView("ExistenciasPrecios", Modelo);
        }

        /// <summary>
        /// Redraws the page from the cached tables, for example after a page change, with the
        /// paging fields coming from the posted model.
        /// </summary>
        public ActionResult ActionRefrescar(TmspExistenciasPreciosModel AModelo)
        {
            ModelState.Clear();
            Modelo = AModelo;
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            
            CargarDatosEnPantalla(false, false, cRegistrosPorPagina);

            return PartialView("ExistenciasPrecios", Modelo);
        }

        /// <summary>
        /// Same refill as ActionRefrescar. It then asks the model to scroll to the volume-policy
        /// panel, which LlenarPoliticasVol fills when MostrarPolsVol is set.
        /// </summary>
        public ActionResult ActionMostrarPoliticasVol(TmspExistenciasPreciosModel AModelo)
        {
            ModelState.Clear();
            Modelo = AModelo;
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            
            CargarDatosEnPantalla(false, false, cRegistrosPorPagina);
            Modelo.ScrollPolsVol();

            return PartialView("ExistenciasPrecios", Modelo);
        }

        /// <summary>
        /// Refill after another policy is picked. The posted IdPoliticaVolSel is non-empty here, so
        /// LlenarPoliticasVol shows that policy's details.
        /// </summary>
        public ActionResult ActionPoliticaVolSeleccionada(TmspExistenciasPreciosModel AModelo)
        {
            ModelState.Clear();
            Modelo = AModelo;
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            CargarDatosEnPantalla(false, false, cRegistrosPorPagina);
            Modelo.ScrollPolsVol();

            return PartialView("ExistenciasPrecios", Modelo);
        }

        /// <summary>
        /// The user must hold both privilege codes C24 and C20. Missing either one throws
        /// TmspException, and every action turns any exception from here into a redirect to
        /// Home/Index.
        /// </summary>
        protected virtual void ValidarPermisos()
        {
            TmspBoUsuario usuario = TmspStrgyVarGlobales.GetInstancia().Usuario;

            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(usuario, "C24"))
            {
                throw new TmspException("El usuario no tiene permisos.");
            }

            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(usuario,"C20"))
            {
                throw new TmspException("El usuario no tiene permisos.");
            }
        }

        protected void ConfigurarPagina ()
        { 
            Modelo = new TmspExistenciasPreciosModel();
        }

        /// <summary>
        /// Reads the article with the id from IdArticulo and stores it in session. An id of 0 still
        /// creates and stores an article object.
        /// </summary>
        private void CargarBo()
        {
            TmspBoArticulo boArt = new TmspBoArticulo{Id = IdArticulo};
            boArt.Recuperar(false);
            BoArticulo = boArt;
        }

        /// <summary>
        /// Appends one row per breakdown line of volume policy AId to the model's detail list. The
        /// list is not cleared first. An AId of 0 means no policy, and nothing is added.
        /// </summary>
        private void LlenarPoliticaVolDet(int AId)
        {
            TmspPoliticasDesctosVigentesSpCM spPolsDsctoVig = new TmspPoliticasDesctosVigentesSpCM{Articulo = BoArticulo};

            if (AId != 0)
            {
                List<TmspPoliticaVigDetCM> LPolsDetalleVol = spPolsDsctoVig.ObtenerDetallePoliticaVolumen(AId);

                foreach (TmspPoliticaVigDetCM item in LPolsDetalleVol)
                {
                    TmspDetallePolVolItem itm = new TmspDetallePolVolItem{PercDescuento = item.PctjeDscto,
                                                                          Unidades = item.Unidades
                    };
                    Modelo.ListaDetallePoliticasDescVolumen.Add(itm);
                }
            }
        }

        /// <summary>
        /// Fills the purchase grid and the last purchase price. ARecuperarDeBD selects a fresh
        /// query over the session table. The month filter comes from the stored options through
        /// LeerRegistry, not from the posted model.
        /// </summary>
        private void LlenarPreciosCompras(TmspBoArticulo AArticulo, Boolean ARecuperarDeBD, int AElementosPorPagina)
        {
            // Hidden here and set again by LlenarPoliticasVol, which CargarDatosEnPantalla calls
            // afterwards.
            Modelo.PnlPoliticasVolVisible = false;
            LeerRegistry();
            TmspBoMoneda BoMon = new TmspBoMoneda{Id = new TmspPersistorMisc().GetMonedaLocalId()};
            BoMon.Recuperar(false);
            TmspCompras compras = new TmspCompras();
            DataTable dt;
            if (ARecuperarDeBD || PreciosCompra == null)
            {
                if (Modelo.UltimosMesesSeleccionado)
                    dt = compras.GetUltimasCompras(AArticulo, int.Parse(Modelo.UltimosMeses));
                else
                    dt = compras.GetUltimasCompras(AArticulo, 0);
            }
            else
                dt = PreciosCompra;
            // When ARecuperarDeBD is false, dt is the table held in session from an earlier
            // request; if none was loaded in this session, it is read from the database.
            if (dt.Rows.Count == 0)
            {
                Modelo.ErrorPreciosCompra = "No existen compras con las características seleccionadas.";
            }
            else
            {
                int lTotalPaginas;
                int lPaginaActual;
                // The pager returns the page actually used (lPaginaActual) and the total page count.
                // The requested page can be out of range, so the model is overwritten with the page
                // that was shown.
                DataTable dtaux = new TmspPaginadorDataTable().ObtenerPaginaDataTable(Modelo.PaginaActualPrecios,
                                                                                                    dt, AElementosPorPagina,
                                                                                                    out lTotalPaginas,
                                                                                                    out lPaginaActual);
                // For example, a request for page 5 of a table that has fewer pages comes back as
                // whatever page the pager chose, and the model then shows that page number.
                Modelo.PaginaActualPrecios = lPaginaActual;
                Modelo.TotalPaginasPrecios = lTotalPaginas;
                // Only this page's rows are mapped. Every column is parsed from its string form,
                // so a null or malformed value throws instead of being skipped.
                Modelo.ListaPreciosCompra.Clear();
                foreach (DataRow dr in dtaux.Rows)
                {
                    TmspPreciosCompraItem itm = new TmspPreciosCompraItem
                                                    {
                                                        Proveedor = dr["NOMBRE"].ToString(),
                                                        IdProveedor = int.Parse(dr["PROVEEDOR_ID"].ToString()),
                                                        Precio = decimal.Parse(dr["PRECIO_UNITARIO"].ToString()),
                                                        MonedaPrecio = dr["MONEDA"].ToString(),
                                                        FechaUltimaCompra = DateTime.Parse(dr["FECHA_COM"].ToString()),
                                                        Descuento = decimal.Parse(dr["PCTJE_DSCTO"].ToString()),
                                                        AplicaPolDesc = dr["APLICA_POL_DSCTO"].ToString() == "S",
                                                        EtPrecioUltimaCompra = decimal.Parse(dr["PRECIO_UNIDAD_COMPRA"].ToString()),
                                                        EtUnidadCompraUltimaCompra = dr["UNIDAD_COMPRA"].ToString(),
                                                        EtContenidoUnidadMedidaUltimaCompra = decimal.Parse(dr["CONTENIDO_UMED"].ToString()),
                                                        EtUMedPnlUltCompra = dr["UNIDAD_VENTA"].ToString()
                                                    };
                    
                    Modelo.ListaPreciosCompra.Add(itm);
                }
                
                // The total counts every row of the full table, not just the page. With digit
                // grouping from the current culture, 1 row reads "1 proveedor" and 1234 rows read
                // "1,234 proveedores".
                if (dt.Rows.Count == 1)
                    Modelo.TotalProveedores = "1 proveedor";
                else
                    Modelo.TotalProveedores = dt.Rows.Count.ToString("#,##0") + " proveedores";
            }

            // Run without the months filter, so the figure takes row 0 of all purchases whatever
            // filter the grid uses. With no purchases it falls back to 0 in the local currency.
            DataTable ultDt = compras.GetUltimasCompras(AArticulo, 0);
            if (ultDt.Rows.Count > 0)
            {
                Modelo.PrecioUltimaCompra = TmspOpcion.OpcStrToDecimal(ultDt.Rows[0]["PRECIO_UNITARIO"].ToString());
                Modelo.MonedaUltCompra = ultDt.Rows[0]["MONEDA"].ToString();
            }
            else
            {
                Modelo.PrecioUltimaCompra = 0;
                Modelo.MonedaUltCompra = BoMon.Simbolo;
            }

            // Caches the table, whether fresh or reused, so that the next paging request can skip
            // the query.
            PreciosCompra = dt;
        }

        /// <summary>
        /// Saves the filter checkbox and month count as per-user options under user name, system
        /// and CRUDArticulo. An empty month count saves neither value. Only TmspException is caught
        /// and shown as a model error; other exceptions propagate.
        /// </summary>
        private void GuardarRegistry()
        {
            if (string.IsNullOrEmpty(Modelo.UltimosMeses))
                return;

            string seccion = TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\CRUDArticulo";
            try
            {
                TmspOpcion opc = new TmspOpcion(seccion, "MostrarComprasUltimosMeses")
                {
                    ValorString = TmspOpcion.OpcBoolToStr(Modelo.UltimosMesesSeleccionado),
                    GuardarEnRegistry = true
                };
                new TmspPersistorOpcion().Guardar(opc);

                opc = new TmspOpcion(seccion, "NumMesesUltimasCompras")
                {
                    ValorString = Modelo.UltimosMeses.Trim(),
                    GuardarEnRegistry = true
                };
                new TmspPersistorOpcion().Guardar(opc);
            }
            catch (TmspException ex)
            {
                Modelo.Error.Add(ex.MessageBrilalin);
            }
        }

        /// <summary>
        /// Loads the two options saved by GuardarRegistry into the model, overwriting what was
        /// posted. If either read throws TmspException, the error is ignored and the fields not yet
        /// read keep their previous values.
        /// </summary>
        private void LeerRegistry()
        {
            string seccion = TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\CRUDArticulo";
            TmspOpcion opc = new TmspOpcion(seccion, "MostrarComprasUltimosMeses");
            TmspPersistorOpcion persistorOpc = new TmspPersistorOpcion();
            try
            {
                persistorOpc.Recuperar(opc);
                Modelo.UltimosMesesSeleccionado = TmspOpcion.OpcStrToBool(opc.ValorString);

                opc = new TmspOpcion(seccion, "NumMesesUltimasCompras");
                persistorOpc = new TmspPersistorOpcion();
                // Preset to 6 before retrieval. That value reaches the model whenever Recuperar
                // leaves ValorString unchanged.
                opc.ValorString = "6";
                persistorOpc.Recuperar(opc);
                Modelo.UltimosMeses = opc.ValorString;
            }
            catch (TmspException)
            {
                 
            }
        }

        /// <summary>
        /// Checks the month count only when the filter is on: it must be an integer from 1 to 99,
        /// so "0", "100" or "abc" fail. The message goes to ErrorPreciosCompra. With the filter off
        /// it returns true without looking at the text.
        /// </summary>
        private bool ValidarMeses()
        {
            if (this.Modelo.UltimosMesesSeleccionado) 
            {
                TmspValidaCampo vc =  new TmspValidaCampo(Modelo.UltimosMeses, "meses", TmspCommon.TmspNaturalezaType.Numerica, TmspCommon.TmspCardinalityType.Simple);
                try
                { 
                    vc.ValidaInt();
                    vc.ValidaRango(1, 99);
                }
                catch (TmspException ex)
                {
                    this.Modelo.ErrorPreciosCompra = ex.MessageBrilalin;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lists every price of the article and then picks the headline list price. The list is
        /// appended to without clearing, and TotalListaPrecios stays unset when there are no
        /// prices.
        /// </summary>
        private void LlenarListasPrecios(TmspBoArticulo AArt)
        {
            TmspBoMoneda BoMon = new TmspBoMoneda();
            // The default currency for PrecioLista is whatever Recuperar(1, false) loads. It is
            // used only when no price qualifies below.
            BoMon.Recuperar(1, false);
            List<TmspBoPrecio> boPrecios = new TmspPrecioArticulo(AArt).ObtenerPrecios();
            foreach (TmspBoPrecio item in boPrecios)
            {
                TmspListaPreciosItem itm = new TmspListaPreciosItem{NombreLista = item.PrecioEmpresaStr,
                                                                    Precio = item.Importe,
                                                                    Moneda = item.SimboloMonedaStr
                };
                Modelo.ListaPrecios.Add(itm);
            }

            Modelo.PrecioLista = 0;
            Modelo.MonedaPrecio = BoMon.Simbolo;

            if (boPrecios.Count > 0)
            {
                if (boPrecios.Count == 1)
                    Modelo.TotalListaPrecios = "1 lista de precios";
                else
                    Modelo.TotalListaPrecios = boPrecios.Count.ToString("#,##0") + " listas de precios";

                // The first price whose company price has internal id "L" sets the headline price
                // and currency, and return stops the search. Later matches are ignored, and with
                // no match the price stays 0 in the default currency.
                foreach (TmspBoPrecio item in boPrecios)
                {
                    if (item.PrecioEmpresa.IdInterno == "L")
                    {
                        Modelo.PrecioLista = item.Importe;
                        Modelo.MonedaPrecio = item.Moneda.Simbolo;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the warehouse grid and the stock totals. With ARecuperarDeBD false it requires
        /// Existencias to have been stored by an earlier call, because the table is used without a
        /// null check.
        /// </summary>
        private void LlenarAlmacenes(TmspBoArticulo AArt, Boolean ARecuperarDeBD, int AElementosPorPagina)
        {
            DataTable dt;
            if (ARecuperarDeBD)
                dt = new TdorreRel().GetExistenciaDisp(AArt, false);
            else
                dt = Existencias;

            int i = 0;
            decimal totExistGeneral = 0, totalPorRecibir = 0, totalPorSurtir = 0;
            // Removes warehouses whose stock, units to receive and units to ship are all zero, and
            // adds up the rest. The index advances only for kept rows, because RemoveAt shifts the
            // next row into slot i. For example, rows (0,0,0) and (5,0,2): the first is removed,
            // the second moves to 0 and is summed, then i becomes 1 and the loop ends, with totals
            // of 5 in stock, 0 to receive and 2 to ship.
            while (dt.Rows.Count > 0 && i < dt.Rows.Count)
            {
                if (decimal.Parse(dt.Rows[i]["EXISTENCIA"].ToString()) == 0 &&
                    decimal.Parse(dt.Rows[i]["UNIDADES_POR_RECIBIR"].ToString()) == 0 &&
                    decimal.Parse(dt.Rows[i]["UNIDADES_POR_SURTIR"].ToString()) == 0)
                {
                    dt.Rows.RemoveAt(i);
                }
                else
                {
                    totExistGeneral += decimal.Parse(dt.Rows[i]["EXISTENCIA"].ToString());
                    totalPorRecibir += decimal.Parse(dt.Rows[i]["UNIDADES_POR_RECIBIR"].ToString());
                    totalPorSurtir += decimal.Parse(dt.Rows[i]["UNIDADES_POR_SURTIR"].ToString());
                    i++;
                }
            }

            // The per-warehouse list is shown only for two or more warehouses. A single warehouse
            // is already described by the totals.
            if (dt.Rows.Count <= 1)
                Modelo.ListaExistenciaVisible = false;
            else
                Modelo.ListaExistenciaVisible = true;

            Modelo.UVentaExistencia = AArt.UVenta;
            Modelo.UVtaPnlEx = AArt.UVenta;

            // With no rows only ExistenciaGral is reset. The other totals and ListaExistencia keep
            // whatever the posted model held.
            if (dt.Rows.Count == 0)
            {
                Modelo.ExistenciaGral = 0;
            }
            else
            {
                #region Llenar la parte del detalle de existencia
                int lTotalPaginas;
                int lPaginaActual;
                DataTable dtAux = new TmspPaginadorDataTable().ObtenerPaginaDataTable(Modelo.PaginaActualExistencias,
                                                                                                    dt, AElementosPorPagina,
                                                                                                    out lTotalPaginas,
                                                                                                    out lPaginaActual);
                Modelo.PaginaActualExistencias = lPaginaActual;
                Modelo.TotalPaginasExistencias = lTotalPaginas;
                Modelo.ListaExistencia.Clear();
                foreach (DataRow dr in dtAux.Rows)
                {
                    TmspExistenciaItem itm = new TmspExistenciaItem
                                                 {
                                                     Nombre = dr["NOMBRE"].ToString(),
                                                     ExistenciaTotal = decimal.Parse(dr["EXISTENCIA"].ToString()),
                                                     PorRecibir = decimal.Parse(dr["UNIDADES_POR_RECIBIR"].ToString()),
                                                     PorSurtir = decimal.Parse(dr["UNIDADES_POR_SURTIR"].ToString())
                                                 };
                    Modelo.ListaExistencia.Add(itm);
                }

                if (dt.Rows.Count == 1)
                    Modelo.TotalAlmacenes = "1 almacén";
                else
                    Modelo.TotalAlmacenes = dt.Rows.Count.ToString("#,##0") + " almacenes";

                Modelo.ExistenciaGral = totExistGeneral;
                // Available stock is set to the same sum as the total stock. Units to receive or
                // ship are not subtracted.
                Modelo.ExistenciaDisponible = totExistGeneral;
                Modelo.PorRecibir = totalPorRecibir;
                Modelo.PorSurtir = totalPorSurtir;
                #endregion

            }

            // Stores the filtered table, so later requests with ARecuperarDeBD false page the same
            // rows without filtering again.
            Existencias = dt;
        }

        /// <summary>
        /// Fills the volume-policy panel for the supplier and purchase date selected in the model.
        /// It does nothing beyond hiding the panel unless MostrarPolsVol is set.
        /// </summary>
        public void LlenarPoliticasVol()
        {
            TmspBoArticulo boArt = BoArticulo;
            if (!Modelo.MostrarPolsVol)
            {
                Modelo.PnlPoliticasVolVisible = false;
                return;
            }
            else
            {
                Modelo.PnlPoliticasVolVisible = true;
            }

            // Only the supplier's name is taken from this read. The policy query below uses the id
            // directly.
            TmspBoProveedor BoProv = new TmspBoProveedor{Id = Modelo.IdProveedorSeleccionado};
            new TmspPersProveedor(BoProv).Recuperar();
            Modelo.NombreProveedorSeleccionado = BoProv.Nombre;

            TmspPoliticasDesctosVigentesSpCM spPolsDsctoVig = new TmspPoliticasDesctosVigentesSpCM{Articulo = boArt,
                                                                                                   ProveedorId = Modelo.IdProveedorSeleccionado,
                                                                                                   Fecha = DateTime.Parse(Modelo.FechaCompraDoctoSeleccionado)
            };

            // Options are appended without clearing, so they rely on the list arriving empty in
            // the posted model.
            foreach (TmspPoliticaVigCM item in spPolsDsctoVig.PoliticasVigentesVol)
            {
                TmspValorDescripcion valDesc = new TmspValorDescripcion(item.Id.ToString(), item.Nombre);
                Modelo.ListaPoliticasDescVolumen.Add(valDesc);
            }

            int idPolSel;

            if (string.IsNullOrEmpty(Modelo.IdPoliticaVolSel) && spPolsDsctoVig.PoliticasVigentesVol.Count == 0)
            {
                // The supplier has no active volume policy on the purchase date: none is shown.
                idPolSel = 0;
            }
            else if (string.IsNullOrEmpty(Modelo.IdPoliticaVolSel))
            {
                // With no policy chosen yet, the first active volume policy is selected.
                idPolSel = spPolsDsctoVig.PoliticasVigentesVol[0].Id;
                Modelo.IdPoliticaVolSel = spPolsDsctoVig.PoliticasVigentesVol[0].Id.ToString();
            } 
            else
            {
                // A posted selection is used as is, even when it is not among the policies just
                // listed. A non-numeric value throws.
                idPolSel = int.Parse(Modelo.IdPoliticaVolSel);
            }

            LlenarPoliticaVolDet(idPolSel);
        }

        /// <summary>
        /// Central fill used by every action. The two flags choose a fresh query or the session
        /// table for stock and purchases, and AItemsPorPagina sets the page size. The article
        /// always comes from session, so CargarBo must have run in an earlier or the same request.
        /// </summary>
        protected void CargarDatosEnPantalla (Boolean ARecuperarListaExistencias, Boolean ARecuperarListaUltCompra, int AItemsPorPagina)
        {
            TmspBoUsuario BoUsu = TmspStrgyVarGlobales.GetInstancia().Usuario;
            Modelo.TituloPagina = "Existencia y precios";

            TmspBoArticulo boArt = BoArticulo;
            Modelo.NombreArticulo = boArt.Nombre;

            // With no article name the method returns at once, and every panel keeps the model's
            // defaults.
            if (string.IsNullOrEmpty(Modelo.NombreArticulo))
                return;

            Modelo.PnlGeneralVisible = true;

            // Privilege C22 controls price lists. The panel and its anchor appear only when at
            // least one price was found.
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(BoUsu,"C22"))
            {
                
                if (!string.IsNullOrEmpty(Modelo.NombreArticulo))
                    LlenarListasPrecios(boArt);
                Modelo.DatoListaPreciosVisible = true;
                if (Modelo.ListaPrecios != null && Modelo.ListaPrecios.Count > 0)
                {
                    Modelo.PanelListaPreciosVisible = true;
                    Modelo.AnclaListaPreciosVisible = true;
                }
                else
                {
                    Modelo.PanelListaPreciosVisible = false;
                    Modelo.AnclaListaPreciosVisible = false;
                }
            }
            else
            {
                Modelo.PanelListaPreciosVisible = false;
                Modelo.DatoListaPreciosVisible = false;
            }
            
            // Stock applies only to storable articles or kits, and then only with privilege C21.
            if (boArt.EsAlmacenable || boArt.EsJuego)
            {
                if (TmspVerificadorDePrivilegio.VerificarPrivilegio(BoUsu,"C21"))
                {
                    if (!string.IsNullOrEmpty(Modelo.NombreArticulo))
                        LlenarAlmacenes(boArt, ARecuperarListaExistencias, AItemsPorPagina);
                    Modelo.DatoExistenciaVisible = true;
                    List<TmspExistenciaItem> dat = Modelo.ListaExistencia;
                    if (dat != null && dat.Count > 0)
                    {
                        Modelo.PanelExistenciaVisible = true;
                        Modelo.AnclaExistenciaVisible = true;
                    }
                    else 
                    {
                        Modelo.PanelExistenciaVisible = false;
                        Modelo.AnclaExistenciaVisible = false;
                    }
                }
                else
                {
                    Modelo.PanelExistenciaVisible = false;
                    Modelo.DatoExistenciaVisible = false;
                }
            }
            else
            {
                Modelo.PanelExistenciaVisible = false;
                Modelo.DatoExistenciaVisible = false;
            }

            TmspCompras BoCom = new TmspCompras();
            // The purchase section needs privilege C23 and at least one purchase of the article.
            // Otherwise the grid is hidden and the last price shows 0 in the local currency.
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(BoUsu, "C23") && BoCom.ExistenComprasDelArticulo(boArt))
            {
                if (!string.IsNullOrEmpty(Modelo.NombreArticulo))
                    LlenarPreciosCompras(boArt, ARecuperarListaUltCompra, AItemsPorPagina);
                List<TmspPreciosCompraItem> cp = Modelo.ListaPreciosCompra;
                // UltimosMesesSeleccionado was just reloaded by LeerRegistry. With the filter on,
                // the panel stays visible even when the filtered grid is empty.
                if (Modelo.UltimosMesesSeleccionado || (cp != null && cp.Count > 0))
                {
                    Modelo.PanelListaPreciosUltCompraVisible = true;
                    Modelo.AnclaListaPreciosUltCompraVisible = true;
                }
                else
                {
                    Modelo.PanelListaPreciosUltCompraVisible = false;
                    Modelo.AnclaListaPreciosUltCompraVisible = false;
                }
            }
            else
            {
                Modelo.AnclaListaPreciosUltCompraVisible = false;
                Modelo.PanelListaPreciosUltCompraVisible = false;
                Modelo.PrecioUltimaCompra = 0;
                TmspBoMoneda BoMon = new TmspBoMoneda{Id = new TmspPersistorMisc().GetMonedaLocalId()};
                BoMon.Recuperar(false);
                Modelo.MonedaUltCompra = BoMon.Simbolo;
            }

            // The last-purchase figure depends only on C23. It stays visible at 0 when the article
            // has no purchases.
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(BoUsu,"C23"))
                Modelo.DatoUltimaCompraVisible = true;
            else
                Modelo.DatoUltimaCompraVisible = false;

            // Runs last, after LlenarPreciosCompras has hidden the panel, so its decision about
            // visibility is the one that counts.
            LlenarPoliticasVol();
        }

        /// <summary>
        /// First step of mailing. It renders every row of the page into an HTML file, prepares a
        /// mail controller with that file as an attachment, and keeps the controller in session for
        /// ActionProcesarEnviarCorreo. ModelState is not cleared here.
        /// </summary>
        public ActionResult ActionEnviarCorreo(TmspExistenciasPreciosModel AModelo)
        {
            Modelo = AModelo;
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            
            CargarDatosEnPantalla(false, false, int.MaxValue);
            // Set only while rendering, so the mailed HTML omits the items that are not printable.
            // It is reset before the mail view is returned.
            Modelo.OcultarItemsNoImprimibles = true;

            string html;
            html = RenderRazorViewToString("ExistenciasPrecios.mobile", Modelo);

            Modelo.OcultarItemsNoImprimibles = false;

            // The file name is the cleaned article name, or "Artículo" if nothing remains, then a
            // space and the user id. For example, an article "Caja 10" and user 7 give "Caja 10
            // 7.html", which is assuming QuitarCaracteresEspeciales leaves those characters.
            String nombreArt = TmspStrings.QuitarCaracteresEspeciales(BoArticulo.Nombre.Trim());
            if (string.IsNullOrEmpty(nombreArt))
                nombreArt = "Artículo";
            String archHtml = nombreArt + " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id + ".html";
            EscribirHTMLPagina(html, archHtml, "Existencia y precios");

            TmspCorreo valoresIniciales = new TmspCorreo{AsuntoCorreo = "Información de artículo"};

            // The Temporal setting is resolved under the application's physical path. The
            // attachment path joins it with the same file name passed to EscribirHTMLPagina.
            string dirTemp = ConfigurationManager.AppSettings["Temporal"];
            dirTemp = Path.Combine(Request.PhysicalApplicationPath, dirTemp);

            TmspCorreo valoresOverride = new TmspCorreo{ArchivosAnexos = new List<string>()};
            valoresOverride.ArchivosAnexos.Add(Path.Combine(dirTemp, archHtml));

            // Mail preferences are keyed by system and then user name, in the reverse order of the
            // section used by GuardarRegistry.
            TmspPersDatosPageCorreo persDatosPageCorreo = new TmspPersDatosPageCorreo(valoresIniciales, valoresOverride)
            {
                TipoRegistry = TmspCommon.TmspSessionType.LocalMachine,
                LlaveRegistry = "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\" +
                                        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\" + "PreferenciasCorreo",
                NombreValorRegistry = "ConsultaArticulo",
            };

            // Starts with an empty recipient list. The saved mail preferences loaded by
            // AccionesIniciales are expected to supply the recipients.
            valoresIniciales.Destinatarios = new System.Collections.ObjectModel.Collection<System.Net.Mail.MailAddress>();
            persDatosPageCorreo.CorreoValoresIniciales = valoresIniciales;
            persDatosPageCorreo.CorreoValoresOverride = valoresOverride;

            TmspCompControllerEnviarCorreo enviarCorController = new TmspCompControllerEnviarCorreo(Modelo)
            {
                PersDatosPageCorreo = persDatosPageCorreo
            };

            try
            {
                // If loading fails, the mail view still opens with the error.
                // ErrorRecuperarPrefsCorreo is set only when the exception's Referencia is
                // "ExistenPreferencias". The controller is not stored in session in that case.
                enviarCorController.AccionesIniciales();
            }
            catch (TmspException ex)
            {
                Modelo.Error.Add(ex.MessageBrilalin);
                Modelo.ErrorRecuperarPrefsCorreo = ex.Referencia == "ExistenPreferencias";

                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }

            ObjEnviarCorreo = enviarCorController;

            Modelo.TituloPagina = cTituloEnviarCorreo;
            // The title is removed from ModelState so the view shows the value set here and not
            // the posted page title.
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }

        /// <summary>
        /// Rewrites every data-disabled="false" attribute in the given HTML as disabled="true".
        /// </summary>
        protected override void HookProcesarHtml(ref string AHtml)
        {
            AHtml = AHtml.Replace("data-disabled=\"false\"", "disabled=\"true\"");
        }

        protected const string cTituloEnviarCorreo = "Enviar correo";
        /// <summary>
        /// Second step of mailing: it sends through the controller stored by ActionEnviarCorreo. If
        /// none was stored, the null reference is caught by the general handler and shown as an
        /// error in the mail view.
        /// </summary>
        public ActionResult ActionProcesarEnviarCorreo(TmspExistenciasPreciosModel AModelo)
        {
            Modelo = AModelo;
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            try
            {
                // The posted model is handed to the stored controller before sending, so it reads
                // the recipients and fields entered in this request.
                ObjEnviarCorreo.Vista = Modelo;
                ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException brilalinEx)
            {
                ModelState.Clear();
                Modelo.Error.Add(brilalinEx.MessageBrilalin);
                return PartialView("EnviarCorreo", Modelo);
            }
            catch (Exception ex)
            {
                ModelState.Clear();
                Modelo.Error.Add(ex.Message);
                return PartialView("EnviarCorreo", Modelo);
            }

            // After a successful send, the page is rebuilt with the same month check and option
            // save as ActionAplicarFiltro. Both tables come from session, with the normal page
            // size.
            ModelState.Clear();

            if (Modelo.UltimosMesesSeleccionado)
            {
                if (!ValidarMeses())
                {
                    CargarDatosEnPantalla(false, false, cRegistrosPorPagina);
                    Modelo.FocoEnMeses();

                    return PartialView("ExistenciasPrecios", Modelo);
                }
            }
            GuardarRegistry();
            CargarDatosEnPantalla(false, false, cRegistrosPorPagina);
           
            return PartialView("ExistenciasPrecios", Modelo);
        }
    }
}
