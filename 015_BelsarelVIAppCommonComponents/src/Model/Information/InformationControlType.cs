/*
 * Identifies a kind of information control; members are numbered zero through two in order.
 */
namespace Belsarel.VI.App.Common.Components.Model.Information
{
    public enum InformationControlType
    {
        TaskConnectionThumbnail,
        SegmentationInformation,
        RuleBaseParameter
    }
}
