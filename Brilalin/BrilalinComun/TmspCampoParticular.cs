using System.Collections.Generic;

namespace BrilalinComun
{
  /// <summary>
  /// Campo particular (definido por la empresa) de un objeto: nombre y valor.
  /// </summary>
  public class TmspCampoParticular
  {
    /// <summary>Clase de objeto a la que pertenecen los campos.</summary>
    public enum TmspClaveObjeto
    {
      cloGeneral,
      mspDoctoCp,
      mspcpCreditoDocumentoCxP
    }

    public string NombreCampo { get; set; }

    public string ValorCampo { get; set; }
  }

  /// <summary>
  /// Guarda y lee los campos particulares de un objeto en la tabla CAMPOS_PARTICULARES.
  /// </summary>
  public class TmspPersCamposParticulares : TmspPersistor
  {
    private readonly List<TmspCampoParticular> FCampos;
    private readonly TmspCampoParticular.TmspClaveObjeto FClaveObjeto;

    public TmspPersCamposParticulares(TmspSesionBD ASesionBD, TmspCampoParticular.TmspClaveObjeto AClaveObjeto)
      : this(ASesionBD, new List<TmspCampoParticular>(), AClaveObjeto)
    {
    }

    public TmspPersCamposParticulares(TmspSesionBD ASesionBD, List<TmspCampoParticular> ACampos, TmspCampoParticular.TmspClaveObjeto AClaveObjeto)
    {
      FSesionBD = ASesionBD;
      FCampos = ACampos;
      FClaveObjeto = AClaveObjeto;
    }

    /// <summary>Llena la lista con los campos del objeto.</summary>
    public override void Recuperar(int AObjetoId)
    {
      FCampos.Clear();
      FSesionBD.SetQuery("SELECT NOMBRE_CAMPO, VALOR FROM CAMPOS_PARTICULARES WHERE CLAVE_OBJETO = @CLAVE_OBJETO AND OBJETO_ID = @OBJETO_ID ORDER BY NOMBRE_CAMPO");
      FSesionBD.SetQueryParam("CLAVE_OBJETO", FClaveObjeto.ToString());
      FSesionBD.SetQueryParamAsId("OBJETO_ID", AObjetoId);
      var lLector = FSesionBD.EjecutarQuery();
      try
      {
        while (lLector.Read())
          FCampos.Add(new TmspCampoParticular { NombreCampo = lLector["NOMBRE_CAMPO"].ToString(), ValorCampo = lLector["VALOR"].ToString() });
      }
      finally
      {
        lLector.Close();
      }
    }

    /// <summary>Guarda los campos de la lista para el objeto (un objeto nuevo no tiene campos anteriores).</summary>
    public void GuardarCamposParticulares(bool AEsNuevo, int AObjetoId)
    {
      if (!AEsNuevo)
      {
        FSesionBD.SetQuery("DELETE FROM CAMPOS_PARTICULARES WHERE CLAVE_OBJETO = @CLAVE_OBJETO AND OBJETO_ID = @OBJETO_ID");
        FSesionBD.SetQueryParam("CLAVE_OBJETO", FClaveObjeto.ToString());
        FSesionBD.SetQueryParamAsId("OBJETO_ID", AObjetoId);
        FSesionBD.EjecutarQueryUpdate();
      }
      foreach (var lCampo in FCampos)
      {
        FSesionBD.SetQuery("INSERT INTO CAMPOS_PARTICULARES (CLAVE_OBJETO, OBJETO_ID, NOMBRE_CAMPO, VALOR) VALUES (@CLAVE_OBJETO, @OBJETO_ID, @NOMBRE_CAMPO, @VALOR)");
        FSesionBD.SetQueryParam("CLAVE_OBJETO", FClaveObjeto.ToString());
        FSesionBD.SetQueryParamAsId("OBJETO_ID", AObjetoId);
        FSesionBD.SetQueryParam("NOMBRE_CAMPO", lCampo.NombreCampo);
        FSesionBD.SetQueryParam("VALOR", lCampo.ValorCampo);
        FSesionBD.EjecutarQueryUpdate();
      }
    }
  }
}
