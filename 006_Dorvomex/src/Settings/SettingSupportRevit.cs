/*
 * Holds Revit name settings. The two tuple lists start empty, while the four string lists stay
 * null until assigned, and the three single names can be set only within this assembly.
 */
using System;
using System.Collections.Generic;
using Dorvomex.Furnishing;

namespace Dorvomex.Settings;

public class SettingSupportRevit
{
    public List<Tuple<string, int>> doorNames = new List<Tuple<string, int>>();

    public List<Tuple<string, int>> RevitWallNames = new List<Tuple<string, int>>();
    
    public SettingSupportRevit() { }

    public string RevitInteriorWallName { get; internal set; }
    public string RevitInteriorDoorName { get; internal set; }
    public string RevitExteriorDoorName { get; internal set; }
    public List<string> WallNames { get; set; }
    public List<string> WallNamesCopy { get; set; }
    public List<string> DoorNames { get; set; }
    public List<string> DoorNamesCopy { get; set; }
}
