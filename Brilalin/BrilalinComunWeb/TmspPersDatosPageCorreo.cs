using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Xml.Linq;
using BrilalinComun;

namespace BrilalinComunWeb
{
  /// <summary>
  /// Datos del correo de una página: los valores iniciales (asunto, destinatarios), los que se
  /// imponen a lo guardado (anexos, ...) y las preferencias que el usuario dejó la última vez que
  /// envió esa página (destinatarios y cuenta remitente), guardadas como opción bajo LlaveRegistry y
  /// NombreValorRegistry.
  /// </summary>
  public class TmspPersDatosPageCorreo
  {
    public TmspPersDatosPageCorreo(TmspCorreo AValoresIniciales, TmspCorreo AValoresOverride)
    {
      CorreoValoresIniciales = AValoresIniciales;
      CorreoValoresOverride = AValoresOverride;
    }

    /// <summary>Dónde se guardan las preferencias; todas se guardan en las opciones de la empresa.</summary>
    public TmspCommon.TmspSessionType TipoRegistry { get; set; }
    public string LlaveRegistry { get; set; }
    public string NombreValorRegistry { get; set; }
    public TmspCorreo CorreoValoresIniciales { get; set; }
    public TmspCorreo CorreoValoresOverride { get; set; }

    /// <summary>Las preferencias guardadas (destinatarios y cuenta remitente), o null si no hay.</summary>
    public TmspCorreo Recuperar()
    {
      var lOpcion = new TmspOpcion(LlaveRegistry, NombreValorRegistry);
      new TmspPersistorOpcion().Recuperar(lOpcion);
      if (string.IsNullOrEmpty(lOpcion.ValorString))
        return null;

      var lRaiz = XElement.Parse(lOpcion.ValorString);
      var lCorreo = new TmspCorreo { CuentaCorreoId = (int)lRaiz.Attribute("CuentaCorreoId") };
      foreach (XElement lPara in lRaiz.Elements("Para"))
        lCorreo.Destinatarios.Add(new MailAddress(lPara.Value));
      return lCorreo;
    }

    public void Guardar(TmspCorreo ACorreo)
    {
      var lRaiz = new XElement("PreferenciasCorreo",
        new XAttribute("CuentaCorreoId", ACorreo.CuentaCorreoId.ToString(CultureInfo.InvariantCulture)),
        ACorreo.Destinatarios.Select(d => new XElement("Para", d.Address)));
      new TmspPersistorOpcion().Guardar(new TmspOpcion(LlaveRegistry, NombreValorRegistry) { ValorString = lRaiz.ToString() });
    }
  }
}
