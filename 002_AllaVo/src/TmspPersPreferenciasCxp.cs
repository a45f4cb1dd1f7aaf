/*
 * Loads the company's payables tax preferences (a tax id and two withholding ids) from stored
 * options into the business object given at construction; reading is the only supported operation,
 * and every other persistence call throws ApplicationException.
 */
using System;
using BrilalinComun;

namespace AllaVo
{
    internal class TmspPersPreferenciasCxp : TmspPersistor
    {
        private readonly TmspBoPreferenciasCxp FBOPreferenciasCxp = null;

        public TmspPersPreferenciasCxp(TmspBoPreferenciasCxp ABOPreferenciasCxp)
        {
            if (ABOPreferenciasCxp == null)
                throw new ArgumentNullException();

            FBOPreferenciasCxp = ABOPreferenciasCxp;
            // Without a session name the "EmpresaMsp" session is used; the second constructor lets
            // callers choose another.
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMsp");
        }

        public TmspPersPreferenciasCxp(TmspBoPreferenciasCxp ABOPreferenciasCxp, string ASesion)
        {
            if (ABOPreferenciasCxp == null)
                throw new ArgumentNullException();

            FBOPreferenciasCxp = ABOPreferenciasCxp;
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion(ASesion);
        }

        public override void Recuperar()
        {
            // One option persistor is reused for all three reads; each read gets a fresh option
            // naming its key under the same path.
            TmspPersistorOpcion PersOpcion = new TmspPersistorOpcion(FSesionBD);

            TmspOpcion Opcion = new TmspOpcion(@"\PreferenciasEmpresa", "IVA_ACR_CP_ID");
            PersOpcion.Recuperar(Opcion);
            // A null ValorString becomes id 0, while non-numeric text throws FormatException and
            // leaves the remaining ids unread.
            FBOPreferenciasCxp.ImpuestoId = Convert.ToInt32(Opcion.ValorString);

            Opcion = new TmspOpcion(@"\PreferenciasEmpresa", "IVA_RET_CP_ID");
            PersOpcion.Recuperar(Opcion);
            FBOPreferenciasCxp.RetencionId = Convert.ToInt32(Opcion.ValorString);

            Opcion = new TmspOpcion(@"\PreferenciasEmpresa", "ISR_RET_CP_ID");
            PersOpcion.Recuperar(Opcion);
            FBOPreferenciasCxp.RetencionIsrId = Convert.ToInt32(Opcion.ValorString);
        }

        public override void Recuperar(int AElementoId)
        {
            throw new ApplicationException("La recuperación con ID de preferencias de empresa no está"
                                           + "implementada.");
        }

        public override void Guardar()
        {
            throw new ApplicationException("El guardado de preferencias de empresa no está"
                                           + "implementado.");
        }

        public override void Eliminar()
        {
            throw new ApplicationException("La eliminación de preferencias de empresa no está"
                                            + "implementada.");
        }
    }
}
