using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BrilalinComun;

namespace BrilalinConsultas
{
  /// <summary>
  /// Una consulta predefinida del menú: su descripción, el controlador que la atiende y si el
  /// usuario la quiere ver.
  /// </summary>
  public class TmspMenuConsultasItem
  {
    public string Descripcion { get; set; }
    public string Controlador { get; set; }
    public bool Visible { get; set; }
  }

  /// <summary>
  /// Menú de las consultas predefinidas.
  /// </summary>
  public class TmspMenuConsultas
  {
    private static readonly string[][] cConsultas =
    {
      new[] { "Ventas de un período", "VentasPeriodo" }, new[] { "Ventas del año", "VentasAnio" },
      new[] { "Mayores ventas", "VentasMayores" }, new[] { "Inventario actual", "InventarioActual" },
      new[] { "Inventario en el año", "InventarioAnio" }, new[] { "Cartera", "CxcCartera" },
      new[] { "Compras de un período", "ComprasPeriodo" }, new[] { "Compras del año", "ComprasAnio" },
      new[] { "Mayores compras", "ComprasMayores" }, new[] { "Cuentas por pagar", "CxpAnalisis" },
      new[] { "Posición bancaria", "BancosPosicion" }
    };

    public TmspMenuConsultas()
    {
      ListaMenuConsultas = new List<TmspMenuConsultasItem>();
    }

    public List<TmspMenuConsultasItem> ListaMenuConsultas { get; private set; }

    /// <summary>Deja en el menú todas las consultas predefinidas, visibles.</summary>
    public void CargarTodasConsultas()
    {
      ListaMenuConsultas.Clear();
      foreach (string[] lConsulta in cConsultas)
        ListaMenuConsultas.Add(new TmspMenuConsultasItem { Descripcion = lConsulta[0], Controlador = lConsulta[1], Visible = true });
    }
  }

  /// <summary>
  /// Guarda, por usuario, qué consultas predefinidas ocultó del menú (opción
  /// \&lt;Sistema&gt;\&lt;Usuario&gt; "MenuConsultasOcultas": sus descripciones separadas por '|').
  /// </summary>
  public class TmspPersMenuConsultas
  {
    /// <summary>El menú con la visibilidad guardada, o null si el usuario nunca lo configuró.</summary>
    public TmspMenuConsultas Recuperar()
    {
      TmspOpcion lOpcion = Opcion();
      new TmspPersistorOpcion().Recuperar(lOpcion);
      if (lOpcion.ValorString == null)
        return null;

      var lOcultas = lOpcion.ValorString.Split('|');
      var lMenu = new TmspMenuConsultas();
      lMenu.CargarTodasConsultas();
      foreach (TmspMenuConsultasItem lItem in lMenu.ListaMenuConsultas)
        lItem.Visible = !lOcultas.Contains(lItem.Descripcion);
      return lMenu;
    }

    public void Guardar(TmspMenuConsultas AMenu)
    {
      TmspOpcion lOpcion = Opcion();
      lOpcion.ValorString = string.Join("|", AMenu.ListaMenuConsultas.Where(i => !i.Visible).Select(i => i.Descripcion));
      new TmspPersistorOpcion().Guardar(lOpcion);
    }

    private static TmspOpcion Opcion()
    {
      return new TmspOpcion(@"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre, "MenuConsultasOcultas");
    }
  }

  /// <summary>
  /// Una consulta favorita del usuario: su Id, su nombre y el controlador que la abre.
  /// </summary>
  public class TmspConsultaFavorita
  {
    public Guid Id { get; set; }
    public string Nombre { get; set; }
    public string Controlador { get; set; }
    /// <summary>El reporte de una favorita de un reporte personalizado; vacío en las demás.</summary>
    public string NombreReporte { get; set; }
    /// <summary>Alcance con que se guardó, como lo lee la consulta: "todos", "cliente", "articulo" o "proveedor".</summary>
    public string Alcance { get; set; }
    /// <summary>El cliente, artículo o proveedor de la favorita de uno; 0 en las de todos.</summary>
    public int ElementoId { get; set; }
  }

