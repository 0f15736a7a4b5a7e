using System.Collections.Generic;
using Dorvomex.Entities;

namespace Planning
{
    /// <summary>
    /// The plans found for one input, with a feedback message: "Successful", or the reason no plan
    /// was made (for example the validation message of the input).
    /// </summary>
    public class Result
    {
        public List<Plan> Plans { get; set; }
        public string Feedback { get; set; }

        public Result(List<Plan> plans, string feedback)
        {
            Plans = plans;
            Feedback = feedback;
        }
    }
}
