using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using BrilalinComun;

namespace EvbeRix.ViewModels
{
    /// <summary>
    /// Detail row of yearly purchases; current and previous year amounts show as "#,##0" and the
    /// percentage as "#,##0.00".
    /// </summary>
    public class TmspComprasItemListaDet1
    {
        #region Campos
        private decimal FVentaCantidadActual;
        private decimal FPerc;
        private decimal FVentaCantidadAnterior;
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public string VentaCantidadActual { get { return this.FVentaCantidadActual.ToString("#,##0"); } set { try { FVentaCantidadActual = decimal.Parse(value); } catch { FVentaCantidadActual = 0M; } } }
        public string Perc { get { return this.FPerc.ToString("#,##0.00"); } set { try { FPerc = decimal.Parse(value); } catch { FPerc = 0M; } } }
        public string VentaCantidadAnterior { get { return this.FVentaCantidadAnterior.ToString("#,##0"); } set { try { FVentaCantidadAnterior = decimal.Parse(value); } catch { FVentaCantidadAnterior = 0M; } } }
        #endregion
    }

    public class TmspComprasAnioModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
    {
        #region Constantes
        public const string cMensajeAnioNumerico = "El año debe ser un valor numérico.";
        public const int cAnioMenor = 1900;
        public const string cMensajeAnioMenorA = "El año no debe ser menor a ";
        public const string cMensajeAnioMayorA = "El año no debe ser mayor a  ";
        #endregion

        #region Campos
        private decimal FVentaCantidadActual;
        private decimal FPorcentajeTotal;
        private decimal FVentaAnteriorTot;
        #endregion

        #region Propiedades

        /// <summary>
        /// Latest year accepted; read from the database server clock on each access, and 2050 is
        /// used whenever that call throws.
        /// </summary>
        public int AnioMayor
        {
            get
            {
                try
                {
                    DateTime Fecha = TmspInfoServerBd.GetFechaHoraServer();
                    return Fecha.Year;
                }
                catch
                {
                    return 2050;
                }
            }
        }

        /// <summary>
        /// Propiedad que controlará la visibilidad de los items del reporte con el mismo nombre
        /// </summary>
        public bool OcultarItemsNoImprimibles { get; set; }       

