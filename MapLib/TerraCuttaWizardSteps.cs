/*
 * Lists wizard steps; Undefined is currently the only member.
 */
namespace MapLib
{
    public enum TerraCuttaWizardSteps
    {
        Undefined
    }
}
