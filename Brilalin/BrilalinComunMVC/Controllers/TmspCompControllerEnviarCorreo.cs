using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using BrilalinComun;
using BrilalinComunMVC.ViewModels;
using BrilalinComunWeb;

namespace BrilalinComunMVC.Controllers
{
  /// <summary>
  /// Componente "Enviar por correo" de una página: llena la forma (Vista) con los valores iniciales,
  /// las preferencias guardadas y los valores impuestos, y envía el correo con la cuenta elegida y
  /// los anexos. Se guarda en la sesión web entre abrir la forma y enviarla.
  /// </summary>
  public class TmspCompControllerEnviarCorreo
  {
    private const string cReferenciaValidar = "TmspCompControllerEnviarCorreo.ValidarDatos";

    public TmspCompControllerEnviarCorreo(ImspEnviarCorreoModel AVista)
    {
      Vista = AVista;
    }

    public ImspEnviarCorreoModel Vista { get; set; }
    public TmspPersDatosPageCorreo PersDatosPageCorreo { get; set; }

    /// <summary>
    /// Llena la forma. Si las preferencias guardadas no se pueden leer, la forma queda con los
    /// valores iniciales, las preferencias se descartan y se lanza TmspException con la referencia
    /// "ExistenPreferencias".
    /// </summary>
    public void AccionesIniciales()
    {
      TmspCorreo lIniciales = PersDatosPageCorreo.CorreoValoresIniciales;
      TmspCorreo lOverride = PersDatosPageCorreo.CorreoValoresOverride;
      Vista.Asunto = lIniciales.AsuntoCorreo;
      Vista.Cuerpo = lIniciales.Cuerpo;
      Vista.Para = Direcciones(lIniciales);
      Vista.CuentaCorreoId = Vista.ListaCuentasCorreo.Keys.FirstOrDefault();
      Vista.EtiquetaAdjunto = string.Join(", ", lOverride.ArchivosAnexos.Select(Path.GetFileName));

      TmspCorreo lGuardado;
      try
      {
        lGuardado = PersDatosPageCorreo.Recuperar();
      }
      catch (Exception ex)
      {
        new TmspPersistorOpcion().EliminarValor(PersDatosPageCorreo.LlaveRegistry, PersDatosPageCorreo.NombreValorRegistry);
        throw new TmspException("No se pudieron leer las preferencias de correo guardadas (" + ex.Message + "); se muestran los valores iniciales.", 0, "ExistenPreferencias");
      }
      if (lGuardado != null)
      {
        if (lGuardado.Destinatarios.Count > 0)
          Vista.Para = Direcciones(lGuardado);
        if (Vista.ListaCuentasCorreo.ContainsKey(lGuardado.CuentaCorreoId))
          Vista.CuentaCorreoId = lGuardado.CuentaCorreoId;
      }
      if (lOverride.Destinatarios.Count > 0)
        Vista.Para = Direcciones(lOverride);
      if (!string.IsNullOrEmpty(lOverride.AsuntoCorreo))
        Vista.Asunto = lOverride.AsuntoCorreo;
    }

    /// <summary>
    /// Valida la forma (códigos 1 y 3: destinatarios; 2 y 4: cuenta remitente), envía el correo con
    /// los anexos y guarda los destinatarios y la cuenta como preferencias de la página.
    /// </summary>
    public void EnviarSelected()
    {
      var lCorreo = new TmspCorreo
      {
        AsuntoCorreo = Vista.Asunto,
        Cuerpo = Vista.Cuerpo,
        CuentaCorreoId = Vista.CuentaCorreoId,
        ArchivosAnexos = PersDatosPageCorreo.CorreoValoresOverride.ArchivosAnexos
      };
      ValidarDatos(lCorreo);
      lCorreo.Enviar();
      PersDatosPageCorreo.Guardar(lCorreo);
    }

    private void ValidarDatos(TmspCorreo ACorreo)
    {
      string[] lDirecciones = (Vista.Para ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(d => d.Trim()).Where(d => d.Length > 0).ToArray();
      if (lDirecciones.Length == 0)
        throw new TmspException("Indique a quién se envía el correo.", 1, cReferenciaValidar);
      foreach (string lDireccion in lDirecciones)
        ACorreo.Destinatarios.Add(Direccion(lDireccion, "La dirección " + lDireccion + " del destinatario no es válida.", 3));

      string lCuenta;
      if (!Vista.ListaCuentasCorreo.TryGetValue(Vista.CuentaCorreoId, out lCuenta))
        throw new TmspException("Elija la cuenta de correo desde la que se envía.", 2, cReferenciaValidar);
      ACorreo.Remitente = Direccion(lCuenta, "La cuenta de correo " + lCuenta + " no es una dirección válida.", 4);
    }

    private static MailAddress Direccion(string ADireccion, string AMensaje, int ACodigo)
    {
      try
      {
        return new MailAddress(ADireccion);
      }
      catch (FormatException)
      {
        throw new TmspException(AMensaje, ACodigo, cReferenciaValidar);
      }
    }

    private static string Direcciones(TmspCorreo ACorreo)
    {
      return string.Join(", ", ACorreo.Destinatarios.Select(d => d.Address));
    }
  }
}
