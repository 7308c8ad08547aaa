/// <summary>
/// Empty base type that the metrics and reporting settings classes derive from.
/// </summary>
public class MetricConfig {}
