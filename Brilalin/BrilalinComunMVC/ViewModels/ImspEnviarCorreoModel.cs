/*
 * Contract for the send-mail view model: the error list with its visible flag and HTML form, focus
 * and title, the message fields, and the mail accounts offered as sender.
 */
using System.Collections.Generic;

namespace BrilalinComunMVC.ViewModels
{
  /// <summary>
  /// Modelo de la vista "Enviar correo" de cualquier página.
  /// </summary>
  public interface ImspEnviarCorreoModel
  {
    /// <summary>
    /// Read-only; Error is the list that can be set.
    /// </summary>
    bool ErrorVisible { get; }
    string ErrorHtml { get; }
    List<string> Error { get; set; }
    string FocoId { get; set; }
    string TituloPagina { get; set; }
    string Para { get; set; }
    string Asunto { get; set; }
    string EtiquetaAdjunto { get; set; }
    string Cuerpo { get; set; }
    bool ErrorRecuperarPrefsCorreo { get; set; }
    Dictionary<int, string> ListaCuentasCorreo { get; set; }
    List<string> DescCuentaCorreo { get; set; }
    int CuentaCorreoId { get; set; }
  }
}
