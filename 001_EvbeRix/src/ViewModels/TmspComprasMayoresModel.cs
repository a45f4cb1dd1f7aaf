using System;
using System.Collections.Generic;
using BrilalinComun;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections;

namespace EvbeRix.ViewModels
{
    /// <summary>
    /// Detail row for largest purchases; amount shown as "#,##0" and percentage as "#,##0.00", so
    /// 12.345 shows "12.35".
    /// </summary>
    public class TmspComprasItemListaDet2
    {
        #region Campos
        private decimal FCompraCantidad;
        private decimal FPerc;
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public string CompraCantidad { get { return this.FCompraCantidad.ToString("#,##0"); } set { try { FCompraCantidad = decimal.Parse(value); } catch { FCompraCantidad = 0M; } } }
        public string Perc { get { return this.FPerc.ToString("#,##0.00"); } set { try { FPerc = decimal.Parse(value); } catch { FPerc = 0M; } } }

        #endregion
    }

    public class TmspComprasMayoresModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
    {
        #region Constantes
        /// <summary>
        /// Texts thrown by ValidarParametros when the maximum count is not a whole number or is
        /// below 1.
        /// </summary>
        public const string cMensajeMaxNumerico = "El número máximo debe ser un valor numérico entero.";
        public const string cMensajeMin = "El número máximo no debe ser menor a 1.";
        #endregion

        #region Campos
        private decimal FCompraCantidadTotal;
        private decimal FPorcentajeTotal;
        private decimal FCompraNElementos;
        #endregion

        #region Propiedades
        public int NumTotalElementos { get; set; } // Número total de elementos que se han consultado

        public bool OcultarItemsNoImprimibles { get; set; } // Propiedad que controlará la visibilidad de los items del reporte con el mismo nombre

        /// <summary>
        /// Encabezado de la página de resultados
        /// </summary>
        public string EncabezadoTotales
        {
            get
            {
                string aEncabezado = string.Empty;

                switch (this.DetallarPorSeleccionado)
                {
                    case "Artículo":
                        aEncabezado = "artículos";
                        break;

                    case "Línea de artículos":
                        aEncabezado = "líneas";
                        break;

                    case "Grupo de líneas":
                        aEncabezado = "grupos";
                        break;

                    case "Almacén":
                        aEncabezado = "almacenes";
                        break;

                    case "Tipo de proveedores":
                        aEncabezado = "tipos";
                        break;

                    case "Proveedor":
                        aEncabezado = "proveedores";
                        break;

                    default:
                        // No se encontró detalle por alguna razón
                        break;
                }

                // Singular forms: "proveedores" and "almacenes" need special cases; the rest drop
                // their final "s", e.g. "líneas" to "línea".
                if (this.NumTotalElementos == 1)
                {
                    // Hacer serlo singular

                    if (aEncabezado == "proveedores")
                    {
                        aEncabezado = "proveedor";
                    }
                    else if (aEncabezado == "almacenes")
                    {
                        aEncabezado = "almacén";
                    }
                    else if (aEncabezado.Length > 0)
                    {
                        // Manera más fácil
                        aEncabezado = aEncabezado.Substring(0, aEncabezado.Length - 1);
                    }
                }

                return NumTotalElementos.ToString() + " " + aEncabezado;
            }
        }

