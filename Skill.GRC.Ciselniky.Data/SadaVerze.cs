/*
 * Holds the list of Ciselnik entries, each a name plus version strings; Example supplies one
 * filled instance.
 */
using System.Collections.Generic;

namespace Skill.GRC.Ciselniky.Data
{
    public class SadaVerze
    {
        /// <summary>
        /// Pole konkretnich ciselniku
        /// </summary>
        public List<Ciselnik> Ciselniky { get; set; }

        /// <summary>
        /// Each call builds a new list holding one entry named "anone" at version "1".
        /// </summary>
        public static SadaVerze Example()
        {
            return new SadaVerze()
            {
                Ciselniky = new List<Ciselnik>()
                {
                    new Ciselnik("anone", new string[] {"1"})
                }
            };
        }
    }
}
