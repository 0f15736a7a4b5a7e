/*
 * Base for the plugin's Revit commands: wraps each command's logic in shared setup, a precondition
 * check and exception handling.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalneTix.Shared;
using PluginUtils;

namespace JalneTix
{
    public abstract class RevitBaseCommand
    {
        public abstract Result CommandLogic(ExternalCommandData commandData, CommandShared commandShared);

        protected static Result RunTorbeFenCommand(ExternalCommandData commandData, Func<ExternalCommandData, CommandShared, Result> commandLogic)
        {
            try
            {
                var commandShared = new CommandShared(commandData);
                commandShared.Init("TorbeFen");
                // Any check result other than Succeeded is returned as is, and the command logic
                // never runs.
                Result checkResult = commandShared.Check();
                if (checkResult != Result.Succeeded)
                {
                    return checkResult;
                }

                return commandLogic(commandData, commandShared);
            }
            catch (Exception e)
            {
                // Any exception from setup or logic is reported through the shared warning helper
                // and turned into Failed.
                CommandShared.WarnWhenNecessary(e);
                return Result.Failed;
            }
        }
    }
}
