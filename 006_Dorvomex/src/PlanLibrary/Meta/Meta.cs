/*
 * Holds identifying and classification data for a library plan, plus later descriptive fields that
 * only the setters fill.
 */
namespace Dorvomex.PlanLibrary.Meta
{
    public class Meta
    {
        public int Id { get; set; }
        public Country Country { get; set; }
        public string Firm { get; set; }
        public bool Fit { get; set; }
        public bool Train { get; set; }
        /// <summary>
        /// Set for plans loaded from the custom library file.
        /// </summary>
        public bool External { get; set; }

        //v2 variables
        public string Name { get; set; }
        public string Project { get; set; }
        public string City { get; set; }
        public int Year { get; set; }

        public Meta(int id, Country country, string firm, bool fit, bool train)
        {
            this.Id = id;
            this.Country = country;
            this.Firm = firm;
            this.Fit = fit;
            this.Train = train;
        }

        public Meta DeepCopy()
        {
            // The copy carries only the constructor fields, so External and the later fields fall
            // back to their defaults.
            return new Meta(this.Id, this.Country, string.Copy(this.Firm), this.Fit, this.Train);
        }
    }
}
