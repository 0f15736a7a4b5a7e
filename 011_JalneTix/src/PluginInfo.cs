/*
 * Holds a single static integer used as the plugin's version number.
 */
namespace JalneTix
{
   public class PluginInfo
   {
      public static int version = 100000000;
      public PluginInfo() { }
   }
}
