/*
 * Loads the company's costing method option from "\PreferenciasEmpresa" on the "Empresa" session
 * into a TmspBoPreferenciasEmpresaInventarios.
 */
using BrilalinComun;

namespace DorreRel
{
    public class TmspPersistorPreferenciasEmpresaInventarios : TmspPersistor
    {
        private readonly TmspBoPreferenciasEmpresaInventarios FBoPreferenciasEmpresaInventarios;


        public TmspPersistorPreferenciasEmpresaInventarios(TmspBoPreferenciasEmpresaInventarios APreferenciasEmpresaInventarios)
        {
            this.FBoPreferenciasEmpresaInventarios = APreferenciasEmpresaInventarios;
            this.FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");

        }

        public override void Recuperar()
        {
            TmspOpcion lOpcMetCosteo = new TmspOpcion(@"\PreferenciasEmpresa", "METODO_COSTEO");
            TmspPersistorOpcion lOpcPers = new TmspPersistorOpcion(this.FSesionBD);
            lOpcPers.Recuperar(lOpcMetCosteo);

            // The object is reset only after the option has been read, and MetodoCosteo is set
            // last, so Inicializar cannot wipe the loaded value.
            FBoPreferenciasEmpresaInventarios.Inicializar();
            FBoPreferenciasEmpresaInventarios.MetodoCosteo = lOpcMetCosteo.ValorString;

        }
    }
}
