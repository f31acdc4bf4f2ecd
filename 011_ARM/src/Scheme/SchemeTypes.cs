namespace ARM
{
    /// <summary>
    /// Element kind as stored in sh_elements.el_type (1-based, in the order of the element editor's
    /// type list).
    /// </summary>
    public enum ElmType
    {
        etNone = 0,
        etMeter = 1,
        etSwitch = 2,
        etFider = 3,
        etGroup = 4,
        etInvertor = 5,
        etMeasurer = 6
    }

    /// <summary>
    /// State of an element by its data; a higher value takes priority (Funcs.GetState).
    /// </summary>
    public enum ElemState
    {
        Normal = 0,
        Off = 1,
        Limit1 = 2,
        Maximum = 3,
        UserColored = 4
    }

    /// <summary>
    /// Kind of a scheme tree node, read from its image index (Funcs.ImageIndex2NodeType).
    /// </summary>
    public enum NodeType
    {
        ntUnknown = -1,
        ntGroup = 0,
        ntScheme = 1,
        ntElem = 2
    }

    /// <summary>
    /// Action codes of Funcs.DoAction.
    /// </summary>
    public enum ActionType : byte
    {
        Add = 1,
        Edit = 2,
        Delete = 3
    }
}
