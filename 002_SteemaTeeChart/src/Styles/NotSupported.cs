namespace Steema.TeeChart.Styles
{
    // Series types that TChart.NotSupportedSeries lists, for which TChart builds no zoom and
    // scroll image views. The engine gives them no drawing of their own.

    public class Pie : Series
    {
    }

    public class Donut : Pie
    {
    }

    public class Gauges : Series
    {
    }

    public class CircularGauge : Gauges
    {
    }

    public class KnobGauge : CircularGauge
    {
    }

    public class LinearGauge : Gauges
    {
    }

    public class VerticalLinearGauge : LinearGauge
    {
    }

    public class NumericGauge : Gauges
    {
    }
}
