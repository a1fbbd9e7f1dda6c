namespace Skill.GRC.Ciselniky.Data
{
    /// <summary>
    /// Format ve kterem je vracen vystup
    /// </summary>
    public enum VystupFormat
    {
        /// <summary>
        /// Prazdne, pri samotnem volani to znamena obdrzeni xml Stromu ciselniku
        /// </summary>
        none,

        /// <summary>
        /// XML
        /// </summary>
        xml,

        /// <summary>
        /// HTML, zakomentovane, nestylovane
        /// </summary>
        html,

        /// <summary>
        /// CSV - separator je strednik (;)
        /// </summary>
        csv,
    }
}
