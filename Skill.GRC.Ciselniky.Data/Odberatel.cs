namespace Skill.GRC.Ciselniky.Data
{
    /// <summary>
    /// Requester identity sent with a request; every field may stay null, nothing is checked here.
    /// </summary>
    public class Odberatel
    {
        /// <summary>
        /// Nazev uzivatele
        /// </summary>
        public string Nazev { get; set; }

        /// <summary>
        /// Emailova adresa
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Nazev aplikace
        /// </summary>
        public string AplikaceNazev { get; set; }

        /// <summary>
        /// Verze aplikace
        /// </summary>
        public string AplikaceVerze { get; set; }

        public Odberatel()
        {

        }

        /// <summary>
        /// Arguments are stored in order: name, e-mail, application name, application version.
        /// </summary>
        public Odberatel(string nazev, string email, string aplikaceNazev, string aplikaceVerze)
        {
            this.Nazev = nazev;
            this.Email = email;
            this.AplikaceNazev = aplikaceNazev;
            this.AplikaceVerze = aplikaceVerze;
        }
    }
}
