/*
 * Lists the visual styles a button can take, by color and border.
 */
namespace ElreRo.Common.Entities
{
    public enum CcButtonStyle
    {
        Blue,
        Red,
        White,
        Orange,
        OrangeBold,
        WhiteNoBorder,
        WhiteBottomBorder,
        Gray,
        GrayBold,
        DarkGrayBold
    }
}
