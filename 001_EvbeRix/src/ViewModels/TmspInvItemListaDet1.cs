/*
 * A detail row with a name and a quantity; the quantity is parsed leniently, with any failure
 * stored as 0, and shown as a grouped integer.
 */
#region TmspInvItemListaDet1


namespace EvbeRix.ViewModels
{
    public class TmspInvItemListaDet1
    {
        public string Nombre { get; set; }

        private decimal FCantidad;
        public string Cantidad 
        {
            get { return FCantidad.ToString("#,##0"); }
            set
            {
                try
                {
                    FCantidad = decimal.Parse(value);
                }
                catch
                {
                    FCantidad = 0;
                }
            }
        }
    }
}

#endregion
