namespace FMComparison_Core
{
    /// <summary>
    /// One aligned row of a script comparison: the old step, the new step and how they differ.
    /// An added step has no old step and a deleted step has no new step.
    /// </summary>
    public class FMC_ScriptStepPair
    {
        public FMC_ScriptStepWithIndent oldRec;
        public FMC_ScriptStepWithIndent newRec;
        public ScriptChangeType type;

        public FMC_ScriptStepPair(FMC_ScriptStepWithIndent oldRec, FMC_ScriptStepWithIndent newRec, ScriptChangeType type)
        {
            this.oldRec = oldRec;
            this.newRec = newRec;
            this.type = type;
        }
    }
}
