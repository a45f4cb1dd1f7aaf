using System;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    ///     Contiene los datos de los vencimientos de los cargos en CXP
    /// </summary>
    public class TmspVencimientoCargoCxp
    {
        #region Propiedades                
        public int DoctoCpId { get; set; }           
        public DateTime FechaVencimiento { get; set; }        
        public decimal PctjeVen { get; set; }
        #endregion

        /// <summary>
        ///     Constructor sin parámetros.
        /// </summary>
        public TmspVencimientoCargoCxp()
        {
        }        

        /// <summary>
        ///     Validación de los datos a persistir para el vencimiento de un cargo
        /// </summary>
        public void ValidarDatos()
        {
            // MinValue, the default of a DateTime, is taken to mean the date was never set.
            if (this.FechaVencimiento == DateTime.MinValue)
            {
                throw new TmspException("La fecha de vencimiento no ha sido indicada.");

            }
            // A percentage of exactly 0 counts as not given; negative values pass this check.
            if (this.PctjeVen == 0)
            {
                throw new TmspException("El porcentaje del vencimiento no ha sido indicado.");
            }
            
        }    
        
    }
}
