// Namespaces the controllers import that declare no type of their own (their using directives need
// them to exist): TmspComportamientoConsVentas and VentasAnioController.
namespace AllaVo.DataActions { }
namespace AllaVo.ModuleActions { }
namespace BrilalinBancos.DataActions { }
namespace BrilalinBancos.ModuleActions { }
namespace BrilalinComun.DataActions { }
namespace BrilalinComun.ModuleActions { }
namespace BrilalinCompras.DataActions { }
namespace BrilalinCompras.ModuleActions { }
namespace BrilalinContabilidad.DataActions { }
namespace BrilalinContabilidad.ModuleActions { }
namespace BrilalinCxc.DataActions { }
namespace BrilalinCxc.ModuleActions { }
namespace DorreRel.DataActions { }
namespace DorreRel.ModuleActions { }
namespace BrilalinVentas.Comportamientos { }
namespace BrilalinVentas.DataActions { }
namespace BrilalinVentas.ModuleActions { }
