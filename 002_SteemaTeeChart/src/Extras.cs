// Parts that TChart hands out and that no code of this project calls into yet.

namespace Steema.TeeChart
{
    /// <summary>
    /// Pagination of the chart's points.
    /// </summary>
    public class Page
    {
    }
}

namespace Steema.TeeChart.Animations
{
    public class AnimationsCollection
    {
    }
}

namespace Steema.TeeChart.Export
{
    public class Exports
    {
    }
}

namespace Steema.TeeChart.Import
{
    public class Imports
    {
    }
}
