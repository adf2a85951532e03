/*
 * Lists job types; Undefined is currently the only member.
 */
namespace MapLib
{
    public enum TerraCuttaJobTypes
    {
        Undefined
    }
}
