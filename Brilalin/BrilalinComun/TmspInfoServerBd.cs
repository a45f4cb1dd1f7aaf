using System;

namespace BrilalinComun
{
  /// <summary>
  /// Datos del servidor de base de datos.
  /// </summary>
  public static class TmspInfoServerBd
  {
    /// <summary>Fecha y hora del servidor de la base de datos de la empresa.</summary>
    public static DateTime GetFechaHoraServer()
    {
      return GetFechaHoraServerSesion("Empresa");
    }

    public static DateTime GetFechaHoraServerSesion(string ASesion)
    {
      var lSesion = TmspStrgyVarGlobales.GetInstancia().GetSesion(ASesion);
      lSesion.SetQuery("SELECT CURRENT_TIMESTAMP FROM RDB$DATABASE");
      return Convert.ToDateTime(lSesion.EjecutarQueryEscalar());
    }
  }
}