  /// <summary>
  /// Las consultas favoritas del usuario, por nombre.
  /// </summary>
  public class TmspConsultasFavoritas : List<TmspConsultaFavorita>
  {
  }

  /// <summary>
  /// Lee las favoritas del usuario. Cada persistor de consulta guarda sus parámetros bajo la llave
  /// \&lt;Sistema&gt;\&lt;Usuario&gt;\Consultas\&lt;Controlador&gt;, seguida de \&lt;Alcance&gt; en la de un
  /// cliente, artículo o proveedor (TmspPersConsulta.LlaveConsulta): la última consulta usada con el
  /// nombre "default" y cada favorita con su Guid; el nombre de la favorita y el Id de su elemento
  /// (ClienteId, ArticuloId o ProveedorId) van en el XML.
  /// </summary>
  public class TmspPersConsultasFavoritas : TmspPersistor
  {
    private readonly TmspConsultasFavoritas FFavoritas;

    public TmspPersConsultasFavoritas(TmspConsultasFavoritas AFavoritas)
    {
      FFavoritas = AFavoritas;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      string lLlave = @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\";
      FSesionBD.SetQuery("SELECT LLAVE, NOMBRE, VALOR FROM OPCIONES WHERE LLAVE STARTING WITH @LLAVE");
      FSesionBD.SetQueryParam("LLAVE", lLlave);
      FFavoritas.Clear();
      var lConsultas = new TmspMenuConsultas();
      lConsultas.CargarTodasConsultas();
      var lLector = FSesionBD.EjecutarQuery();
      try
      {
        while (lLector.Read())
        {
          Guid lId;
          if (!Guid.TryParse(lLector["NOMBRE"].ToString(), out lId))
            continue;
          // La llave lleva el controlador ("CxPAnalisis"); la liga lleva su nombre exacto, porque MVC
          // busca las vistas con el nombre de la dirección y el sistema de archivos distingue mayúsculas.
          string[] lLlaveConsulta = lLector["LLAVE"].ToString().Substring(lLlave.Length).Split('\\');
          string lControlador = lLlaveConsulta[0];
          string lAlcance = lLlaveConsulta.Length > 1 ? lLlaveConsulta[1] : string.Empty;
          TmspMenuConsultasItem lItem = lConsultas.ListaMenuConsultas.Find(i => string.Equals(i.Controlador, lControlador, StringComparison.OrdinalIgnoreCase));
          FFavoritas.Add(new TmspConsultaFavorita
          {
            Id = lId,
            Controlador = lItem == null ? lControlador : lItem.Controlador,
            Nombre = TmspPersConsulta.NombreFavorita(lLector["VALOR"].ToString()),
            Alcance = lAlcance == string.Empty ? "todos" : lAlcance.ToLowerInvariant(),
            ElementoId = lAlcance == string.Empty ? 0 : Convert.ToInt32(XDocument.Parse(lLector["VALOR"].ToString()).Root.Element(lAlcance + "Id").Value)
          });
        }
      }
      finally
      {
        lLector.Close();
      }
      FFavoritas.AddRange(TmspPersPreferenciasReporteNG.RecuperarFavoritas());
      FFavoritas.Sort((a, b) => string.Compare(a.Nombre, b.Nombre, StringComparison.CurrentCultureIgnoreCase));
    }
  }

  /// <summary>Arma el HTML del menú de las consultas predefinidas visibles.</summary>
  public interface ImspBuilderMenuConsPredis
  {
    string GetMenu(TmspMenuConsultas AMenu);
  }

  /// <summary>Arma el HTML del menú de los reportes personalizados.</summary>
  public interface ImspBuilderMenuReportesPers
  {
    string GetMenuReportesPers(List<string> ANombresReportes);
  }

  /// <summary>Arma el HTML del menú de las consultas favoritas.</summary>
  public interface ImspBuilderMenuFavoritas
  {
    string GetMenu(TmspConsultasFavoritas AFavoritas);
  }
}
