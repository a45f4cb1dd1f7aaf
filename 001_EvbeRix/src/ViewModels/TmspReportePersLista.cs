/*
 * Backs an input list: a value entered in Elemento is checked by AnadirItem and appended to
 * Elementos. The element type and the forbidden characters are kept as plain strings in
 * HiddenTipoElemento and HiddenCaracteresNoValidos, and the typed properties TipoElemento and
 * CaracteresNoValidos parse them back on every read. AnadirItem first rejects any forbidden
 * substring, then runs the TmspValidaCampo check that matches the type, using NombreElemento as
 * the field name. A forbidden character throws TmspException before Elementos.Add runs, so the
 * list is left unchanged.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using BrilalinComun;
using System.Collections.Generic;

namespace EvbeRix.ViewModels
{
    public class TmspReportePersLista
    {
        public string EtiquetaElemento { get; set; }

        public string HiddenTipoElemento { get; set; }
        public TmspUCListaElementType TipoElemento
        {
            get
            {
                try
                {
                    // Enum.Parse here is case-sensitive and also accepts numeric text such as "2";
                    // a null, empty or unknown name throws and is caught below.
                    return (TmspUCListaElementType)Enum.Parse(typeof(TmspUCListaElementType), HiddenTipoElemento);
                }
                catch (Exception)
                {
                    // With no usable stored type, input is validated as plain text.
                    return TmspUCListaElementType.lmntypString;
                }
            }
            set
            {
                // Stores the member name, e.g. lmnttypDate becomes "lmnttypDate", which the getter
                // parses back.
                HiddenTipoElemento = value.ToString();
            }
        }

        public string Elemento { get; set; }
        public List<string> Elementos { get; set; }
        public string MensajeErrorCaracteresNoValidos { get; set; }

        public string NombreElemento { get; set; }
        public int TamanoMaxCadena { get; set; }
        public bool Enabled { get; set; }

        public string HiddenCaracteresNoValidos { get; set; }
        public List<string> CaracteresNoValidos
        {
            get
            {
                try
                {
                    // Splits on commas and drops empty pieces, so "a,,b" gives ["a","b"]; a null
                    // hidden string makes Split throw, and the catch returns an empty list
                    // instead.
                    return HiddenCaracteresNoValidos.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                catch (Exception)
                {
                    return new List<string>();
                }
            }
            set
            {
                // Joining with commas means an entry that contains a comma comes back split on the
                // next read: ["x,y"] returns as ["x","y"], and a lone "," is dropped entirely.
                HiddenCaracteresNoValidos = string.Join(",", value);
            }
        }

        public TmspReportePersLista()
        {
            Elementos = new List<string>();
        }

        public string GetId(string ANumParam)
        {
            // Appends the parameter text to a fixed prefix, e.g. "3" gives "txtbxListaParams_3".
            return "txtbxListaParams_" + ANumParam;
        }

        public void AnadirItem()
        {
            string item = Elemento;
            // Null or empty input is skipped without any message: nothing is validated or added.
            if (string.IsNullOrEmpty(item))
                return;

            // String.Contains is an ordinal, case-sensitive substring test, so an entry may be
            // longer than one character.
            foreach (var car in CaracteresNoValidos)
            {
                if (item.Contains(car))
                    throw new TmspException(MensajeErrorCaracteresNoValidos, 0,
                                            "TmspReptePersLista.AddSelected");
            }

            // Elemento equals item at this point. An enum value outside these six cases, such as
            // one parsed from an unlisted number, skips the type check and is still added.
            switch (TipoElemento)
            {
                case TmspUCListaElementType.lmnttypDate:
                    ValidaDate(Elemento);
                    break;

                case TmspUCListaElementType.lmnttypDouble:
                    ValidaDouble(Elemento);
                    break;

                case TmspUCListaElementType.lmnttypInteger:
                    ValidaInt(Elemento);
                    break;

                case TmspUCListaElementType.lmntypDateTime:
                    ValidaDateTime(Elemento);
                    break;

                case TmspUCListaElementType.lmntypString:
                    ValidaString(Elemento);
                    break;

                case TmspUCListaElementType.lmntypTime:
                    ValidaTime(Elemento);
                    break;
            }
            // Reached only when no check threw. Duplicates are not detected, so the same value can
            // be added more than once.
            Elementos.Add(item);
            
        }

        /// <summary>
        /// Every Valida* helper builds the same TmspValidaCampo with NombreElemento as the field
        /// name and differs only in the check it calls.
        /// </summary>
        private void ValidaDouble(string ACampo)
        {
            // Usar el validador de BrilalinComun a partir de aqui
            var Valida = new TmspValidaCampo(ACampo, NombreElemento, TmspCommon.TmspNaturalezaType.Info, TmspCommon.TmspCardinalityType.Obligatorio);
            Valida.ValidaDouble();
        }

        private void ValidaInt(string ACampo)
        {
            // Usar el validador de BrilalinComun a partir de aqui
            var Valida = new TmspValidaCampo(ACampo, NombreElemento, TmspCommon.TmspNaturalezaType.Info, TmspCommon.TmspCardinalityType.Obligatorio);
            Valida.ValidaInt();
        }

        private void ValidaString(string ACampo)
        {
            // Usar el validador de BrilalinComun a partir de aqui
            var Valida = new TmspValidaCampo(ACampo, NombreElemento, TmspCommon.TmspNaturalezaType.Info, TmspCommon.TmspCardinalityType.Obligatorio);
            // Length is checked against TamanoMaxCadena, which is 0 unless a caller sets it.
            Valida.ValidaCadenaLongitud(TamanoMaxCadena);

            // Repeats on the same value the forbidden-character test that AnadirItem already ran,
            // with a different source tag in the exception.
            foreach(string caracteresNoValido in CaracteresNoValidos)
            {
                if (ACampo.Contains(caracteresNoValido))
                    throw new TmspException(MensajeErrorCaracteresNoValidos, 0, "TmspValidaTextBox");
            }
        }

        private void ValidaDate(string ACampo)
        {
            // Usar el validador de BrilalinComun a partir de aqui
            var Valida = new TmspValidaCampo(ACampo, NombreElemento, TmspCommon.TmspNaturalezaType.Info, TmspCommon.TmspCardinalityType.Obligatorio);
            Valida.ValidaFecha();
        }

        private void ValidaDateTime(string ACampo)
        {
            // Usar el validador de BrilalinComun a partir de aqui
            var Valida = new TmspValidaCampo(ACampo, NombreElemento, TmspCommon.TmspNaturalezaType.Info, TmspCommon.TmspCardinalityType.Obligatorio);
            Valida.ValidaFechaHora();
        }

        private void ValidaTime(string ACampo)
        {
            // Usar el validador de BrilalinComun a partir de aqui
            var Valida = new TmspValidaCampo(ACampo, NombreElemento, TmspCommon.TmspNaturalezaType.Info, TmspCommon.TmspCardinalityType.Obligatorio);
            Valida.ValidaHora();
        }


        /// <summary>
        /// Values are stored by name in HiddenTipoElemento, so renaming a member makes previously
        /// stored strings fail to parse and fall back to lmntypString.
        /// </summary>
        public enum TmspUCListaElementType
        {
            lmnttypInteger,
            lmnttypDouble,
            lmntypString,
            lmnttypDate,
            lmntypTime,
            lmntypDateTime
        }

    }
}