        /// <summary>
        /// Encabezado de la lista de detalles en los resultados
        /// </summary>
        public string EncabezadoDetalles
        {
            // Captions for the four "Analizar por" options; any other value, including null, gives
            // an empty string and FiltrosEnc then starts with ": ".
            get
            {
                if (this.AnalizarPorSeleccionado == "Línea de artículos")
                {
                    return "Línea";
                }

                if (this.AnalizarPorSeleccionado == "Grupo de líneas")
                {
                    return "Grupo";
                }

                if (this.AnalizarPorSeleccionado == "Tipo de proveedores")
                {
                    return "Tipo";
                }

                if (this.AnalizarPorSeleccionado == "Almacén")
                {
                    return "Almacén";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Lista llenada en el constructor con las opciones para el combo de "Analizar por:"
        /// </summary>
        public List<string> AnalizarPor { get; set; }

        /// <summary>
        /// Item del combobox "Analizar por:" que ha sido seleccionado realmente por el usuario
        /// </summary>
        public string AnalizarPorSeleccionado { get; set; }

        /// <summary>
        /// Indica si se ha de analizar o no por algo seleccionado en el combo "Analizar por"
        /// El CheckBox de "Analizar por"
        /// </summary>
        [DisplayName("Analizar por:")]
        public bool AnalizarPorChecked { get; set; }

        /// <summary>
        /// El combo dependiente del combo "Analizar por:"
        /// </summary>
        public Dictionary<int, string> Filtro { get; set; }

        /// <summary>
        /// Filtro proveniente del combo "Analizar por:"
        /// </summary>
        public int IdFiltroSeleccionado { get; set; }

        /// <summary>
        /// TmspBoArticulo o TmspBoProveedor para consulta anual por artículo o proveedor.
        /// Esta propiedad se utiliza para conocer si el encabezado de esta clase donde se muestran todos los datos seleccionados
        /// mostrará sólo 1 o 2 líneas en lugar de 3, además de que muestra el artículo o proveedor seleccionado.
        /// Con que 1 de estas 2 propiedades tenga un valor distinto a nulo será suficiente
        /// </summary>
        public int ArticuloId { get; set; }
        public int ProveedorId { get; set; }
        /// <summary>
        /// Only an article query offers the amount/units choice.
        /// </summary>
        public bool VisibilidadSelectorImporteUnidades { get { return this.ArticuloId != 0; } }

        public bool CompararAnioAnterior { get; set; } // Indica si se está solicitando comparar o no al año anterior
        
        public string ComprasEnSeleccionado { get; set; } // Item del combobox "Compras en:" que ha sido seleccionado realmente por el usuario

        /// <summary>
        /// Nombre del artículo o proveedor (opcional)
        /// </summary>
        public string NombreElemento
        {
            // Each read loads the article or supplier record; the article takes precedence when
            // both ids are set.
            get
            {
                if (this.ArticuloId != 0)
                {
                    DorreRel.TmspBoArticulo Articulo = new DorreRel.TmspBoArticulo();
                    Articulo.Id = this.ArticuloId;
                    Articulo.Recuperar(false);

                    return Articulo.Nombre;
                }
                else if (this.ProveedorId != 0)
                {
                    AllaVo.TmspBoProveedor Proveedor = new AllaVo.TmspBoProveedor();
                    Proveedor.Id = this.ProveedorId;
                    new AllaVo.TmspPersProveedor(Proveedor).Recuperar();

                    return Proveedor.Nombre;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Encabezado de la lista de períodos, es decir, los filtros seleccionados por el usuario
        /// </summary>
        public string FiltrosEnc
        {
            get
            {
                return this.EncabezadoDetalles + ": " + this.NombreFiltro;
            }
        }

        public string NombreFiltro { get; set; }

        /// <summary>
        /// Encabezado de la lista de períodos, es decir, la descripción del período
        /// </summary>
        public string PeriodoEnc { get; set; }

        /// <summary>
        /// Encabezado de la lista de unidades, es decir, la descripción de las unidades vendidas
        /// </summary>
        public string UnidadesEnc
        {
            get
            {
                // Only null is checked here, so an empty selection yields "Compras en " with
                // nothing after it.
                if (this.ComprasEnSeleccionado != null)
                {
                    return "Compras en " + this.ComprasEnSeleccionado.ToLower();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Propiedad para controlar la visibilidad de la lista de detalles
        /// </summary>
        public bool ListaDetallesVisible { get { if (this.ListaDet != null && this.ListaDet.Count > 0) { return true; } else return false; } }


        public string VentaCantidadActual { get { return this.FVentaCantidadActual.ToString("#,##0"); } set { try { FVentaCantidadActual = decimal.Parse(value); } catch { FVentaCantidadActual = 0M; } } }
        public string PorcentajeTotal { get { return this.FPorcentajeTotal.ToString("##0.00"); } set { try { FPorcentajeTotal = decimal.Parse(value); } catch { FPorcentajeTotal = 0M; } } }
        public string VentaAnteriorTot { get { return this.FVentaAnteriorTot.ToString("#,##0"); } set { try { FVentaAnteriorTot = decimal.Parse(value); } catch { FVentaAnteriorTot = 0M; } } }
        public List<TmspComprasItemListaDet1> ListaDet { get; set; }


        [DisplayName("Compras en:")]
        public List<string> ComprasEn { get; set; } // Opciones para el DropDownList de tipo de vista "Compras en:"

        public bool CancelarVisible { get; set; } // Visibilidad del botón Cancelar
        public string NombreFavorita { get; set; } // Nombre ntroducido por el usuario para la consulta favorita

        [DisplayName("Año:")]
        public string AnioConsulta { get; set; } // Año de la consulta actual. Siempre estará habilitado
        /// <summary>
        /// Previous year as text: "2024" gives "2023"; non-numeric input is returned unchanged, so
        /// both headers show the same text.
        /// </summary>
        public string AnioPrevioConsulta {
            get
            {
                int AnioPrevio;

                if (Int32.TryParse(this.AnioConsulta, out AnioPrevio))
                {
                    return (AnioPrevio - 1).ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                return this.AnioConsulta;
            }
        }
        
        /// <summary>
        /// Indica si la consulta de Compras anuales (como la gráfica de compras por mes)
        /// es sobre un PROVEEDOR, o UN ARTÍCULO POR MES DEL AÑO (Es decir, no son consultas por área (línea de artículos, grupo de
        /// artículos, etc. o tipo de proveedor, proveedor). En ese caso, no mostraremos los combos de "Analizar por"
        /// </summary>
        public bool EsConsultaProveedorOArticulo { get { return this.ProveedorId != 0 || this.ArticuloId != 0; } }

        public bool EsConsultaDefault { get; set; } // Indica si la consulta es Default (Ventas Diarias, o alguna otra consulta que siempre se esté ejecutando)
        #endregion

        #region Métodos

        public bool FindAnalizarPor(string ACadena)
        {
            foreach (string s in AnalizarPor)
            {
                if (s == ACadena)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Constructor
        public TmspComprasAnioModel()
        {
            this.AnalizarPor = new List<string>();
            this.Filtro = new Dictionary<int, string>();
            this.ComprasEn = new List<string>() { "Importe", "Unidades" };
            this.ListaDet = new List<TmspComprasItemListaDet1>();
            this.OcultarItemsNoImprimibles = false;
        }

        /// <summary>
        /// Función para verificar si el objeto ViewModel es correcto antes de usarse (en todos sus campos correspondientes)
        /// </summary>
        public void ValidarParametros()
        {
            // Checks run in order, numeric, at least 1900, then not above AnioMayor, each setting
            // focus on the year box and throwing with codes 0, 1 and 2.
            int aAnioConsulta;

            // Revisar que el año sea un valor numérico
            if (!int.TryParse(this.AnioConsulta, out aAnioConsulta))
            {
                this.FocoId = "spnbxAnio";
                throw new TmspException(EvbeRix.ViewModels.TmspComprasAnioModel.cMensajeAnioNumerico, 0, "TmspComprasAnioModel.Validar");
            }

            // Revisar que el año no sea menor a 1900
            if (int.Parse(this.AnioConsulta) < cAnioMenor)
            {
                this.FocoId = "spnbxAnio";
                throw new TmspException(cMensajeAnioMenorA + cAnioMenor.ToString() + ".", 1, "TmspComprasAnioModel.Validar");
            }
            
            // Revisar que el año no sea mayor al año actual del servidor.
            int Anio = this.AnioMayor;         

            if (int.Parse(this.AnioConsulta) > Anio)
            {
                this.FocoId = "spnbxAnio";
                throw new TmspException(cMensajeAnioMayorA + Anio.ToString() + ".", 2, "TmspComprasAnioModel.Validar");
            }
        }

        /// <summary>
        /// Este método DEBE llamarse al entrar a la página de las opciones del reporte personalizado
        /// </summary>
        /// <param name="AListasSeleccion"></param>
        public void LlenarListas(System.Collections.ArrayList AListasSeleccion, bool AEsConsultaArticulo, bool AEsConsultaProveedor)
        {
            ArrayList datos = AListasSeleccion;

            #region Combo "Analizar por"
            this.AnalizarPor.Clear();
            if (datos.IndexOf("Línea de artículos") >= 0 && !AEsConsultaArticulo)
            {
                this.AnalizarPor.Add("Línea de artículos");
            }
            if (datos.IndexOf("Grupo de líneas") >= 0 && !AEsConsultaArticulo)
            {
                this.AnalizarPor.Add("Grupo de líneas");
            }
            if (datos.IndexOf("Tipo de proveedor") >= 0 && !AEsConsultaProveedor)
            {
                this.AnalizarPor.Add("Tipo de proveedores");
            }

            if (datos.IndexOf("Almacén") >= 0)
            {
                this.AnalizarPor.Add("Almacén");
            }

            // Selección inicial
            if (AnalizarPor.Count > 0 &&
                string.IsNullOrEmpty(this.AnalizarPorSeleccionado))
            {
                this.AnalizarPorSeleccionado = AnalizarPor[0];
            }

            #region Filtros
            EvbeRix.Controllers.TmspHelperListasSeleccion Helper = new EvbeRix.Controllers.TmspHelperListasSeleccion();
            this.Filtro.Clear();
            // Called even when no option exists, passing a null or empty selection to the helper.
            Helper.LlenarFiltrosAnalizarPor(this.AnalizarPorSeleccionado, this.Filtro);
            #endregion
            #endregion

        }
        #endregion

        bool BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorVisible
        {
            get { return base.ErrorVisible; }
        }
        string BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorHtml
        {
            get { return base.ErrorHtml; }
        }
    }
}
