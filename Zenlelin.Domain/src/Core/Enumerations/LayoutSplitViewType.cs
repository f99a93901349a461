/*
 * Split-view layout kinds with no explicit values, numbered from 0 in declared order, so OneXOne
 * is 0 and ThreeXThree is 13.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum LayoutSplitViewType
    {
        OneXOne,
        TwoXOne,
        ThreeXOne,
        TwoXTwo,
        ThreeXTwo1L2_2_3_4_5,
        ThreeXTwo1_2_3L2_4_5,
        ThreeXTwo,
        OneXTwo,
        OneXThree,
        ThreeXOne1_2W2,
        ThreeXOne1W2_2,
        ThreeXTwo1L2W2_2_3,
        ThreeXTwo1_2L2W2_3,
        ThreeXThree
    }
}