        /// <summary>
        /// Encabezado de la lista de detalles en los resultados
        /// </summary>
        public string EncabezadoDetalles
        {
            get
            {
                // Returns the column caption for each "Detallar por" option; an unknown or null
                // choice gives an empty string.
                if (DetallarPorSeleccionado == "Artículo")
                {
                    return "Artículo";
                }

                if (DetallarPorSeleccionado == "Línea de artículos")
                {
                    return "Línea";
                }

                if (DetallarPorSeleccionado == "Grupo de líneas")
                {
                    return "Grupo";
                }

                if (DetallarPorSeleccionado == "Almacén")
                {
                    return "Almacén";
                }

                if (DetallarPorSeleccionado == "Tipo de proveedores")
                {
                    return "Tipo";
                }

                if (DetallarPorSeleccionado == "Proveedor")
                {
                    return "Proveedor";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Lista llenada en el constructor con las opciones para el combo de "Periodo:"
        /// </summary>
        public List<string> Periodos { get; set; }

        /// <summary>
        /// Visibilidad de la SEGUNDA LÍNEA en el encabezado con todos los datos seleccionados por el usuario del panel de resultados
        /// (es decir, visibilidad de PeriodoEnc y UnidadesEnc) (esto debido al combo de las opciones "Compras en:")
        /// </summary>
        public bool VisSegundaLineaEnc
        {
            get
            {
                // Compares the formatted strings, not the decimals, so two totals that round to
                // the same whole number count as equal and hide the line.
                return this.CompraCantidadTotal != this.CompraNElementos;
            }
        }

        /// <summary>
        /// Item del combobox "Periodo:" que ha sido seleccionado realmente por el usuario
        /// </summary>
        public string PeriodoSeleccionado { get; set; }

        /// <summary>
        /// Lista llenada en el constructor con las opciones para el combo de "Detallar por:" 
        /// </summary>
        public List<string> DetallarPor { get; set; }

        /// <summary>
        /// Item del combobox "Detallar por:" que ha sido seleccionado realmente por el usuario
        /// </summary>
        public string DetallarPorSeleccionado { get; set; }



        /// <summary>
        /// TmspBoArticulo o TmspBoProveedor para consulta anual por artículo o proveedor.
        /// Esta propiedad se utiliza para conocer si el encabezado de esta clase donde se muestran todos los datos seleccionados
        /// mostrará sólo 1 o 2 líneas en lugar de 3, además de que muestra el artículo o proveedor seleccionado.
        /// Con que 1 de estas 2 propiedades tenga un valor distinto a nulo será suficiente
        /// </summary>
        public int ArticuloId { get; set; }
        public int ProveedorId { get; set; }
        /// <summary>
        /// Only an article query offers the amount/units choice; supplier queries never do.
        /// </summary>
        public bool VisibilidadSelectorImporteUnidades { get { return this.ArticuloId != 0; } }

        [DisplayName("Fecha inicial:")]
        public string FechaInicial { get; set; }

        [DisplayName("Fecha final:")]
        public string FechaFinal { get; set; }

        public string ComprasEnSeleccionado { get; set; } // Item del combobox "Compras en:" que ha sido seleccionado realmente por el usuario
        public string NombreElemento // Nombre del artículo o proveedor (opcional)
        {
            get
            {
                // Each read loads the record from storage, so the view should read this once; the
                // article takes precedence when both ids are set.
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
                // Null or empty selection gives no caption; otherwise "Compras en importe" or
                // "Compras en unidades".
                if (!string.IsNullOrEmpty(this.ComprasEnSeleccionado))
                {
                    return "Compras en " + this.ComprasEnSeleccionado.ToLower();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Visibilidad del control del pager
        /// </summary>
        public bool MostrarPager { get { return !(TotalPaginas == 1); } }

        /// <summary>
        /// Propiedad para controlar la visibilidad de la lista de detalles
        /// </summary>
        public bool ListaDetallesVisible { get { if (this.ListaDet != null && this.ListaDet.Count > 0) { return true; } else return false; } }


        public string CompraCantidadTotal { get { return this.FCompraCantidadTotal.ToString("#,##0"); } set { try { FCompraCantidadTotal = decimal.Parse(value); } catch { FCompraCantidadTotal = 0M; } } }
        /// <summary>
        /// Percentage total uses "##0.00" without grouping, unlike the amount fields.
        /// </summary>
        public string PorcentajeTotal { get { return this.FPorcentajeTotal.ToString("##0.00"); } set { try { FPorcentajeTotal = decimal.Parse(value); } catch { FPorcentajeTotal = 0M; } } }
        public string CompraNElementos { get { return this.FCompraNElementos.ToString("#,##0"); } set { try { FCompraNElementos = decimal.Parse(value); } catch { FCompraNElementos = 0M; } } }
        public List<TmspComprasItemListaDet2> ListaDet { get; set; }


        [DisplayName("Compras en:")]
        public List<string> ComprasEn { get; set; } // Opciones para el DropDownList de tipo de vista "Compras en:"

        public bool CancelarVisible { get; set; } // Visibilidad del botón Cancelar
        public int PaginaActual { get; set; } // Número de página actual
        public int TotalPaginas { get; set; } // Número total de páginas
        public string NombreFavorita { get; set; } // Nombre ntroducido por el usuario para la consulta favorita
        public string NumMaximoElementos { get; set; }
        /// <summary>
        /// Indica si la consulta de Compras mayores (como la gráfica de compras por mes)
        /// es sobre un PROVEEDOR O UN ARTÍCULO. En ese caso, no mostraremos el combo de "Detallar por:"
        /// </summary>
        public bool EsConsultaProveedorOArticulo { get { return this.ProveedorId != 0 || this.ArticuloId != 0; } }

        public bool EsConsultaDefault { get; set; } // Indica si la consulta es Default (Ventas Diarias, o alguna otra consulta que siempre se esté ejecutando)

        #endregion

        #region Métodos

        /// <summary>
        /// Case-sensitive exact match against the options loaded by LlenarListas.
        /// </summary>
        public bool FindDetallarPor(string ACadena)
        {
            foreach (string s in DetallarPor)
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
        public TmspComprasMayoresModel()
        {
            this.Periodos = new List<string>() { "Del día", "De la semana", "Del mes", "Del año", "Otro" };
            this.DetallarPor = new List<string>();
            this.ComprasEn = new List<string>() { "Importe", "Unidades" };
            // Both dates default to today as "dd/MM/yyyy" text; they are stored as strings, not
            // parsed here.
            this.FechaInicial = DateTime.Now.ToString("dd/MM/yyyy");
            this.FechaFinal = DateTime.Now.ToString("dd/MM/yyyy");
            this.ListaDet = new List<TmspComprasItemListaDet2>();
            // Paging starts at 1, not 0.
            this.PaginaActual = 1;
            this.OcultarItemsNoImprimibles = false;
            this.EsConsultaDefault = true; // El valor de la propiedad se debe asignar desde afuera del ViewModel
        }

        /// <summary>
        /// Este método DEBE llamarse al entrar a la página de las opciones del reporte personalizado
        /// </summary>
        /// <param name="AListasSeleccion"></param>
        public void LlenarListas(System.Collections.ArrayList AListasSeleccion, bool AEsConsultaArticulo, bool AEsConsultaProveedor)
        {
            ArrayList datos = AListasSeleccion;

            #region Combo "Detallar por"
            this.DetallarPor.Clear();
            if (datos.IndexOf("Artículo") >= 0 && !AEsConsultaArticulo)
            {
                this.DetallarPor.Add("Artículo");
            }
            if (datos.IndexOf("Línea de artículos") >= 0 && !AEsConsultaArticulo)
            {
                this.DetallarPor.Add("Línea de artículos");
            }
            if (datos.IndexOf("Grupo de líneas") >= 0 && !AEsConsultaArticulo)
            {
                this.DetallarPor.Add("Grupo de líneas");
            }
            if (datos.IndexOf("Almacén") >= 0)
            {
                this.DetallarPor.Add("Almacén");
            }
            if (datos.IndexOf("Proveedor") >= 0 && !AEsConsultaProveedor)
            {
                this.DetallarPor.Add("Proveedor");
            }
            if (datos.IndexOf("Tipo de proveedor") >= 0 && !AEsConsultaProveedor)
            {
                // The selection list is named "Tipo de proveedor" but the option added is "Tipo de
                // proveedores", which is the text EncabezadoTotales expects.
                this.DetallarPor.Add("Tipo de proveedores");
            }
            #endregion

        }

        /// <summary>
        /// Función para verificar si el objeto ViewModel es correcto antes de usarse (en todos sus campos correspondientes)
        /// </summary>
        public void ValidarParametros()
        {
            int aNumMax;

            // Revisar que el número máximo sea un valor numérico
            if (!int.TryParse(NumMaximoElementos, out aNumMax))
            {
                this.FocoId = "txtbxNumMax";
                throw new TmspException(EvbeRix.ViewModels.TmspComprasMayoresModel.cMensajeMaxNumerico, 0, "TmspVentasAnioModel.Validar");
            }

            // Revisar que el número máximo no sea menor a 1 para evitar resultados sin sentido
            if (aNumMax < 1)
            {
                this.FocoId = "txtbxNumMax";
                throw new TmspException(EvbeRix.ViewModels.TmspComprasMayoresModel.cMensajeMin, 1, "TmspVentasAnioModel.Validar");
            }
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
