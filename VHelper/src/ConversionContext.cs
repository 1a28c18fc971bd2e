/*
 * Carries the typed controller configuration, its raw JSON root and grid controller data between
 * conversion steps.
 */
using Newtonsoft.Json.Linq;
using VHelper;

/// <summary>
/// 转换过程中共用的控制器配置、原始 JSON 与控制器数据。
/// </summary>
internal sealed class ConversionContext
{
    internal VisualSource ControllerConfig;

    internal JObject JsonRoot;

    internal GridCellIndex ControllerData;
}
