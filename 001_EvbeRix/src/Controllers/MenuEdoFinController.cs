/*
 * Manages which financial-statement definitions appear in a consultation menu. The browse action
 * loads the definitions and the saved menu into Session, then renders the visible items as HTML
 * links sorted by name. The edit action lists every item as two parallel lists of names and
 * visibility flags. Saving posts those lists back, updates visibility on the Session menu and
 * persists the whole menu. Each action first checks the user's privilege and redirects home if it
 * fails. `LigaActual` remembers the last link the client reported, for returning to that anchor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvbeRix.ViewModels;
using BrilalinContabilidad;
using System.Web;
using System.Web.Mvc;
using BrilalinComunMVC.Controllers;
using BrilalinComun;

namespace EvbeRix.Controllers
{
    /// <summary>
    /// The menu object is shared between actions through Session, and the browse and edit models
    /// are rebuilt on each request.
    /// </summary>
    public class MenuEdoFinController:TmspController
    {
        private const String cMensajeNoHayEspecsEdoFin="No hay estados financieros definidos en Contabilidad.";
        /// <summary>
        /// Returns an empty string when no link has been recorded in Session yet.
        /// </summary>
        public virtual String LigaActual
        {
            get
            {
                if (Session["LigaMenuEdoFinActual"] != null)
                {
                    return Session["LigaMenuEdoFinActual"].ToString();
                }
                else
                {
                    return "";
                }
            }
            set
            {
                Session["LigaMenuEdoFinActual"] = value;
            }
        }
        /// <summary>
        /// Null until `Inicializar` runs in the browse action, so saving and editing depend on an
        /// earlier browse in the same session.
        /// </summary>
        public TmspMenuEdoFin MenuEdoFin
        {
            get
            {
                return (TmspMenuEdoFin)Session["MenuEdoFinController.MenuEdoFin"];
            }
            set
            {
                Session["MenuEdoFinController.MenuEdoFin"] = value;
            }
        }

        public TmspMenuEdoFinModelBrowse ModeloBrowse
        {
            get;
            set;
        }
        public TmspMenuEdoFinModelEdicion ModeloEdicion
        {
            get;
            set;
        }
        /// <summary>
        /// Vuelve a mostrar el browse
        /// </summary>
        public ActionResult ActionCancelar()
        {
            return RedirectToAction("ActionMenuBrowse");
        }
        /// <summary>
        /// Guarda los ajustes hechos y salva en tabla
        /// </summary>
        public ActionResult ActionGuardar(TmspMenuEdoFinModelEdicion AModelo)
        {
            // Names and flags are matched by position: the flag at index i applies to the name at
            // index i, so the bool list must have at least as many entries as the name list.
            ModeloEdicion=AModelo;
            try
            {
                ChecarPermiso();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            var lItems=MenuEdoFin.ListaElementosMenu;
            int lIndice=0;
            foreach (String lItem in ModeloEdicion.EstadosFinancierosCad)
            {
                if (ModeloEdicion.EstadosFinancierosBool[lIndice])
                {
                    // Items are found by exact name, and only the first match is changed; a name
                    // with no match is skipped.
                    TmspItemMenuEdoFin lItemAEditar=lItems.Find(i => i.EspecEdoFin.Nombre.Equals(lItem));
                    if (lItemAEditar!=null) lItemAEditar.Visible=true;
                }
                else
                {
                    TmspItemMenuEdoFin lItemAEditar=lItems.Find(i => i.EspecEdoFin.Nombre.Equals(lItem));
                    if (lItemAEditar != null) lItemAEditar.Visible=false;
                }
                lIndice++;
            }
            // The whole menu held in Session is persisted, including items that were not on the
            // form.
            var lPersMenuEdoFin=new TmspPersMenuEdoFin();
            lPersMenuEdoFin.Guardar(MenuEdoFin);
            return RedirectToAction("ActionMenuBrowse");
        }
        /// <summary>
        /// Método para mostrar acción de browse
        /// </summary>
        public ActionResult ActionMenuBrowse()
        {
            ModeloBrowse=new TmspMenuEdoFinModelBrowse();
            try
            {
                ChecarPermiso();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            try
            {
                Inicializar();
            }
            catch (TmspException ex)
            {
                // The "Inicializar" reference marks the no-definitions case, which hides the list
                // and shows a fixed message instead of the exception text.
                if (ex.Referencia=="Inicializar")
                {
                    ConfigurarPantallaNoEspecsEdoFin();
                    return View("MenuBrowse", ModeloBrowse);
                }
                ModeloBrowse.Error.Add(ex.MessageBrilalin);
                return View("MenuBrowse", ModeloBrowse);
            }
            ModoBrowse();
            return View("MenuBrowse", ModeloBrowse);
        }
        /// <summary>
        /// Método para mostrar acción de edición
        /// </summary>
        public ActionResult ActionMenuEdicion()
        {
            ModeloEdicion=new TmspMenuEdoFinModelEdicion();
            try
            {
                ChecarPermiso();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            ModoEdicion();
            return View("MenuEdicion", ModeloEdicion);
        }

        private void ConfigurarPantallaNoEspecsEdoFin()
        {
            ModeloBrowse.Error.Add(cMensajeNoHayEspecsEdoFin);
            ModeloBrowse.EdosFinVisibles=false;
        }

        private void ChecarPermiso()
        {
            // Throws `TmspException` when the global user lacks privilege "C50"; every caller
            // catches this and redirects to the home page.
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C50"))
                throw new TmspException("El usuario no tiene permisos.", 0, "MenuEdoFinController.ChecarPermiso");
        }

        /// <summary>
        /// Cambia a modo browse
        /// </summary>
        private void ModoBrowse()
        {
            GenerarMenuBrowse();
            ModeloBrowse.IdUltimaLiga=LigaActual;
        }

        /// <summary>
        /// Cambia a modo edición
        /// </summary>
        private void ModoEdicion()
        {
            GenerarMenuEdicion();
            ModeloEdicion.IdUltimaLiga=LigaActual;
        }

        /// <summary>
        /// Recupera los datos y no se disponibiliza la página.
        /// </summary>
        private void Inicializar()
        {
            // The Session menu is replaced before the check, so when no definitions exist it is
            // left as an empty menu and the exception tagged "Inicializar" is thrown.
            MenuEdoFin=new TmspMenuEdoFin();
            TmspPersMenuEdoFin lPersMenu=new TmspPersMenuEdoFin();
            List<TmspEspecEdoFin> lEspecs=new List<TmspEspecEdoFin>();
            TmspPersEspecEdoFin lPersEspecEdoFin=new TmspPersEspecEdoFin(lEspecs);
            lPersEspecEdoFin.RecuperarLista();
            if (lEspecs.Count == 0)
                throw new TmspException(cMensajeNoHayEspecsEdoFin, 0, "Inicializar");
            MenuEdoFin=lPersMenu.Recuperar();
            MenuEdoFin.ActualizarLista();
        }

        /// <summary>
        /// Genera el menú de browse como html
        /// </summary>
        private void GenerarMenuBrowse()
        {
            // Anchor numbers count every item in name order, including hidden ones; for example,
            // with three items whose second is hidden, the output holds EDOF1 and EDOF3.
            var lStringBuilder=new StringBuilder();
            var lNumItem=1;
            var lMenuEdoFin=MenuEdoFin.ListaElementosMenu.OrderBy(i => i.EspecEdoFin.Nombre);
            foreach (TmspItemMenuEdoFin lItemMenuEdoFin in lMenuEdoFin)
            {
                // The name is HTML-encoded for display, and the definition id is written into the
                // data URL as text.
                String lItem="<div class=\"ItemMenuCons\">"+
                            "<a name=\"EDOF"+lNumItem.ToString()+"\"></a>"+
                            "<a href=\"#\" "+
                            "data-url-consulta=\"../EdoFin/ActionParametros?idestado="+lItemMenuEdoFin.EspecEdoFin.Id.ToString()+"\" "+
                            "data-anchor-retorno=\"EDOF"+lNumItem.ToString()+"\" >"+
                            HttpUtility.HtmlEncode(lItemMenuEdoFin.EspecEdoFin.Nombre)+"</a> "+
                            "</div> ";
                if (lItemMenuEdoFin.Visible)
                {
                    lStringBuilder.Append(lItem);
                 }
                lNumItem=lNumItem+1;
            }
            ModeloBrowse.HtmlMenu=lStringBuilder.ToString();
        }
        /// <summary>
        /// Stores the anchor id reported by the client; returning null makes MVC send an empty
        /// response.
        /// </summary>
        public ActionResult ActualizarLigaActual(string AId)
        {
            LigaActual=AId;
            return null;
        }
        /// <summary>
        /// Genera el menú de edición
        /// </summary>
        private void GenerarMenuEdicion()
        {
            // Uses the same name ordering as the browse list and adds the names and visibility
            // flags in step, giving the parallel lists that `ActionGuardar` reads back.
            foreach (TmspItemMenuEdoFin lItemMenu in MenuEdoFin.ListaElementosMenu.OrderBy(i => i.EspecEdoFin.Nombre))
            {
                ModeloEdicion.EstadosFinancierosCad.Add(lItemMenu.EspecEdoFin.Nombre);
                ModeloEdicion.EstadosFinancierosBool.Add(lItemMenu.Visible);
            }
        }
    }
}
