using System;
using System.Collections.Generic;

namespace Skill.GRC.Ciselniky.Data
{
    /// <summary>
    /// Request for changes in the given code lists since DatumZmeny.
    /// </summary>
    public class SadaZmeny
    {
        /// <summary>
        /// Datum zmeny ciselniku, od kdy chceme zjistovat jake se udaly zmeny
        /// </summary>
        public DateTime DatumZmeny { get; set; }

        /// <summary>
        /// Pole konkretnich ciselniku
        /// </summary>
        public List<Ciselnik> Ciselniky { get; set; }

        /// <summary>
        /// Sample that looks for changes from one year before today.
        /// </summary>
        public static SadaZmeny Example()
        {
            return new SadaZmeny()
            {
                Ciselniky = new List<Ciselnik>()
                {
                    new Ciselnik("anone", new string[] {"1"})
                },
                DatumZmeny = DateTime.Today.AddYears(-1)
            };
        }
    }
}
