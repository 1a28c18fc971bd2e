/*
 * The kinds of section the evaluation view shows, in the order BuildSections lists them; the first
 * is the view's initial kind.
 */
namespace Views
{
    public enum SimulationAsset
    {
        创建EvalNetd文件,
        查看EvalNetd,
        linkEvaluation属性,
        centicsEvaluation属性,
        交通量,
        link_eav,
        queue_counter,
        queue_counter明细,
        signal_timing
    }
}
