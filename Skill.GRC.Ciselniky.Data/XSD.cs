/*
 * Carries a single Ciselnik name and version string, kept as plain strings rather than a Ciselnik
 * object, together with the Odberatel details, and provides a static sample instance.
 */
namespace Skill.GRC.Ciselniky.Data
{
    public class XSD
    {
        /// <summary>
        /// Nazev ciselmiku
        /// </summary>
        public string CiselnikNazev { get; set; }

        /// <summary>
        /// Verze ciselniku
        /// </summary>
        public string CiselnikVerze { get; set; }

        /// <summary>
        /// Informace o odberateli
        /// </summary>
        public Odberatel Odberatel { get; set; }

        /// <summary>
        /// Each call returns a new instance pairing name "anone" and version "1" with a fully
        /// filled Odberatel, so callers can change it without affecting later calls.
        /// </summary>
        public static XSD Example()
        {
            return new XSD()
            {
                CiselnikNazev = "anone",
                CiselnikVerze = "1",
                Odberatel = new Odberatel()
                {
                    Nazev = "Vzorova firma s.r.o.",
                    Email = "info@vzorovafirma.example",
                    AplikaceNazev = "Ciselniky",
                    AplikaceVerze = "1.0.0.0"
                }
            };
        }
    }
}
