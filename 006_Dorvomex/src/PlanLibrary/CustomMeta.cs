/*
 * Holds the descriptive fields of a user-added plan. The constructor sets each of them, and they
 * remain settable afterwards. They mirror the later fields that Meta also carries.
 */
using Geometry;
using Newtonsoft.Json;
using Dorvomex.Library;
using Dorvomex.PlanLibrary.Meta;
using Utils;

namespace Dorvomex.PlanLibrary;

/// <summary>
/// Meta class for custom added plans
/// </summary>
public class CustomMeta
{
    public string Name { get; set; }
    public Country Country { get; set; }
    public string City { get; set; }
    public int Year { get; set; }
    public string Project { get; set; }

    public CustomMeta(string name, Country country, string city, int year, string project)
    {
        this.Name = name;
        this.Country = country;
        this.City = city;
        this.Year = year;
        this.Project = project;
    }
}
