using System;
using System.Web;
using System.Web.Mvc;
using BrilalinComunMVC.Controllers;
using EvbeRix.ViewModels;
using BrilalinConsultas;
using BrilalinComun;

namespace EvbeRix.Controllers
{
    /// <summary>
    /// Shows the queries menu in browse mode and lets users with privilege C10 choose which
    /// predefined queries are visible. The open accordion section is persisted per user, and the
    /// last clicked link is kept in session.
    /// </summary>
    public class MenuConsultasController : TmspController
    {
        /// <summary>
        /// Modelo para el modo Browse
        /// </summary>
        public TmspMenuConsultasModelBrowse ModeloBrowse {get;set;}

        /// <summary>
        /// Modelo para el modo Edición
        /// </summary>
        public TmspMenuConsultasModelEdicion ModeloEdicion { get; set; }


        /// <summary>
        /// El valor del acordeón cuando está visible en modo Browse
        /// </summary>
        public string AcordeonVisible
        {
            get
            {
                // The option key joins the system and the user name, so each user of each system
                // keeps their own section. The getter and setter must build the same key, or reads
                // will miss what was written.
                TmspOpcion lOpcion = new TmspOpcion("\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre, "MenuConsultasSeccion");

                new TmspPersistorOpcion().Recuperar(lOpcion);

                if(!String.IsNullOrEmpty(lOpcion.ValorString))
                {
                    return lOpcion.ValorString;
                }

                // With no stored value, the predefined section opens by default.
                return "Predef";
            }
            set
            {
                TmspOpcion lOpcion = new TmspOpcion("\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre, "MenuConsultasSeccion");

                lOpcion.ValorString = value;

                new TmspPersistorOpcion().Guardar(lOpcion);
            }
        }



        /// <summary>
        /// Propiedad que contiene la Id de la última liga que se dio clic en el menú.
        /// </summary>
        public virtual string LigaActual
        {
           set
            {
                // Kept only in session, so it is lost when the session ends.
                Session["LigaMenuConsultasActual"] = value;
            }

            get
            {
                if (Session["LigaMenuConsultasActual"] != null)
                {
                    return Session["LigaMenuConsultasActual"].ToString();
                }

                // Empty string when no link has been clicked in this session.
                return "";
            }
        }


        #region Cargar Menu de Consultas - Edición y Browse

        /// <summary>
        /// Carga el menú general de consultas en modo Browse
        /// </summary>
        public ActionResult MenuBrowse()
        {
            try
            {
                ChecarPermiso();
            }
            catch (Exception)
            {
                // Any failure, including a missing privilege, sends the user to the home page
                // instead of showing an error.
                return this.RedirectToAction("Index", "Home");
            }

            ModeloBrowse = new TmspMenuConsultasModelBrowse();

            ConfigurarPantallaModoBrowse();

            return this.View("MenuBrowse", ModeloBrowse);
        }



        /// <summary>
        /// Carga el menú general de consultas en modo edición
        /// </summary>
        public ActionResult MenuEdicion()
        {
            ModeloEdicion = new TmspMenuConsultasModelEdicion();

            try
            {
                ChecarPermiso();
            }
            catch
            {
                return this.RedirectToAction("Index", "Home");
            }

            CargarMenu();

            return this.View("MenuEdicion", ModeloEdicion);
        }


        /// <summary>
        /// Accion para guardar los cambios del menu de consultas.
        /// </summary>
        public ActionResult ActionGuardar(TmspMenuConsultasModelEdicion AModel)
        {
            this.ModeloEdicion = AModel;

            try
            {
                // The permission check runs before anything is saved, so a post without the
                // privilege changes nothing.
                ChecarPermiso();
            }
            catch
            {
                return this.RedirectToAction("Index", "Home");
            }
            
            ActualizarMenu();
            
            return this.RedirectToAction("MenuBrowse");
        }


        private void ActualizarMenu()
        {
            // The menu is rebuilt from the full list of queries, not from the stored one. Items
            // whose description matches no branch below keep the visibility set by
            // CargarTodasConsultas.
            TmspMenuConsultas lMenuConsultas = new TmspMenuConsultas();
            lMenuConsultas.CargarTodasConsultas();

            foreach(TmspMenuConsultasItem lItem in lMenuConsultas.ListaMenuConsultas)
            {
                // Items are matched by exact description text. These strings must stay identical
                // to the ones in CargarMenu, or a query's visibility silently stops
                // round-tripping.
                if(lItem.Descripcion == "Ventas de un período")
                {
                    lItem.Visible = ModeloEdicion.PrefVentasPeriodo;
                }
                else if(lItem.Descripcion == "Ventas del año")
                {
                    lItem.Visible = ModeloEdicion.PrefVentasAnio;
                }
                else if(lItem.Descripcion == "Mayores ventas")
                {
                    lItem.Visible = ModeloEdicion.PrefVentasMayores;
                }
                else if(lItem.Descripcion == "Inventario actual")
                {
                    lItem.Visible = ModeloEdicion.PrefInvActual;
                }
                else if(lItem.Descripcion == "Inventario en el año")
                {
                    lItem.Visible = ModeloEdicion.PrefInvAnio;
                }
                else if(lItem.Descripcion == "Cartera")
                {
                    lItem.Visible = ModeloEdicion.PrefCartera;
                }
                else if(lItem.Descripcion == "Compras de un período")
                {
                    lItem.Visible = ModeloEdicion.PrefComprasPeriodo;
                }
                else if(lItem.Descripcion == "Compras del año")
                {
                    lItem.Visible = ModeloEdicion.PrefComprasAnio;
                }
                else if(lItem.Descripcion == "Mayores compras")
                {
                    lItem.Visible = ModeloEdicion.PrefMayoresCompras;
                }
                else if(lItem.Descripcion == "Cuentas por pagar")
                {
                    lItem.Visible = ModeloEdicion.PrefCuentasPorPagar;
                }
                else if(lItem.Descripcion == "Posición bancaria")
                {
                    lItem.Visible = ModeloEdicion.PrefPosicionBancaria;
                }
            }

            TmspPersMenuConsultas lPersMenuConsultas = new TmspPersMenuConsultas();
            // The saved menu becomes what CargarMenu recovers on the next edit.
            lPersMenuConsultas.Guardar(lMenuConsultas);

            //Actualizar el contenido del menú de consultas en las propiedades estáticas para que no sea necesario reiniciar el aplicativo.
            TmspMenusConsultas.MenuPredefinidas = null;
        }

        /// <summary>
        /// Regresa a menú browse sin guardar cambios
        /// </summary>
        public ActionResult ActionCancelar()
        {
            return this.RedirectToAction("MenuBrowse");
        }


        /// <summary>
        /// Determina las opciones, las selecciona y rellena el formato que se usara para mostrar las consultas.
        /// </summary>
        private void CargarMenu()
        {
            TmspPersMenuConsultas lPers = new TmspPersMenuConsultas();
            TmspMenuConsultas lMenu = lPers.Recuperar();

            // With no saved menu yet, the edit screen starts from the full list with its default
            // visibility.
            if (lMenu == null)
            {
                lMenu = new TmspMenuConsultas();
                lMenu.CargarTodasConsultas();
            }

            foreach(TmspMenuConsultasItem lMenuItem in lMenu.ListaMenuConsultas)
            {
                // A description not listed here leaves its model flag at the model's initial
                // value.
                if(lMenuItem.Descripcion == "Ventas de un período")
                {
                    ModeloEdicion.PrefVentasPeriodo = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Ventas del año")
                {
                    ModeloEdicion.PrefVentasAnio = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Mayores ventas")
                {
                    ModeloEdicion.PrefVentasMayores = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Inventario actual")
                {
                    ModeloEdicion.PrefInvActual = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Inventario en el año")
                {
                    ModeloEdicion.PrefInvAnio = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Cartera")
                {
                    ModeloEdicion.PrefCartera = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Compras de un período")
                {
                    ModeloEdicion.PrefComprasPeriodo = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Compras del año")
                {
                    ModeloEdicion.PrefComprasAnio = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Mayores compras")
                {
                    ModeloEdicion.PrefMayoresCompras = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Cuentas por pagar")
                {
                    ModeloEdicion.PrefCuentasPorPagar = lMenuItem.Visible;
                    continue;
                }
                if(lMenuItem.Descripcion == "Posición bancaria")
                {
                    ModeloEdicion.PrefPosicionBancaria = lMenuItem.Visible;
                    continue;
                }
            }

        }

        /// <summary>
        /// Verifica si el usuario tiene el privilegio para acceder / editar el menú.
        /// </summary>
        void ChecarPermiso()
        {
            //Si el usuario no tiene permisos para ver/editar el menu de consultas, lanza una excepción.
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C10"))
            {
                // The code and message are not shown; every caller catches the exception and
                // redirects to the home page.
                throw new TmspException(0, String.Empty);
            }
        }

        /// <summary>
        /// Se coloca aquí lógica que se requiere sólo en modo browse.
        /// </summary>
        private void ConfigurarPantallaModoBrowse()
        {
            //Asignar en que seccion se abrira el acordeon (Favorita, Predefinida o Personalizada)
            ModeloBrowse.IdAcordeonVisible = this.AcordeonVisible;

            //Mantener la última liga que se dio clic.
            ModeloBrowse.IdUltimaLiga = this.LigaActual;

            MostrarConsultasFavoritas();

            MostrarConsultasPersonalizadas();

            MostrarConsultasPredefinidas();

        }



        #endregion

        #region Consultas Favoritas, Predefinidas y Personalizadas

        /// <summary>
        /// Muestra las consultas favoritas en modo Browse.
        /// </summary>
        private void MostrarConsultasFavoritas()
        {
            ModeloBrowse.HtmlConsFavoritas = TmspMenusConsultas.MenuFavoritas;
        }


        /// <summary>
        /// Muestra las consultas predefinidas en modo Browse.
        /// </summary>
        private void MostrarConsultasPredefinidas()
        {
            ModeloBrowse.HtmlConsPrediseñadas = TmspMenusConsultas.MenuPredefinidas;
        }


        /// <summary>
        /// Muestra las consultas personalizadas en modo Browse.
        /// </summary>
        private void MostrarConsultasPersonalizadas()
        {
            string lHtmlConsPersonalizadas = "";

            try
            {
                // Reading the personalized menu can throw TmspException. Its message is shown as a
                // model error, and the browse page is still rendered.
                lHtmlConsPersonalizadas = TmspMenusConsultas.MenuPersonalizadas;
            }
            catch (TmspException lEx)
            {
                ModeloBrowse.Error.Add(lEx.MessageBrilalin);
            }

            // An empty result leaves HtmlConsPersonalizadas at the model's initial value instead
            // of overwriting it.
            if (!String.IsNullOrEmpty(lHtmlConsPersonalizadas))
            {
                ModeloBrowse.HtmlConsPersonalizadas = lHtmlConsPersonalizadas;
            }
        }
        #endregion

        #region ActiveAcordeon y Liga

        /// <summary>
        /// Método callback que actualiza la Id de la sección activa del acordeón (Favoritas, Predefinidas o Personalizadas).
        /// </summary>
        public ActionResult ActualizarAcordeonActual(string AId)
        {
            // Page callback. The section id is persisted per user, and returning null sends an
            // empty response.
            this.AcordeonVisible = AId;
            
            return null;
        }

        /// <summary>
        /// Método callback que actualiza la última liga seleccionada del menú.
        /// </summary>
        public ActionResult ActualizarLigaActual(string AId)
        {
            // Page callback. Unlike the accordion section, the link is kept only in session.
            this.LigaActual = AId;

            return null;
        }

        #endregion
    }
}
