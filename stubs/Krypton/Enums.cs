// Stands in for the Krypton Toolkit (ComponentFactory.Krypton.Toolkit): the palette and style enums the
// suite sets. Values are kept on the controls; only the plain WinForms look is drawn.
namespace ComponentFactory.Krypton.Toolkit
{
    public enum PaletteMode { Inherit, Global }
    /// <summary>
    /// Only Office2007Blue exists in this stub; the Krypton enum also names its other built-in
    /// palettes, such as Office2007Silver and ProfessionalSystem.
    /// </summary>
    public enum PaletteModeManager { Office2007Blue }
    public enum PaletteImageStyle { Inherit = -1, TileFlipXY = 4, TopMiddle = 6, CenterMiddle = 9 }
    public enum PaletteImageEffect { Inherit = -1 }
    public enum PaletteTextTrim { Inherit = -1 }
    public enum PaletteRelativeAlign { Near, Center }
    public enum PaletteDrawBorders { Inherit = -1, None = 0 }
    public enum PaletteButtonSpecStyle { Close, ArrowUp, ArrowDown }
    public enum VisualOrientation { Top, Bottom, Left, Right }
    public enum LabelStyle { NormalControl, NormalPanel, TitleControl, TitlePanel, BoldControl, GroupBoxCaption, ToolTip, KeyTip }
    public enum ButtonStyle { Standalone, Alternate, ListItem, InputControl, ButtonSpec, CalendarDay, BreadCrumbDrop, NavigatorMini, StackItem }
    public enum InputControlStyle { Standalone }
    public enum HeaderStyle { Primary, Secondary, Calendar }
    public enum TabStyle { LowProfile }
    public enum SeparatorStyle { LowProfile, HighProfile }
    public enum GridStyle { List, Custom1 }
    public enum DataGridViewStyle { List, Mixed }
    public enum PaletteBackStyle
    {
        ButtonForm, CheckButtonCluster, ControlClient, ControlRibbon, ControlToolTip, FormMain, GridBackgroundList,
        GridClassic, GridDataCellSheet, GridHeaderRowSheet, HeaderDockActive, HeaderForm, InputControlHeaderForm,
        InputControlStandalone, PanelAlternate, PanelClient, TreeViewAlternate
    }
    public enum PaletteBorderStyle { ControlClient, InputControlStandalone, CheckButtonCluster }
}
