
/*
 * Declares addMode with three explicit values, 1 to 3, so default(addMode) is 0 and matches no
 * member.
 */
namespace ARM
{
    public enum addMode
    {
        addNew = 1,
        changeCur = 2,
        viewInfo = 3
    };

}
