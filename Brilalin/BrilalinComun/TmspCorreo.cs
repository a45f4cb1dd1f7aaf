using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Web;

namespace BrilalinComun
{
  /// <summary>
  /// Valores de un correo: asunto, cuerpo, destinatarios, remitente (una de las cuentas de correo)
  /// y archivos anexos. Se envía con System.Net.Mail; si la llave "CorreoCarpetaRecogida" de la
  /// configuración tiene una carpeta (relativa a la raíz de la aplicación), el correo se deja en
  /// ella como archivo .eml en vez de entregarse a un servidor SMTP.
  /// </summary>
  public class TmspCorreo
  {
    public TmspCorreo()
    {
      Destinatarios = new Collection<MailAddress>();
      ArchivosAnexos = new List<string>();
    }

    public string AsuntoCorreo { get; set; }
    public string Cuerpo { get; set; }
    public List<string> ArchivosAnexos { get; set; }
    public Collection<MailAddress> Destinatarios { get; set; }

    /// <summary>Id de la cuenta de correo (CUENTAS_CORREO) desde la que se envía.</summary>
    public int CuentaCorreoId { get; set; }
    public MailAddress Remitente { get; set; }

    public void Enviar()
    {
      using (var lMensaje = new MailMessage { From = Remitente, Subject = AsuntoCorreo ?? string.Empty, Body = Cuerpo ?? string.Empty })
      using (var lCliente = new SmtpClient())
      {
        lMensaje.SubjectEncoding = lMensaje.BodyEncoding = new UTF8Encoding(false);
        foreach (MailAddress lDestinatario in Destinatarios)
          lMensaje.To.Add(lDestinatario);
        foreach (string lArchivo in ArchivosAnexos)
          lMensaje.Attachments.Add(new Attachment(lArchivo));

        string lCarpeta = ConfigurationManager.AppSettings["CorreoCarpetaRecogida"];
        if (!string.IsNullOrEmpty(lCarpeta))
        {
          lCliente.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
          lCliente.PickupDirectoryLocation = Path.Combine(HttpRuntime.AppDomainAppPath, lCarpeta);
          Directory.CreateDirectory(lCliente.PickupDirectoryLocation);
        }
        try
        {
          lCliente.Send(lMensaje);
        }
        finally
        {
          // Mono no cierra los archivos anexos al desechar el mensaje; la página no podría volver a escribirse.
          foreach (Attachment lAnexo in lMensaje.Attachments)
            lAnexo.ContentStream.Dispose();
        }
      }
    }
  }
}
