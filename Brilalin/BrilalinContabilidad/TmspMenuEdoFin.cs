using System.Collections.Generic;
using BrilalinComun;

namespace BrilalinContabilidad
{
  /// <summary>Un estado financiero del menú y si el usuario lo quiere ver.</summary>
  public class TmspItemMenuEdoFin
  {
    public TmspEspecEdoFin EspecEdoFin { get; set; }
    public bool Visible { get; set; }
  }

  /// <summary>
  /// Menú de estados financieros de un usuario: los estados definidos en Contabilidad y cuáles ve.
  /// </summary>
  public class TmspMenuEdoFin
  {
    public TmspMenuEdoFin()
    {
      ListaElementosMenu = new List<TmspItemMenuEdoFin>();
    }

    public List<TmspItemMenuEdoFin> ListaElementosMenu { get; set; }

    /// <summary>
    /// Pone el menú al día con los estados definidos ahora en Contabilidad: los que ya estaban
    /// conservan su visibilidad, los nuevos entran visibles y los que ya no existen salen.
    /// </summary>
    public void ActualizarLista()
    {
      var lEspecs = new List<TmspEspecEdoFin>();
      new TmspPersEspecEdoFin(lEspecs).RecuperarLista();
      var lLista = new List<TmspItemMenuEdoFin>();
      foreach (TmspEspecEdoFin lEspec in lEspecs)
      {
        TmspItemMenuEdoFin lAnterior = ListaElementosMenu.Find(i => i.EspecEdoFin.Id == lEspec.Id);
        lLista.Add(new TmspItemMenuEdoFin { EspecEdoFin = lEspec, Visible = lAnterior == null || lAnterior.Visible });
      }
      ListaElementosMenu = lLista;
    }
  }

  /// <summary>
  /// Guarda y lee el menú de estados financieros del usuario, como XML en las opciones
  /// (\&lt;Sistema&gt;\&lt;Usuario&gt;, MenuEdoFin).
  /// </summary>
  public class TmspPersMenuEdoFin
  {
    private readonly TmspPersValorSerializado FPersValor;

    public TmspPersMenuEdoFin()
    {
      var lGlobales = TmspStrgyVarGlobales.GetInstancia();
      FPersValor = new TmspPersValorSerializado(lGlobales.GetSesion("Empresa"))
      {
        LlaveRegistry = @"\" + lGlobales.Sistema + @"\" + lGlobales.Usuario.Nombre,
        NombreValor = "MenuEdoFin"
      };
    }

    /// <summary>El menú guardado, o uno vacío si el usuario no ha guardado ninguno.</summary>
    public TmspMenuEdoFin Recuperar()
    {
      return FPersValor.Recuperar<TmspMenuEdoFin>() ?? new TmspMenuEdoFin();
    }

    public void Guardar(TmspMenuEdoFin AMenu)
    {
      FPersValor.Guardar(AMenu);
    }
  }
}
