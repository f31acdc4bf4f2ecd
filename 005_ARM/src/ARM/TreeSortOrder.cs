/*
 * None is -1, so Number gets 0 and Alphabet gets 1, and the default is Number.
 */
namespace ARM
{
    public enum TreeSortOrder { None = -1, Number, Alphabet };
}
