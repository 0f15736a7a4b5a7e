/*
 * Holds the CommandType values that count as fit commands, for membership checks.
 */
using System.Collections.Generic;

namespace Utils;

public static class CommandGroups
{
    public static HashSet<CommandType> FitCommands = new HashSet<CommandType>()
    {
        CommandType.Fit, 
        CommandType.FitRevitAsset
    };
}
