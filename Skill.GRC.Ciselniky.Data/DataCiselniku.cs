using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Skill.GRC.Ciselniky.Data
{
    /// <summary>
    /// Request form with non-nullable options, so unset values fall back to none, false and
    /// DateTime.MinValue.
    /// </summary>
    public class DataCiselniku
    {
        /// <summary>
        /// Pole konkretnich ciselniku
        /// </summary>
        public List<Ciselnik> Ciselniky { get; set; }

        /// <summary>
        /// Format ve kterem ochotime ziskat stazena data
        /// </summary>
        public VystupFormat VystupFormat { get; set; }

        /// <summary>
        /// Zda chceme data vratit jako komprimovana, nebo nekomprimovana
        /// </summary>
        public bool VystupKomprese { get; set; }

        /// <summary>
        /// Datum od kdy chceme data, prvotni datum v kalendari
        /// 
        /// Pokud jsou data platna v intervalu [PlatnostDatOd, PlatnostDatDo] budou navracena data.
        /// </summary>
        [JsonProperty("PlatnostDatOd")]
        public DateTime PlatnostOd { get; set; }

        /// <summary>
        /// Datum do kdy chceme data, druhotny datum v kalendari
        /// 
        /// Pokud jsou data platna v intervalu [PlatnostDatOd, PlatnostDatDo] budou navracena data.
        /// </summary>
        [JsonProperty("PlatnostDatDo")]
        public DateTime PlatnostDo { get; set; }
        
        /// <summary>
        /// Informace o odberateli
        /// </summary>
        public Odberatel Odberatel { get; set;}

        /// <summary>
        /// Sample request: XML, uncompressed, validity range from one year before today up to
        /// today, computed at each call from the local date.
        /// </summary>
        public static DataCiselniku Example()
        {
            return new DataCiselniku()
            {
                Ciselniky = new List<Ciselnik>() {new Ciselnik("anone", new string[] {"1" })},
                VystupFormat = VystupFormat.xml,
                VystupKomprese = false,
                PlatnostOd = DateTime.Today.AddYears(-1),
                PlatnostDo = DateTime.Today,
                Odberatel = new Odberatel() { Nazev = "Vzorova firma s.r.o.", Email = "info@vzorovafirma.example", AplikaceNazev = "Ciselniky", AplikaceVerze = "1.0.0.0" },
            };
        }
    }
    
}
