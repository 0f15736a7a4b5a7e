/*
 * Sizing constants; PredictProgram rasterises onto a dim by dim grid filled using gridSize.
 */
namespace Planning.Generate
{
    public static class Settings
    {
        public const int maxDimension = 19 * 1000;
        public const int dim = 40;
        public const int gridSize = 500;
        public static int maxTries = 8;
    }
}
