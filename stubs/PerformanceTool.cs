// Stand-in for Nd.PerformanceTool: the device's GPU tier, the lowest here, as this machine has no GPU.
namespace Nd.PerformanceTool
{
    public static class PerformanceTool
    {
        public static int GPUQualityLevel { get; set; }
    }
}
