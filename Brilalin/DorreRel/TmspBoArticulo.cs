using BrilalinComun;

namespace DorreRel
{
  /// <summary>
  /// Artículo del inventario.
  /// </summary>
  public class TmspBoArticulo : TmspObjetoDeNegocio
  {
    public TmspBoArticulo()
    {
      Persistor = new TmspPersistorArticulo(this);
      Inicializar();
    }

    public string Nombre { get; set; }
    public string Clave { get; set; }
    public string UVenta { get; set; }
    public string Seguimiento { get; set; }
    public bool EsAlmacenable { get; set; }
    public bool EsJuego { get; set; }
    public string Estatus { get; set; }
    public string CausaSusp { get; set; }
    public int LineaId { get; set; }
    public int GrupoId { get; set; }

    /// <summary>Suspendido con el estatus "S" o "R", como un proveedor.</summary>
    public bool Suspendido
    {
      get { return Estatus == "S" || Estatus == "R"; }
    }

    public override void Inicializar()
    {
      base.Inicializar();
      Nombre = string.Empty;
      Clave = string.Empty;
      UVenta = string.Empty;
      Seguimiento = string.Empty;
      EsAlmacenable = false;
      EsJuego = false;
      Estatus = string.Empty;
      CausaSusp = string.Empty;
      LineaId = 0;
      GrupoId = 0;
    }
  }

  /// <summary>
  /// Buscador de artículos por nombre o por clave.
  /// </summary>
  public class TmspBuscadorArticulos : TmspBuscador
  {
    public TmspBuscadorArticulos()
    {
      FPersitor = new TmspPersistorBuscadorArticulos(this);
    }

    protected override string GetNombreBuscador()
    {
      return "ARTICULOS";
    }
  }

  /// <summary>
  /// Preferencias de inventarios de la empresa: el método de costeo ("C" costo promedio, "P" PEPS,
  /// "U" UEPS).
  /// </summary>
  public class TmspBoPreferenciasEmpresaInventarios : TmspObjetoDeNegocio
  {
    public TmspBoPreferenciasEmpresaInventarios()
    {
      Persistor = new TmspPersistorPreferenciasEmpresaInventarios(this);
      Inicializar();
    }

    public string MetodoCosteo { get; set; }

    public override void Inicializar()
    {
      base.Inicializar();
      MetodoCosteo = string.Empty;
    }
  }
}
