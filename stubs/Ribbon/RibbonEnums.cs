// Replacement for the Ribbon control library, written from this project's calls: the enums of ribbon items.
namespace System.Windows.Forms
{
    /// <summary>
    /// How a ribbon button behaves: a plain button, or a button that opens its DropDownItems.
    /// </summary>
    public enum RibbonButtonStyle
    {
        Normal,
        DropDown
    }

    /// <summary>
    /// Where a button's drop-down opens: below it (the default), to its right or to its left.
    /// </summary>
    public enum RibbonArrowDirection
    {
        Down,
        Right,
        Left
    }

    /// <summary>
    /// How much room an item takes: Large shows the image above the text, Medium the image before the text.
    /// </summary>
    public enum RibbonElementSizeMode
    {
        Large,
        Medium
    }
}
