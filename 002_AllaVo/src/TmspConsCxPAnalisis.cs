using System.Data;
using BrilalinComun;
using System;
using System.Xml.Serialization;

namespace AllaVo
{
    // Clase que representa los datos del filtro de la consulta
    [Serializable]public class TmspConsCxPAnalisis : ImspConsulta
    {
        #region Atributos

        /// <summary>
        /// Identificador único
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Fecha final 
        /// </summary>
        public DateTime FechaFinal { get; set; }
        /// <summary>
        /// Dias de preiodo por vencer
        /// </summary>
        public int DiasPeriodoPorVencer { get; set; }
        /// <summary>
        /// Dias de periodo vencido
        /// </summary>
        public int DiasPeriodoVencido { get; set; }
        
        /// <summary>
        /// Indica si se usan filtros
        /// </summary>
        public bool FiltrarConsulta { get; set; }
        /// <summary>
        /// El nombre del filtro 
        /// </summary>
        public string NombreFiltro { get; set; }
        /// <summary>
        /// El id del filtro 
        /// </summary>
        public int IdFiltro { get; set; }
        
        /// <summary>
        /// La moneda que se usará en la consulta
        /// </summary>
        public int MonedaId { get; set; }

        /// <summary>
        /// Nombre de la consulta favorita que se está usando actualmente
        /// </summary>
        public string NombreConsultaFavorita { get; set; }
        
        /// <summary>
        /// Una vez generado este renglón contendrá los datos totales
        /// </summary>
        [XmlIgnore]  
        public DataTable TblTotales { get; set; }

        /// <summary>
        /// Una vez generado este renglón contendrá los datos desglosados
        /// </summary>
        [XmlIgnore]  
        public DataTable TblDesglose { get; set; }

        #endregion Atributos

        // Constructor predeterminado
        public TmspConsCxPAnalisis()
        {
            // Defaults are 30-day periods, no type filter, currency 0 and an empty Id; FechaFinal
            // keeps DateTime.MinValue.
            Inicializar();
        }

        // Inicializar los miembros de la clase
        public void Inicializar()
        {
            DiasPeriodoPorVencer = 30;
            DiasPeriodoVencido = 30;
            FiltrarConsulta = false;
            IdFiltro = 0;
            NombreConsultaFavorita = string.Empty;
            NombreFiltro = string.Empty;
            Id = Guid.Empty;
            MonedaId = 0;
        }
    }
}
