/*
 * Wraps one script step XML node with its indent, enabled flag, step ID and rendered text, all set
 * at construction.
 */
using System.Xml;

namespace FMComparison_Core
{
    public class FMC_ScriptStepWithIndent
    {
        public XmlNode node;
        public string stepText;
        public string stepTextWorkspace;
        public int indent;
        public bool isEnabled;
        public string stepID;
        public bool isComment;

        public FMC_ScriptStepWithIndent(XmlNode node, string stepID, int indent)
        {
            this.node = node;
            this.indent = indent;
            // Only the exact string "True" enables the step; other casing such as "true" gives
            // false.
            this.isEnabled = node.attributeStringForName("enable") == "True" ? true : false;
            this.stepID = stepID;
            this.isComment = stepID == "89" ? true : false;
            this.stepText = FMC_ScriptDeltaAnnotator.StepNodeToString(node);
            // The working copy starts equal to stepText, so stepText keeps the original rendering
            // if the copy is changed.
            this.stepTextWorkspace = this.stepText;
        }
    }
}
