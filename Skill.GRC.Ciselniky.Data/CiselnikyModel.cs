using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Skill.GRC.Ciselniky.Data
{
    /// <summary>
    /// JSON request model: every option is nullable, so a property left unset stays null instead of
    /// defaulting to the first enum value, false or DateTime.MinValue. Only the list of code lists
    /// is renamed to "ciselniky"; the other properties keep their C# names in JSON.
    /// </summary>
    public class CiselnikyModel
    {
        /// <summary>
        /// Pole konkretnich ciselniku
        /// </summary>
        [JsonProperty("ciselniky")]
        public List<Ciselnik> CiselnikyList { get; set; }

        /// <summary>
        /// Format ve kterem ochotime ziskat stazena data
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VystupFormat? VystupFormat { get; set; }

        /// <summary>
        /// Zda chceme data vratit jako komprimovana, nebo nekomprimovana
        /// </summary>
        public bool? VystupKomprese { get; set; }

        /// <summary>
        /// Datum od kdy chceme data, prvotni datum v kalendari
        /// 
        /// Pokud jsou data platna v intervalu [PlatnostDatOd, PlatnostDatDo] budou navracena data.
        /// </summary>
        public DateTime? PlatnostDatOd { get; set; }

        /// <summary>
        /// Datum do kdy chceme data, druhotny datum v kalendari
        /// 
        /// Pokud jsou data platna v intervalu [PlatnostDatOd, PlatnostDatDo] budou navracena data.
        /// </summary>
        public DateTime? PlatnostDatDo { get; set; }

        /// <summary>
        /// Informace o odberateli
        /// </summary>
        public Odberatel Odberatel { get; set; }
    }

    /// <summary>
    /// One requested code list with the versions wanted; Verze stays null when no versions are
    /// given.
    /// </summary>
    public class Ciselnik
    {
        /// <summary>
        /// Nazev ciselniku, ktery si chceme stahnout
        /// </summary>
        [JsonProperty("nazev")]
        public string Nazev { get; set; }

        /// <summary>
        /// Verze ciselnku, ktere chceme stahnout
        /// </summary>
        [JsonProperty("verze")]
        public string[] Verze { get; set; }

        public Ciselnik()
        {

        }

        public Ciselnik(string nazev)
        {
            this.Nazev = nazev;
        }

        /// <summary>
        /// With params, new Ciselnik("anone", "1", "2") yields two versions; called with only a
        /// name, Verze becomes an empty array, not null.
        /// </summary>
        public Ciselnik(string nazev, params string[] verze)
        {
            this.Nazev = nazev;
            this.Verze = verze;
        }
    }
}
