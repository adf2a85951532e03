/*
 * Names the outline point reduction choices: none, or one of two combinatorial reductions.
 */
namespace MapLib
{
    public enum SimplificationMethods
    {
        No_Reduction,
        Combinatorial_Reduction1_XYC,
        Combinatorial_Reduction2_DPR
    }
}
