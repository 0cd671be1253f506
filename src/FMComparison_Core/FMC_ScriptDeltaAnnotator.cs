/*
 * Compares two versions of a script, each given as a list of step XML nodes, and produces numbered
 * change rows; it also renders a single step node as display text. DiffScriptUsingDiffyTables
 * drives the comparison. PreLinkScriptSteps gives every step an indent level, and
 * linkScriptStepPairs diffs the steps' workspace keys and pairs the steps as unchanged, edited,
 * deleted or added. Those pairs then become FMC_ScriptChangeRow records carrying styles, row types
 * and indents. Steps the first diff marks as inserted or deleted get their key rewritten to their
 * step id, and each run of them is diffed again so that steps of the same kind can pair up as
 * edits. Separately, the static StepNodeToString renders a step by sending each Parameter node, by
 * its type attribute, to a FormatParameterString_ helper that returns one or more lines.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FMComparison_Core
{
	/// <summary>
	/// Instance fields are only read, never changed, by the code here. Each diff call builds its
	/// own step lists, so nothing carries over from one comparison to the next.
	/// </summary>
	public class FMC_ScriptDeltaAnnotator
	{
		/// <summary>
		/// Workspace key given to a changed step whose text is empty. Every blank changed step gets
		/// this same key in the second diff pass, so blank steps can align with each other rather
		/// than with a step id.
		/// </summary>
		private string kWHITESPACE_WORKING_PLACEHOLDER = "[[[WHITESPACE]]]";
		/// <summary>
		/// Step ids after which the indent level rises by one; GenerateIndentsForScriptSteps reads
		/// this list together with kDecrementStepsList. Ids that appear in both lists (69 and 125)
		/// are placed one level out themselves and then restore the level for the steps that follow
		/// them.
		/// </summary>
		private List<string> kIncrementStepsList = new List<string>() { "68", "71", "69", "125", "205" };
		/// <summary>
		/// Step ids that lower the indent level before the step itself is placed, so such a step
		/// lines up with the step that opened its block instead of with the block's body.
		/// </summary>
		private List<string> kDecrementStepsList = new List<string>() { "69", "125", "73", "70", "206" };

		/// <summary>
		/// Prefix for continuation lines inside a rendered step and for nested entries in
		/// multi-line parameter output such as export fields, find criteria and sort order.
		/// </summary>
		private static string kLINE_INDENT = "\t";
		/// <summary>
		/// Step ids shown as the bare step name when the step has no Parameter nodes. Any other
		/// parameterless step is shown as its name followed by an empty bracket pair, so a missing
		/// argument list stays visible.
		/// </summary>
		private static List<string> kSTEP_IDS_WITHOUT_PARAMETERS = new List<string>() { "4", "5", "7", "8", "19", "20", "21", "23", "24", "25", "27", "28", "32", "38", "44", "50", "64", "69", "70", "71", "73", "79", "82", "88", "90", "93", "96", "98", "101", "102", "105", "106", "107", "108", "109", "112", "113", "114", "118", "129", "133", "140", "149", "150", "151", "156", "165", "169", "172", "183", "205", "206", "207" };
		/// <summary>
		/// Step ids whose sole parameter is shown without its label and, when it fits on one line,
		/// inside the brackets on the step's own line. A step counts as single-parameter only when
		/// its id is in this list and it has exactly one Parameter node.
		/// </summary>
		private static List<string> kSTEP_IDS_WITH_ONLY_ONE_PARAMETER = new List<string>() { "9", "10", "14", "30", "31", "34", "41", "45", "51", "55", "62", "63", "67", "68", "72", "75", "80", "81", "84", "85", "86", "89", "92", "94", "103", "104", "115", "120", "125", "135", "141", "142", "145", "154", "157", "167", "168", "174", "178", "180", "196", "197", "208" };

		public FMC_ScriptDeltaAnnotator()
		{
		}

		/// <summary>
		/// Maps a step to its display style. A null step stands for the empty side of an added or
		/// deleted row and gets ScriptStyle.Empty; otherwise the isEnabled flag chooses between
		/// Normal and Disabled.
		/// </summary>
		public ScriptStyle ScriptStyleForScriptStep(FMC_ScriptStepWithIndent step)
		{
			if (step == null)
			{
				return ScriptStyle.Empty;
			}

			if (step.isEnabled)
			{
				return ScriptStyle.Normal;
			}
			return ScriptStyle.Disabled;
		}

		/// <summary>
		/// Classifies a row as Comment or Code from the step's isComment flag. A null step, as on
		/// the missing side of an add or delete, yields UNKNOWN.
		/// </summary>
		public ScriptRowType RowTypeForScriptStep(FMC_ScriptStepWithIndent step)
		{
			if (step == null)
			{
				return ScriptRowType.UNKNOWN;
			}

			if (step.isComment)
			{
				return ScriptRowType.Comment;
			}
			return ScriptRowType.Code;
		}

		/// <summary>
		/// Walks the nodes in order with one running counter captured by the lambda, so the result
		/// depends on list order. Example: ids 68, x, 69, x, 70 give indents 0, 1, 0, 1, 0. A
		/// negative count is shown as 0 but kept, so if 70 comes first the counter becomes -1, a
		/// following 68 is shown at 0 and the step after that 68 is also at 0.
		/// </summary>
		private List<FMC_ScriptStepWithIndent> GenerateIndentsForScriptSteps(List<XmlNode> nodeList)
		{
			int indent = 0;
			return nodeList.ConvertAll<FMC_ScriptStepWithIndent>(node =>
			{
				string stepID = node.attributeStringForName("id");
				if (kDecrementStepsList.Contains(stepID))
				{
					// The decrement comes before the step is built, so a closing step sits at the
					// level of the step that opened its block.
					indent--;
				}
				int stepIndent = (indent < 0) ? 0 : indent;
				FMC_ScriptStepWithIndent step = new FMC_ScriptStepWithIndent(node, stepID, stepIndent);
				// The increment comes after the step is built, so an opening step stays at the
				// outer level and only the steps after it are indented.
				if (kIncrementStepsList.Contains(stepID))
				{
					indent++;
				}

				return step;
			});
		}

		/// <summary>
		/// Each list gets its own indent pass, and then a single first-pass call to
		/// linkScriptStepPairs produces the whole pair list; that call recurses into the second
		/// pass for each block of changes.
		/// </summary>
		private List<FMC_ScriptStepPair> PreLinkScriptSteps(List<XmlNode> origNodeList, List<XmlNode> modNodeList)
		{
			/*--<how we do it>--*

				take two lists
					just extract the names and ids for these, no step text -
					do diffing on these containing the id and the workspace name
				for all changed records, get a new workspace name based on the stepname/step id-hash

				from these diffs, reverse engineer whether it was an 'update', 'delete', or 'insert', and store that.
				do a script-step-pair link thing

				for all the steps that were deleted, replace their names with a new workspace name
				for all the steps that WERE ADDED, replace their NAMES with the SAME new workspace name

					(when doing the second pass, just do-diffing on the names)
				do diffing a second time, between the original lists and new lists
				for any entries that DID NOT CHANGE:
					ASSUME THEY ARE UNCHANGED, and use those as 'pivot points' applying to workspace names/the original list entries
					step through the list from the pivot-point, and (reverse engineer if possible) and determine if it was an update, deletion, or insertion (or more hideous munging)
					NOTE: we still want to use the original list entries to reconstruct the relevant script step!
						the new script step workspace name is only a tool for examining stuff

						do the same linkingthing for script steps/step pairs and store that

			*/

			// GENERATE LIST OF INDENTED STEPS
			List<FMC_ScriptStepWithIndent> origStepList = GenerateIndentsForScriptSteps(origNodeList);
			// The modified list starts from a fresh counter, so each side's levels reflect only
			// its own steps.
			List<FMC_ScriptStepWithIndent> modStepList = GenerateIndentsForScriptSteps(modNodeList);

			// DIFF LIST USING INDENTED STEPS AS KEYS
			// ASSEMBLE EXPANDED SCRIPT STEP PAIRS
			return linkScriptStepPairs(origStepList, modStepList, 1);
		}

		/// <summary>
		/// Pairs the steps of two lists in order. The workspace keys are diffed, and each step the
		/// diff reports as inserted or deleted has its key rewritten in place and its index
		/// recorded. A two-cursor walk then emits NoChange or Edit for aligned steps and gathers
		/// consecutive Delete and Add pairs into a pending block. On pass 1 each block is re-linked
		/// by calling this method with pass 2 on just the block's steps, which are now keyed by
		/// step id. On pass 2 the block is appended as it stands, which ends the recursion.
		/// </summary>
		private List<FMC_ScriptStepPair> linkScriptStepPairs(List<FMC_ScriptStepWithIndent> origStepList, List<FMC_ScriptStepWithIndent> modStepList, int pass)
		{
			// DIFF LIST USING INDENTED STEPS AS KEYS
			List<string> origKeyList = origStepList.ConvertAll(obj => obj.stepTextWorkspace);
			List<string> modKeyList = modStepList.ConvertAll(obj => obj.stepTextWorkspace);

			DiffyTables differ = new DiffyTables();
			// Each change carries a type and an index. An Insertion index is treated as a position
			// in the modified list and a Deletion index as a position in the original list.
			List<DiffStepString> itemChanges = differ.diff(origKeyList, modKeyList);

			var deleteChanges = itemChanges.FindAll(obj => obj.type == AlignmentDiffChangeType.Deletion);
			var insertChanges = itemChanges.FindAll(obj => obj.type == AlignmentDiffChangeType.Insertion);

			// Index sets that the walk below consults to tell which positions on each side have no
			// counterpart.
			HashSet<int> deletionIDs = new HashSet<int>();
			HashSet<int> insertionIDs = new HashSet<int>();

			itemChanges.ForEach((change) => 
			{
				switch (change.type)
				{
					case AlignmentDiffChangeType.Insertion:
					{
						FMC_ScriptStepWithIndent step = modStepList[change.idx];
						// Rewriting the key changes the step object itself. When this same object
						// is later passed into the second pass, its key is the step id or the
						// whitespace placeholder instead of its original workspace text.
						step.stepTextWorkspace = WorkingNameAfterFirstPass(step);
						insertionIDs.Add(change.idx);
						break;
					}
					case AlignmentDiffChangeType.Deletion:
					{
						FMC_ScriptStepWithIndent step = origStepList[change.idx];
						step.stepTextWorkspace = WorkingNameAfterFirstPass(step);
						deletionIDs.Add(change.idx);
						break;
					}
				}
			});

			// One cursor per side. Both advance together on aligned steps, and each advances alone
			// through deletions or insertions.
			int idx_a = 0;
			int idx_b = 0;

			int len_a = origKeyList.Count;
			int len_b = modKeyList.Count;

			List<FMC_ScriptStepPair> resultList = new List<FMC_ScriptStepPair>();
			List<FMC_ScriptStepPair> unchangedPairList = new List<FMC_ScriptStepPair>();
			// Runs until both sides are used up. Example: original A,B,C against modified A,X,C,
			// where the diff reports B deleted and X inserted. A pairs as NoChange, and B and X go
			// into the pending block. Reaching C flushes the block into a pass-2 link of [B]
			// against [X], which gives Edit when their step ids match and Delete then Add when
			// they differ. C then pairs as NoChange.
			while ((idx_a < len_a) || (idx_b < len_b))
			{
				// Both cursors are on matched positions. Here any pending block of deletions and
				// insertions is closed before the aligned pair is emitted, which keeps the rows in
				// script order.
				if (!deletionIDs.Contains(idx_a) && !insertionIDs.Contains(idx_b))
				{
					// add edit, delete, insert records as FMC_RecordStepPairs
					if (pass == 1)
					{
						// The pending block is split back into its original-side and modified-side
						// steps, each in its own order, and linked again. The pass-2 result takes
						// the place of the raw Delete and Add pairs.
						if (unchangedPairList.Count != 0)
						{
							List<FMC_ScriptStepWithIndent> origList = unchangedPairList.FindAll(obj => obj.type == ScriptChangeType.Delete).ConvertAll(obj => obj.oldRec);
							List<FMC_ScriptStepWithIndent> modList = unchangedPairList.FindAll(obj => obj.type == ScriptChangeType.Add).ConvertAll(obj => obj.newRec);
							List<FMC_ScriptStepPair> rescuedList = linkScriptStepPairs(origList, modList, 2);
							resultList.AddRange(rescuedList);
						}
					}
					else
					{
						// On the second pass there is no further re-linking, so a pending block is
						// emitted as its Delete and Add pairs in walk order.
						resultList.AddRange(unchangedPairList);
					}

					// Reset after every flush so the next block starts empty; without it, the same
					// block would be emitted again at the next aligned step.
					unchangedPairList = new List<FMC_ScriptStepPair>();

					// Aligned steps are compared on their full step text, not on the workspace
					// key. Matching keys with different text give an Edit, which is how a pass-2
					// pairing of two steps with the same id turns into an edit.
					if (origStepList[idx_a].stepText == modStepList[idx_b].stepText)
					{
						FMC_ScriptStepPair pair = new FMC_ScriptStepPair(origStepList[idx_a], modStepList[idx_b], ScriptChangeType.NoChange);
						resultList.Add(pair);
						idx_a += 1;
						idx_b += 1;
					}
					else
					{
						FMC_ScriptStepPair pair = new FMC_ScriptStepPair(origStepList[idx_a], modStepList[idx_b], ScriptChangeType.Edit);
						resultList.Add(pair);
						idx_a += 1;
						idx_b += 1;
					}
				}
				else if (deletionIDs.Contains(idx_a) || insertionIDs.Contains(idx_b))
				{
					// save IDs into a pending list to add as a block after?
					if (deletionIDs.Contains(idx_a))
					{
						// A deletion and an insertion at the current cursors are both taken in the
						// same iteration, Delete first, so an interleaved run lands in the block
						// as alternating pairs. The block is regrouped by side only when it is
						// re-linked.
						FMC_ScriptStepPair pair = new FMC_ScriptStepPair(origStepList[idx_a], null, ScriptChangeType.Delete);
						unchangedPairList.Add(pair);
						idx_a += 1;
					}
					if (insertionIDs.Contains(idx_b))
					{
						FMC_ScriptStepPair pair = new FMC_ScriptStepPair(null, modStepList[idx_b], ScriptChangeType.Add);
						unchangedPairList.Add(pair);
						idx_b += 1;
					}
				}
			}

			// Flushes a block that runs to the end of both lists, handled the same way as inside
			// the loop for the current pass; without this, trailing deletions or insertions would
			// be lost.
			if (unchangedPairList.Count != 0)
			{
				if (pass == 1)
				{
					List<string> tmpUnchangedList = unchangedPairList.ConvertAll(obj => obj.ToString());
					string tmpUnchangedPairListString = tmpUnchangedList.joinWithSeparator("\n");

					List<FMC_ScriptStepWithIndent> origList = unchangedPairList.FindAll(obj => obj.type == ScriptChangeType.Delete).ConvertAll(obj => obj.oldRec);
					List<FMC_ScriptStepWithIndent> modList = unchangedPairList.FindAll(obj => obj.type == ScriptChangeType.Add).ConvertAll(obj => obj.newRec);
					List<FMC_ScriptStepPair> rescuedList = linkScriptStepPairs(origList, modList, 2);
					resultList.AddRange(rescuedList);
				}
				else
				{
					resultList.AddRange(unchangedPairList);
				}
				unchangedPairList = new List<FMC_ScriptStepPair>();
			}

			return resultList;
		}

		/// <summary>
		/// Second-pass key for a changed step: its step id, so any two changed steps of the same
		/// kind can align, or the whitespace placeholder when its text is empty. Example: a deleted
		/// and an inserted step that both have id 68 both get key 68 and can pair as an Edit.
		/// </summary>
		private string WorkingNameAfterFirstPass(FMC_ScriptStepWithIndent step)
		{
			if (step.stepText == "")
			{
				return kWHITESPACE_WORKING_PLACEHOLDER;
			}
			return step.stepID;
		}

		/// <summary>
		/// Builds the numbered change rows for two step lists. Each pair from PreLinkScriptSteps
		/// becomes one row, and rowNumber counts up from 1 in pair order. The absent side of an Add
		/// or Delete gets null text, ScriptStyle.Empty and indent 0. The row type comes from the
		/// new step for Add and from the old step in every other case.
		/// </summary>
		public List<FMC_ScriptChangeRow> DiffScriptUsingDiffyTables(List<XmlNode> origNodeList, List<XmlNode> modNodeList)
		{
			// takes two lists of script steps - as returned by property

			// does a diff of the two text lists
			// finds additions, deletions, and direct changes

			List<FMC_ScriptChangeRow> results = new List<FMC_ScriptChangeRow>();

			List<FMC_ScriptStepPair> pairList = PreLinkScriptSteps(origNodeList, modNodeList);

			int rowNumber = 1;
			// Pairs are used in the order linkScriptStepPairs built them, which follows both step
			// lists from top to bottom, so row numbers match reading order.
			pairList.ForEach(stepPair =>
			{
				FMC_ScriptStepWithIndent oldStep = stepPair.oldRec;
				FMC_ScriptStepWithIndent newStep = stepPair.newRec;

				// Style and row type are computed for both sides up front. The helpers return
				// UNKNOWN and Empty for a missing side, so the switch below needs no null checks
				// of its own.
				ScriptRowType oldRowType = RowTypeForScriptStep(oldStep);
				ScriptRowType newRowType = RowTypeForScriptStep(newStep);
				ScriptStyle oldStyle = ScriptStyleForScriptStep(oldStep);
				ScriptStyle newStyle = ScriptStyleForScriptStep(newStep);

				switch (stepPair.type)
				{
					case ScriptChangeType.Add:
						results.Add(new FMC_ScriptChangeRow(rowNumber++, null, newStep.stepText, ScriptChangeType.Add, ScriptStyle.Empty, newStyle, newRowType, 0, newStep.indent));
						break;

					case ScriptChangeType.Delete:
						results.Add(new FMC_ScriptChangeRow(rowNumber++, oldStep.stepText, null, ScriptChangeType.Delete, oldStyle, ScriptStyle.Empty, oldRowType, oldStep.indent, 0));
						break;

					case ScriptChangeType.Edit:
						results.Add(new FMC_ScriptChangeRow(rowNumber++, oldStep.stepText, newStep.stepText, ScriptChangeType.Edit, oldStyle, newStyle, oldRowType, oldStep.indent, newStep.indent));
						break;

					case ScriptChangeType.NoChange:
						results.Add(new FMC_ScriptChangeRow(rowNumber++, oldStep.stepText, newStep.stepText, ScriptChangeType.NoChange, oldStyle, newStyle, oldRowType, oldStep.indent, newStep.indent));
						break;
				}

			});

			return results;
		}

		/// <summary>
		/// Returns the Step nodes found at the fixed script path. The body never awaits, so the
		/// returned task has already finished when the call returns.
		/// </summary>
		public async System.Threading.Tasks.Task<List<XmlNode>> ScriptNodeToStepNodeList(XmlNode scriptNode)
		{
			return scriptNode.nodeArrayForPath("/Script/ObjectList/Step");
		}

		/// <summary>
		/// Renders one step node as display text: the step name, then its parameters in brackets; a
		/// null node gives null. A single-parameter step whose text has no line break stays on one
		/// line, e.g. name N with parameter text P gives "N[ P ]". Otherwise each parameter line is
		/// placed on its own tab-indented line, e.g. lines "A: 1" and "B: 2" give N, "[", then both
		/// lines tab-indented, then "]".
		/// </summary>
		public static string StepNodeToString(XmlNode stepNode)
		{
			if (stepNode == null)
			{
				return null;
			}

			string resultString;
			string stepName = stepNode.stringForPath("./@name");
			string stepID = stepNode.stringForPath("./@id");

			// All Parameter nodes directly under ParameterValues. Their count decides both the
			// parameterless output and whether the single-parameter form applies.
			List<XmlNode> parameterNodeList = stepNode.nodeArrayForPath("./ParameterValues/Parameter");
			if (parameterNodeList.Count == 0)
			{
				// Parameterless steps: ids in kSTEP_IDS_WITHOUT_PARAMETERS show only the name, and
				// any other id shows the name plus "[ ]".
				if (kSTEP_IDS_WITHOUT_PARAMETERS.Contains(stepID))
				{
					// A missing step name gives an empty string here rather than null.
					return stepName ?? "";
				}
				else
				{
					return stepName + "[ ]";
				}
			}

			// assemble parameter display strings

			bool hasSingleParameter = ((parameterNodeList.Count == 1) && kSTEP_IDS_WITH_ONLY_ONE_PARAMETER.Contains(stepID));			List<string> parameterStringList;
			// Step id 89 is shown only through its Comment value, as "# text", or as an empty
			// string when that value is empty; the step name is left out. This branch is reached
			// only when the step has at least one Parameter node.
			if (stepID == "89")
			{
				string commentText = stepNode.stringForPath("./ParameterValues/Parameter/Comment/@value");
				if (commentText != "")
				{
					resultString = $"# {commentText}";
				}
				else
				{
					resultString = "";
				}
			}
			else if (stepID == "186")
			{
				// Step id 186 is rendered from its External element by StepNodeToString_PluginStep
				// instead of through ParameterNodeToString. Its lines are joined with a newline
				// plus indent, and the one-line form is used only when the result holds no line
				// break at all.
				string subString = StepNodeToString_PluginStep(stepNode).joinWithSeparator("\n" + kLINE_INDENT);
				if (!subString.Contains("\n") && !subString.Contains("\r"))
				{
					resultString = $"{stepName}[ {subString} ]";
				}
				else
				{
					resultString = $"{stepName}[\n{kLINE_INDENT}{subString}\n]";
				}
			}
			else
			{
				parameterStringList = new List<string>();
				parameterNodeList.ForEach((node) =>
				{
					// A parameter can expand to several lines, and all of them are flattened into
					// one list in node order. hasSingleParameter is passed down so that the
					// formatters drop their labels.
					List<string> paramList = ParameterNodeToString(node, hasSingleParameter);
					parameterStringList.AddRange(paramList);
				});

				if (hasSingleParameter)
				{
					// Joining with a newline plus indent means the one-line test below fails
					// either when the parameter produced more than one line or when its text
					// itself contains a line break.
					string subString = parameterStringList.joinWithSeparator("\n" + kLINE_INDENT);
					if (!subString.Contains("\n") && !subString.Contains("\r"))
					{
						resultString = $"{stepName}[ {subString} ]";
					}
					else
					{
						resultString = $"{stepName}[\n{kLINE_INDENT}{subString}\n]";
					}
				}
				else
				{
					// Outside steps 89 and 186, a step not counted as single-parameter always uses
					// the block form, even when it has only one line.
					resultString = $"{stepName}[\n{kLINE_INDENT}{parameterStringList.joinWithSeparator("\n" + kLINE_INDENT)}\n]";
				}
			}

			return resultString;
		}

		/// <summary>
		/// Formats a repetition as a bracketed suffix for a field or variable reference. A
		/// calculation takes precedence over the literal value, and a value of 1 counts as the
		/// default and is left out. Examples: calculation text X gives "[X]", value 3 gives "[3]",
		/// and value 1, no value or a null node give an empty string.
		/// </summary>
		private static string RepetitionNodeToString(XmlNode node)
		{
			if (node == null)
			{
				return "";
			}
			string repValue = node.stringForPath("./@value");
			string repCalcText = node.stringForPath("./Calculation/Calculation/Text");

			if (repCalcText != "")
			{
				return $"[{repCalcText}]";
			}
			else if (repValue != "" && repValue != "1")
			{
				return $"[{repValue}]";
			}
			return "";
		}

		/// <summary>
		/// Builds the lines for the step id 186 rendering from its External element. The Source and
		/// Select All lines are always present. A target line follows when a variable or a field
		/// reference exists, with the variable taking precedence, and its label comes from the
		/// PluginStep parameter of type target. Then each ParameterValues parameter with index 0
		/// through 9 adds a line, labelled from the PluginStep parameter with the matching ID.
		/// </summary>
		private static List<string> StepNodeToString_PluginStep(XmlNode stepNode)
		{
			List<string> pluginStepStrings = new List<string>();
			string pluginValue = stepNode.stringForPath("./External/@Source");
			pluginStepStrings.Add($"Source: {pluginValue}");

			string selectValue = stepNode.stringForPath("./External/@selectAll");
			pluginStepStrings.Add($"Select All: {selectValue}");

			// format may be either calculation call string or field reference

			string paramLabel = stepNode.stringForPath("./External/PluginStep/Parameter[@Type=\"target\"]/@Label");
			string fieldValue = stepNode.stringForPath("./External/FieldReference/@name");
			string tableValue = stepNode.stringForPath("./External/FieldReference/TableOccurrenceReference/@name");
			string variableValue = stepNode.stringForPath("./External/Variable/@value");
			// One repetition node is taken from either the field reference or the variable,
			// whichever comes first in the document, and both target forms below use it.
			string repetitionString = RepetitionNodeToString(stepNode.nodeFirstForPath("./External/FieldReference/repetition | ./External/Variable/repetition"));

			if (variableValue != "")
			{
				// variable
				pluginStepStrings.Add($"{paramLabel}: {variableValue}");

				// For a variable the repetition gets a line of its own, while for a field
				// reference it is appended directly to table::field.
				pluginStepStrings.Add($"Repetition: {repetitionString}");
			}
			else if ((tableValue != "") || (fieldValue != ""))
			{
				// Example: table T, field F and repetition value 2 give "T::F[2]".
				string fieldReferenceString = $"{tableValue}::{fieldValue}{repetitionString}";
				pluginStepStrings.Add($"{paramLabel}: {fieldReferenceString}");
			}

			// Only indices 0 to 9 are looked up. An index with no parameter node is skipped
			// quietly, so gaps in the numbering leave no line.
			for (int i = 0; i < 10; i++)
			{
				string label = stepNode.stringForPath($"./External/PluginStep/Parameter[@ID=\"{i}\"]/@Label");
				XmlNode paramNode = stepNode.nodeFirstForPath($"./ParameterValues/Parameter[@index=\"{i}\"]");
				if (paramNode != null)
				{
					string paramType = paramNode.stringForPath("./@type");
					if (paramType != null)
					{
						switch (paramType)
						{
							case "Calculation":
								string calcText = paramNode.stringForPath("./Calculation/Calculation/Text");
								pluginStepStrings.Add($"{label}: {calcText}");
								// continue moves on to the next index and skips the fallback line
								// after the switch; only unmatched or null types reach that line.
								continue;

							case "List":
								// Maps each Value choice's ID to its text, so the stored List
								// value, which is an ID, can be shown as the choice text. A
								// repeated ID keeps the last text.
								Dictionary<string, string> dropList = new Dictionary<string, string>();
								var choiceNodes = stepNode.nodeArrayForPath($"./External/PluginStep/Parameter[@ID=\"{i}\"]/Value");
								foreach (var choiceNode in choiceNodes)
								{
									string choiceID = choiceNode.stringForPath($"./@ID");
									string choiceValue = choiceNode.stringForPath($".");
									dropList[choiceID] = choiceValue;
								}

								string valueIndex = paramNode.stringForPath("./List/@value");
								// When the stored ID has no matching choice, a fixed marker line
								// is written instead of the raw ID.
								if (dropList.TryGetValue(valueIndex, out string dropListValue))
								{
									pluginStepStrings.Add($"{label}: {dropListValue}");
								}
								else
								{
									pluginStepStrings.Add($"{label}: COULD NOT RETRIEVE APPROPRIATE LIST VALUE");
								}
								continue;

							case "Boolean":
								string calcValue = paramNode.stringForPath("./Boolean/@value");
								pluginStepStrings.Add($"{label}: {calcValue}");
								continue;

							default:
								break;
						}
					}
					pluginStepStrings.Add($"{label}: UNANTICIPATED PARAMETER TYPE -> {paramType}");
				}
			}
			return pluginStepStrings;
		}

		/// <summary>
		/// Turns one Parameter node into display lines by switching on its type attribute,
		/// upper-cased so matching ignores case. Formatters that return one string are added with
		/// Add, and multi-line ones with AddRange. A null node gives null, and a type not listed
		/// gives an UNHANDLED line naming the type, so unknown parameters still show in the
		/// comparison.
		/// </summary>
		private static List<string> ParameterNodeToString(XmlNode paramNode, bool hasSingleParameter)
		{
			if (paramNode == null)
			{
				return null;
			}

			string paramType = paramNode.attributeStringForName("type").ToUpper();
			List<string> paramsStrings = new List<string>();
			switch (paramType)
			{
				case "BOOLEAN":
				case "CASE":
				case "DISABLEEXTERNALCONTROLS":
				case "DISABLEINTERACTION":
				case "HIDE":
				case "PAUSEINBACKGROUND":
				case "WAIT":
				case "WHOLE":
					paramsStrings.Add(FormatParameterString_Boolean(paramNode, hasSingleParameter));
					break;

				case "ACROSS":
				case "DIRECTION":
				case "MONITOR":
				case "PERFORM":
				case "PRESENTATION":
				case "SEQUENCE":
				case "WITHIN":
				case "ZOOM":
					// The label comes from the type name, lower-cased and then passed through
					// ToTitleCase, and is handed to the shared list-name formatter.
					string listParamName = paramType.ToLower().ToTitleCase();
					paramsStrings.Add(FormatParameterString_ListName(paramNode, listParamName, hasSingleParameter));
					break;

				case "CALCULATION":
				case "END":
				case "FIND":
				case "LATITUDE":
				case "LOCATION":
				case "LONGITUDE":
				case "MAJOR":
				case "MESSAGE":
				case "MINOR":
				case "NAME":
				case "NEW":
				case "OLD":
				case "PASSWORD":
				case "POSITION":
				case "RADIUS":
				case "REPLACE":
				case "SIZE":
				case "START":
				case "TIMEOUT":
				case "TITLE":
				case "VOLUME":
					// These types share the Calculation/Calculation/Text layout and differ only in
					// the label built from the type name.
					string paramName = paramType.ToLower().ToTitleCase();
					paramsStrings.Add(FormatParameterString_CalcCalcText(paramNode, paramName, hasSingleParameter));
					break;

				case "ACTION":
					paramsStrings.Add(FormatParameterString_Action(paramNode, hasSingleParameter));
					break;

				case "ANIMATION":
					paramsStrings.Add(FormatParameterString_Animation(paramNode, hasSingleParameter));
					break;

				case "BUTTON1":
				case "BUTTON2":
				case "BUTTON3":
					paramsStrings.Add(FormatParameterString_ButtonX(paramNode, hasSingleParameter));
					break;

				case "CUSTOMDEBUGINFO":
					// Here the label is given explicitly rather than built from the type name.
					paramsStrings.Add(FormatParameterString_CalcCalcText(paramNode, "Custom Debug Info", hasSingleParameter));
					break;

				case "CUSTOMMENUSET":
					paramsStrings.Add(FormatParameterString_CustomMenuSet(paramNode, hasSingleParameter));
					break;

				case "DATASOURCEREFERENCE":
					paramsStrings.AddRange(FormatParameterString_DataSourceReference(paramNode, hasSingleParameter));
					break;

				case "EMAIL":
					paramsStrings.AddRange(FormatParameterString_Email(paramNode, hasSingleParameter));
					break;

				case "EXPORT":
					paramsStrings.AddRange(FormatParameterString_Export(paramNode, hasSingleParameter));
					break;

				case "FIELD1":
				case "FIELD2":
				case "FIELD3":
					paramsStrings.AddRange(FormatParameterString_FieldX(paramNode, hasSingleParameter));
					break;

				case "FIELDREFERENCE":
					paramsStrings.Add(FormatParameterString_FieldReference(paramNode, hasSingleParameter));
					break;

				case "FINDREQUEST":
					paramsStrings.AddRange(FormatParameterString_FindRequest(paramNode, hasSingleParameter));
					break;

				case "FUNCTIONREF":
					paramsStrings.Add(FormatParameterString_CalcCalcText(paramNode, "Function", hasSingleParameter));
					break;

				case "ID":
					paramsStrings.Add(FormatParameterString_CalcCalcText(paramNode, "ID", hasSingleParameter));
					break;

				case "IMPORTFIELD":
					paramsStrings.AddRange(FormatParameterString_Import(paramNode, hasSingleParameter));
					break;

				case "JSONOUTPUT":
					paramsStrings.Add(FormatParameterString_CalcCalcText(paramNode, "JSON Output", hasSingleParameter));
					break;

				case "LAYOUTREFERENCECONTAINER":
					paramsStrings.Add(FormatParameterString_LayoutReferenceContainer(paramNode, hasSingleParameter));
					break;

				case "LIST":
					paramsStrings.AddRange(FormatParameterString_List(paramNode, hasSingleParameter));
					break;

				case "OBJECT":
					paramsStrings.Add(FormatParameterString_Object(paramNode, hasSingleParameter));
					break;

				case "OPERATION":
					paramsStrings.Add(FormatParameterString_Operation(paramNode, hasSingleParameter));
					break;

				case "OPTIONS":
					paramsStrings.AddRange(FormatParameterString_Options(paramNode, hasSingleParameter));
					break;

				case "PAGESETUP":
					paramsStrings.AddRange(FormatParameterString_PageSetup(paramNode, hasSingleParameter));
					break;

				case "PARAMETER":
					paramsStrings.AddRange(FormatParameterString_Parameter(paramNode, hasSingleParameter));
					break;

				case "PRINT":
					paramsStrings.AddRange(FormatParameterString_Print(paramNode, hasSingleParameter));
					break;

				case "PRIVILEGESETREFERENCE":
					paramsStrings.Add(FormatParameterString_PrivilegeSetReference(paramNode, hasSingleParameter));
					break;

				case "READMULTIPLE":
					paramsStrings.Add(FormatParameterString_CalcCalcText(paramNode, "Read Multiple", hasSingleParameter));
					break;

				// PORTAL and RECORDS share the record-navigation formatter, which reads the List
				// element in both cases.
				case "PORTAL":
				case "RECORDS":
					paramsStrings.AddRange(FormatParameterString_Records(paramNode, hasSingleParameter));
					break;

				case "RESTORE":
					paramsStrings.Add(FormatParameterString_Restore(paramNode, hasSingleParameter));
					break;

				case "RELATED":
					paramsStrings.AddRange(FormatParameterString_Related(paramNode, hasSingleParameter));
					break;

				case "SCRIPTREFERENCE":
					paramsStrings.Add(FormatParameterString_ScriptReference(paramNode, hasSingleParameter));
					break;

				case "SELECT":
					paramsStrings.Add(FormatParameterString_Select(paramNode, hasSingleParameter));
					break;

				// A parameter whose type attribute is empty is handled by
				// FormatParameterString_SendEvent.
				case "":
					paramsStrings.AddRange(FormatParameterString_SendEvent(paramNode, hasSingleParameter));
					break;

				case "SORTSPECIFICATION":
					paramsStrings.AddRange(FormatParameterString_SortSpecification(paramNode, hasSingleParameter));
					break;

				case "SOURCE":
					paramsStrings.Add(FormatParameterString_Source(paramNode, hasSingleParameter));
					break;

				case "SQL":
					paramsStrings.AddRange(FormatParameterString_SQL(paramNode, hasSingleParameter));
					break;

				case "TARGET":
					paramsStrings.Add(FormatParameterString_Target(paramNode, hasSingleParameter));
					break;

				case "TEXT":
					paramsStrings.Add(FormatParameterString_Text(paramNode, hasSingleParameter));
					break;

				case "UNIVERSALPATHLIST":
					paramsStrings.Add(FormatParameterString_UniversalPathList(paramNode, hasSingleParameter));
					break;

				case "URL":
					paramsStrings.Add(FormatParameterString_URL(paramNode, hasSingleParameter));
					break;

				case "UUID":
					paramsStrings.Add(FormatParameterString_CalcCalcText(paramNode, "UUID", hasSingleParameter));
					break;

				case "VARIABLE":
					paramsStrings.Add(FormatParameterString_Variable(paramNode, hasSingleParameter));
					break;

				case "VOICE":
					paramsStrings.Add(FormatParameterString_Voice(paramNode, hasSingleParameter));
					break;

				case "WINDOWREFERENCE":			
					paramsStrings.AddRange(FormatParameterString_WindowReference(paramNode, hasSingleParameter));
					break;

				default:
					paramsStrings.Add($"UNHANDLED PARAMETER TYPE: {paramType}");
					break;
			}
			return paramsStrings;
		}

		/// <summary>
		/// Label prefix for a formatted parameter. It is empty for a single-parameter step, where
		/// the step name already identifies the value, and "label: " otherwise. Example: label
		/// Script gives "Script: " or "".
		/// </summary>
		private static string LabelPart(string label, bool hasSingleParameter) => hasSingleParameter ? "" : $"{label}: ";

		/// <summary>
		/// Label followed by the nested calculation's text, e.g. "Title: x". The text is used as
		/// stored, so a multi-line calculation keeps its line breaks and pushes the step into the
		/// block form.
		/// </summary>
		private static string FormatParameterString_CalcCalcText(XmlNode paramNode, string label, bool hasSingleParameter)
		{
			string calcText = paramNode.stringForPath("./Calculation/Calculation/Text");
			return $"{LabelPart(label, hasSingleParameter)}{calcText}";
		}

		/// <summary>
		/// Label followed by the List element's name attribute.
		/// </summary>
		private static string FormatParameterString_ListName(XmlNode paramNode, string label, bool hasSingleParameter)
		{
			string listName = paramNode.stringForPath("./List/@name");
			return $"{LabelPart(label, hasSingleParameter)}{listName}";
		}

		/// <summary>
		/// The Boolean element's type attribute, passed through ToTitleCase, serves as the label
		/// instead of a fixed one. A single-parameter step, or an empty type attribute, gives the
		/// bare value; otherwise the result reads "Type: value".
		/// </summary>
		private static string FormatParameterString_Boolean(XmlNode paramNode, bool hasSingleParameter)
		{
			string resultString = "";
			string paramName = paramNode.stringForPath("./Boolean/@type").ToTitleCase();
			string paramValue = paramNode.stringForPath("./Boolean/@value");
			if (hasSingleParameter)
			{
				resultString = paramValue ?? "";
			}
			else if (paramName == "")
			{
				resultString = paramValue ?? "";
			}
			else
			{
				resultString = $"{paramName}: {paramValue}";
			}

			return resultString;
		}

		/// <summary>
		/// Shows the chosen action name, followed by " = calc" when the list carries a calculation.
		/// </summary>
		private static string FormatParameterString_Action(XmlNode paramNode, bool hasSingleParameter)
		{
			string actionListValue = paramNode.stringForPath("./List/@name");
			string actionCalcText = paramNode.stringForPath("./List/Calculation/Calculation/Text");

			string resultString = $"{LabelPart("Action", hasSingleParameter)}{actionListValue}";
			if (actionCalcText != "")
			{
				resultString = $"{resultString} = {actionCalcText}";
			}
			return resultString;
		}

		private static string FormatParameterString_Animation(XmlNode paramNode, bool hasSingleParameter)
		{
			string animationValue = paramNode.stringForPath("./Animation/@name");

			return $"{LabelPart("Animation", hasSingleParameter)}{animationValue}";
		}

		/// <summary>
		/// The raw type attribute, such as Button1, is the label and stays even for
		/// single-parameter steps. " [Commit]" is added only when the Commit boolean is exactly
		/// "True".
		/// </summary>
		private static string FormatParameterString_ButtonX(XmlNode paramNode, bool hasSingleParameter)
		{
			string buttonType = paramNode.stringForPath("./@type");
			string calcText = paramNode.stringForPath("./Calculation/Calculation/Text");
			string commitFlag = paramNode.stringForPath("./Boolean[@type=\"Commit\"]/@value") == "True" ? " [Commit]" : "";
			return $"{buttonType}{commitFlag}: {calcText}";
		}

		/// <summary>
		/// Returns three lines for one field slot, each prefixed by the type attribute: the target
		/// field, the label calculation and the password flag. A repetition of 1 is left out; any
		/// other value is appended in brackets.
		/// </summary>
		private static List<string> FormatParameterString_FieldX(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();

			string fieldX = paramNode.stringForPath("./@type");
			string portalLabel = paramNode.stringForPath("./Parameter[@type=\"Label\"]/Calculation/Calculation/Text");
			string targetTableName = paramNode.stringForPath("./Parameter[@type=\"Target\"]/FieldReference/TableOccurrenceReference/@name");
			string targetFieldName = paramNode.stringForPath("./Parameter[@type=\"Target\"]/FieldReference/@name");
			string repetitionValue = paramNode.stringForPath("./Parameter[@type=\"Target\"]/FieldReference/repetition/@value");
			string passwordValue = paramNode.stringForPath("./Boolean[@type=\"Password\"]/@value");

			// Example: for a Field1 parameter with table T, field F and repetition 2, the first
			// line reads "Field1 Target: T::F[2]".
			string repValue = (repetitionValue == "1") ? "" : $"[{repetitionValue}]";
			string fieldValue = $"{targetTableName}::{targetFieldName}{repValue}";
			resultList.Add($"{fieldX} Target: {fieldValue}");
			resultList.Add($"{fieldX} Label: {portalLabel}");
			resultList.Add($"{fieldX} Password Entry: {passwordValue}");
			return resultList;
		}

		/// <summary>
		/// Shows the custom menu set name. Its boolean option is appended as "; type: value" only
		/// when the boolean carries a type attribute.
		/// </summary>
		private static string FormatParameterString_CustomMenuSet(XmlNode paramNode, bool hasSingleParameter)
		{
			string customMenuSetName = paramNode.stringForPath("./CustomMenuSetReference/@name");
			string customMenuSetBooleanName = paramNode.stringForPath("./CustomMenuSetReference/Boolean/@type");
			string customMenuSetBooleanValue = paramNode.stringForPath("./CustomMenuSetReference/Boolean/@value");

			string result = $"{LabelPart("Custom Menu Set", hasSingleParameter)}{customMenuSetName}";
			if (customMenuSetBooleanName != "")
			{
				result = $"{result}; {customMenuSetBooleanName}: {customMenuSetBooleanValue}";
			}
			return result;
		}

		/// <summary>
		/// Builds the import-source lines in a fixed order: import type, XML and XSL paths, folder
		/// settings, the data source's own path list, the predefined flag, delimiters and then the
		/// data source name. The fileType attribute is trimmed before mapping: BTCH becomes Batch,
		/// XML stays XML, an empty value means File and anything else becomes UNDEFINED.
		/// </summary>
		private static List<string> FormatParameterString_DataSourceReference(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string dataSourceType = paramNode.stringForPath("./DataSourceReference/@fileType").Trim();
			switch (dataSourceType)
			{
				case "BTCH":
					dataSourceType = "Batch";
					break;
				case "XML":
					dataSourceType = "XML";
					break;
				case "":
					dataSourceType = "File";
					break;
				default:
					dataSourceType = "UNDEFINED";
					break;
			}

			resultList.Add($"Import Type: {dataSourceType.Trim()}");

			{
				XmlNode xmlNode = paramNode.nodeFirstForPath("./DataSourceReference/XML");
				if (xmlNode != null)
				{
					resultList.AddRange(getUniversalPathListPaths(xmlNode, "XML "));
				}

				XmlNode xslNode = paramNode.nodeFirstForPath("./DataSourceReference/XSL");
				if (xslNode != null)
				{
					resultList.AddRange(getUniversalPathListPaths(xslNode, "XSL "));
				}
			}

			XmlNode folderNode = paramNode.nodeFirstForPath("./DataSourceReference/Folder");
			if (folderNode != null)
			{
				resultList.AddRange(getUniversalPathListPaths(folderNode, "Folder "));

				string includeSubfolders = paramNode.stringForPath("./DataSourceReference/Folder/@Include");
				string fileTypes = paramNode.stringForPath("./DataSourceReference/Folder/@Text");
				string storeReferences = paramNode.stringForPath("./DataSourceReference/Folder/@FileReference");

				resultList.Add($"Include Subfolders: {includeSubfolders}");
				// The folder's Text flag chooses between the two folder import kinds; any value
				// other than "True" is shown as the picture-and-movie kind.
				resultList.Add($"File Types: {((fileTypes == "True") ? "Text" : "Picture and movie files")}");
				resultList.Add($"Store as References: {storeReferences}");
			}

			XmlNode dataSourcePathNode = paramNode.nodeFirstForPath("./DataSourceReference");
			if (dataSourcePathNode != null)
			{
				resultList.AddRange(getUniversalPathListPaths(dataSourcePathNode, ""));
			}
			string isPredefined = paramNode.stringForPath("./DataSourceReference/@isPredefined");
			resultList.Add($"Predefined: {isPredefined}");

			string specifiedCellDelimiter = paramNode.stringForPath("./DataSourceReference/@delimiter");
			// Delimiter values 2 and 4 are not shown. Any other value, including an empty one, is
			// printed in quotes.
			if ((specifiedCellDelimiter != "2") && (specifiedCellDelimiter != "4"))
			{
				resultList.Add($"Delimiter: \"{specifiedCellDelimiter}\"");
			}

			string calculatedCellDelimiter = paramNode.stringForPath("./DataSourceReference/@value");
			if ((calculatedCellDelimiter != "2") && (calculatedCellDelimiter != "4"))
			{
				resultList.Add($"Value: {calculatedCellDelimiter}");
			}

			string labelPrefix = LabelPart("Data Source", hasSingleParameter);
			string dataSourceID = paramNode.stringForPath("./DataSourceReference/@id");
			string dataSourceName = paramNode.stringForPath("./DataSourceReference/@name");

			// Data source id 0 shows the name as it is and id 1 shows it in quotes; any other id
			// adds no name line.
			switch (dataSourceID)
			{
				case "0":
					resultList.Add($"{labelPrefix}{dataSourceName}");
					break;

				case "1":
					resultList.Add($"{labelPrefix}\"{dataSourceName}\"");
					break;
			}

			if (resultList.Count == 0)
			{
				resultList.Add($"{labelPrefix} NO DATA RETRIEVED!!!");
			}

			return resultList;
		}

		/// <summary>
		/// Returns one line per Location under UniversalPathList/ObjectList, each prefixed by label
		/// and "Path: ", e.g. label "XML " gives "XML Path: ...". A membercount of "0" returns an
		/// empty list without looking for locations.
		/// </summary>
		private static List<string> getUniversalPathListPaths(XmlNode paramNode, string label)
		{
			List<string> resultList = new List<string>();
			string pathMemberCount = paramNode.stringForPath("./UniversalPathList/@membercount");
			if (pathMemberCount == "0")
			{
				return resultList;
			}

			var locationNodes = paramNode.nodeArrayForPath($"./UniversalPathList/ObjectList/Location");
			locationNodes.ForEach(node =>
			{
				// InnerText is used, so any child markup inside a Location is flattened to its
				// text.
				resultList.Add($"{label}Path: {node.InnerText}");
			});

			return resultList;
		}

		/// <summary>
		/// Lists only the email settings that are present: the dialog flag, the multiple flag and
		/// SMTP use each appear only when non-empty. Server details are read only when the SMTP
		/// attribute is exactly "True". Address, subject and message lines follow, and attachment
		/// paths come from a UniversalPathList directly under the parameter.
		/// </summary>
		private static List<string> FormatParameterString_Email(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string withDailog = paramNode.stringForPath("./Boolean[@type=\"With dialog\"]/@value");
			if (withDailog != "")
			{
				resultList.Add($"With Dialog: {withDailog}");
			}

			string multiple = paramNode.stringForPath("./Send/Multiple/@value");
			if (multiple != "")
			{
				resultList.Add($"Multiple: {multiple}");
			}

			string withSMTP = paramNode.stringForPath("./Send/@SMTP");
			if (withSMTP != "")
			{
				resultList.Add($"With SMTP: {withSMTP}");
			}

			if (withSMTP == "True")
			{
				resultList.AddRange(GetSMTPAddressComponent(paramNode, "Name"));
				resultList.AddRange(GetSMTPAddressComponent(paramNode, "Email"));
				resultList.AddRange(GetSMTPAddressComponent(paramNode, "ReplyTo"));
				resultList.AddRange(GetSMTPAddressComponent(paramNode, "Server"));
				resultList.AddRange(GetSMTPAddressComponent(paramNode, "Port"));

				XmlNode encryptionNode = paramNode.nodeFirstForPath("./SMTP/Encryption");
				if (encryptionNode != null)
				{
					resultList.Add($"SMTP Encryption: {encryptionNode.attributeStringForName("name")}");
				}

				XmlNode authenticationNode = paramNode.nodeFirstForPath("./SMTP/Authentication");
				if (authenticationNode != null)
				{
					resultList.Add($"SMTP Authentication: {authenticationNode.attributeStringForName("name")}");
				}

				resultList.AddRange(GetSMTPAddressComponent(paramNode, "UserName"));
				resultList.AddRange(GetSMTPAddressComponent(paramNode, "Password"));
			}

			resultList.AddRange(GetEmailAddressComponent(paramNode, "To"));
			resultList.AddRange(GetEmailAddressComponent(paramNode, "CC"));
			resultList.AddRange(GetEmailAddressComponent(paramNode, "BCC"));
			resultList.AddRange(GetEmailAddressComponent(paramNode, "Subject"));
			resultList.AddRange(GetEmailAddressComponent(paramNode, "Message"));

			var attachmentNodes = paramNode;
			if (attachmentNodes != null)
			{
				resultList.AddRange(getUniversalPathListPaths(attachmentNodes, "Attachment "));
			}
			return resultList;
		}

		private static List<string> GetEmailAddressComponent(XmlNode paramNode, string label)
		{
			return GetEmailComponent(paramNode, "Send", label);
		}

		private static List<string> GetSMTPAddressComponent(XmlNode paramNode, string label)
		{
			return GetEmailComponent(paramNode, "SMTP", label);
		}

		/// <summary>
		/// Reads the child named label under parentNodeName and returns up to two lines, a
		/// collect-addresses flag and the calculation text, each only when non-empty. Example:
		/// parent Send and label To give "Collect To Addresses: ..." and "Send To Calculation:
		/// ...".
		/// </summary>
		private static List<string> GetEmailComponent(XmlNode paramNode, string parentNodeName, string label)
		{
			List<string> resultList = new List<string>();
			XmlNode labelNode = paramNode.nodeFirstForPath($"./{parentNodeName}/{label}");
			string collectFlag = labelNode.stringForPath("./CollectAddresses/@value");
			if (collectFlag != "")
			{
				resultList.Add($"Collect {label} Addresses: {collectFlag}");
			}

			string calculationString = labelNode.stringForPath("./Calculation/Calculation/Text");
			if (calculationString != "")
			{
				resultList.Add($"{parentNodeName} {label} Calculation: {calculationString}");
			}
			return resultList;
		}

		/// <summary>
		/// The character set and formatting lines are always written. Group-by fields and exported
		/// fields are listed under their own headings only when present, each as an indented
		/// table::field.
		/// </summary>
		private static List<string> FormatParameterString_Export(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string characterSet = paramNode.stringForPath("./Export/Options/@name");
			resultList.Add($"Character Set: {characterSet}");
			string exportFormatted = paramNode.stringForPath("./Export/Options/@Formatting");
			resultList.Add($"Export Formatted: {exportFormatted}");

			var groupNodes = paramNode.nodeArrayForPath("./Export/Order[@type=\"Group\"]");
			if (groupNodes.Count > 0)
			{
				resultList.Add($"Groups:");
				groupNodes.ForEach(group =>
				{
					var fields = group.nodeArrayForPath($"./Group/FieldReference");
					fields.ForEach(field =>
					{
						string fieldName = field.stringForPath("./@name");
						string tableName = field.stringForPath("./TableOccurrenceReference/@name");

						resultList.Add($"{kLINE_INDENT}{tableName}::{fieldName}");
					});
				});
			}

			var fieldNodes = paramNode.nodeArrayForPath("./Export/Order[@type=\"Field\"]");
			if (fieldNodes.Count > 0)
			{
				resultList.Add($"Fields:");
				fieldNodes.ForEach(export =>
				{
					var fields = export.nodeArrayForPath($"./Field/FieldReference");
					fields.ForEach(field =>
					{
						string fieldName = field.stringForPath("./@name");
						string tableName = field.stringForPath("./TableOccurrenceReference/@name");

						resultList.Add($"{kLINE_INDENT}{tableName}::{fieldName}");
					});
				});
			}
			return resultList;
		}

		/// <summary>
		/// Formats table::field with its repetition. A value of 1 is left out, and any other
		/// non-empty value is bracketed. With no value, the repetition calculation text is
		/// bracketed instead, e.g. calculation i gives "T::F[i]".
		/// </summary>
		private static string FormatParameterString_FieldReference(XmlNode paramNode, bool hasSingleParameter)
		{
			string targetFieldName = paramNode.stringForPath("./FieldReference/@name");
			string targetTableName = paramNode.stringForPath("./FieldReference/TableOccurrenceReference/@name");
			string repetitionValue = paramNode.stringForPath("./FieldReference/repetition/@value");
			string repetitionText = paramNode.stringForPath("./FieldReference/repetition/Calculation/Calculation/Text");

			string fieldReferenceString = $"{targetTableName}::{targetFieldName}";
			string resultString;
			string label = LabelPart("Field Reference", hasSingleParameter);
			if (repetitionValue == "1")
			{
				resultString = $"{label}{fieldReferenceString}";
			}
			else if (repetitionValue != "")
			{
				resultString = $"{label}{fieldReferenceString}[{repetitionValue}]";
			}
			else
			{
				resultString = $"{label}{fieldReferenceString}[{repetitionText}]";
			}
			return resultString;
		}

		/// <summary>
		/// Writes one header line per find request, numbered from 1 in document order and showing
		/// the request's action. An indented "table::field: criteria" line follows for each find
		/// element under it.
		/// </summary>
		private static List<string> FormatParameterString_FindRequest(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			var findRequestNodes = paramNode.nodeArrayForPath("./FindRequestSet/FindRequest");
			int reqID = 0;

			List<string> requestStrings = new List<string>();
			findRequestNodes.ForEach(req =>
			{
				requestStrings.Add($"Find Request {++reqID}: {req.stringForPath("./@action")}");

				var findNodes = req.nodeArrayForPath("find");
				findNodes.ForEach(find =>
				{
					string findCriteria = find.attributeStringForName("criteria");
					string findFieldName = find.stringForPath("./FieldReference/@name");
					string findTableName = find.stringForPath("./FieldReference/TableOccurrenceReference/@name");
					requestStrings.Add($"{kLINE_INDENT}{findTableName}::{findFieldName}: {findCriteria}");
				});
			});

			resultList.AddRange(requestStrings);
			return resultList;
		}

		/// <summary>
		/// Always writes the same sequence of import settings, whether or not each attribute is
		/// present, then lists mapped fields under a heading when any Map nodes exist.
		/// </summary>
		private static List<string> FormatParameterString_Import(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();

			string targetTableName = paramNode.stringForPath("./ImportField/Target/TableOccurrenceReference/@name");
			resultList.Add($"Target Table Occurrence: {targetTableName}");
			string action = paramNode.stringForPath("./ImportField/action/@name");
			resultList.Add($"Action: {action}");
			string isPredefined = paramNode.stringForPath("./ImportField/@isPredefined");
			resultList.Add($"Predefined: {isPredefined}");
			string addAsNew = paramNode.stringForPath("./ImportField/@addasnew");
			resultList.Add($"Add as New: {addAsNew}");
			string delimiter = paramNode.stringForPath("./ImportField/@delimiter");
			resultList.Add($"Delimiter: {delimiter}");
			string characterSet = paramNode.stringForPath("./ImportField/CharacterSet/@name");
			resultList.Add($"Character Set: {characterSet}");
			string fieldNameRow = paramNode.stringForPath("./ImportField/@fieldNameRow");
			resultList.Add($"Field Name Row: {fieldNameRow}");

			string copyAsIs = paramNode.stringForPath("./ImportField/Options/@copyContainersAsIs");
			resultList.Add($"Copy Container As-Is: {copyAsIs}");
			string matchNames = paramNode.stringForPath("./ImportField/Options/@matchFieldNames");
			resultList.Add($"Match Field Names: {matchNames}");
			string doAutoEntry = paramNode.stringForPath("./ImportField/Options/@doAutoEntry");
			resultList.Add($"Do Auto-Entry: {doAutoEntry}");
			string splitRepetitions = paramNode.stringForPath("./ImportField/Options/@splitRepetitions");
			resultList.Add($"Split Repetitions: {splitRepetitions}");

			var fieldMapNodes = paramNode.nodeArrayForPath("./ImportField/Field/Map");
			if (fieldMapNodes.Count > 0)
			{
				resultList.Add($"Mapped Fields:");
				fieldMapNodes.ForEach(map =>
				{
					string newValue = map.stringForPath("./@New");
					string fieldName = map.stringForPath("./@name");
					string fieldNameOptions = map.stringForPath("./@Options");
					string targetFieldName = map.stringForPath("./FieldReference/@name");
					string mappedFieldTableName = map.stringForPath("./FieldReference/TableOccurrenceReference/@name");
					// Only an Options value of "2" leaves auto-entry unmarked; every other value,
					// including an empty one, appends the disabled note.
					string noAutoEntry = (fieldNameOptions == "2") ? "" : " (Auto-Entry Disabled)";
					resultList.Add($"{kLINE_INDENT}{fieldName}{mappedFieldTableName}::{targetFieldName}{noAutoEntry}");
				});
			}

			return resultList;
		}

		/// <summary>
		/// Picks the layout target from the LayoutReferenceContainer children by their value
		/// attribute. It checks 0, 1, 5, 3 and 4 in that order and returns the first that is
		/// present; if none match, an UNANTICIPATED line is returned. hasSingleParameter is not
		/// read, so the label is always shown.
		/// </summary>
		private static string FormatParameterString_LayoutReferenceContainer(XmlNode paramNode, bool hasSingleParameter)
		{
			// The value 0 container is tested only for existence, while the others count as
			// present when their text is non-empty.
			XmlNode originalLayoutNode = paramNode.nodeFirstForPath("./LayoutReferenceContainer[@value=\"0\"]");
			string layoutSpecifiedByXXX = paramNode.stringForPath("./LayoutReferenceContainer[@value=\"1\"]/Label");
			string layoutSpecifiedByName = paramNode.stringForPath("./LayoutReferenceContainer[@value=\"5\"]/LayoutReference/@name");
			string layoutSpecifiedByNameCalc = paramNode.stringForPath("./LayoutReferenceContainer[@value=\"3\"]/Calculation/Calculation/Text");
			string layoutSpecifiedByNumCalc = paramNode.stringForPath("./LayoutReferenceContainer[@value=\"4\"]/Calculation/Calculation/Text");

			if (paramNode == null)
			{
				return null;
			}

			if (originalLayoutNode != null)
			{
				return $"Target: original layout";
			}
			else if (layoutSpecifiedByXXX != "")
			{
				return $"Target: {layoutSpecifiedByXXX}";
			}
			else if (layoutSpecifiedByName != "")
			{
				return $"Target Layout: {layoutSpecifiedByName}";
			}
			else if (layoutSpecifiedByNameCalc != "")
			{
				return $"Target Layout Name: {layoutSpecifiedByNameCalc}";
			}
			else if (layoutSpecifiedByNumCalc != "")
			{
				return $"Target Layout Number: {layoutSpecifiedByNumCalc}";
			}
			return $"Target Layout: [UNANTICIPATED VALUE]";
		}

		/// <summary>
		/// A List with no child elements is shown as its name alone. Otherwise the list name picks
		/// the layout: By name shows its calculation and From list its script name. The capture
		/// device names go to the options formatter, Video Camera adds nothing, and any other name
		/// shows the base table reference.
		/// </summary>
		private static List<string> FormatParameterString_List(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string listName = paramNode.stringForPath("./List/@name");

			var optionParametersNodes = paramNode.nodeArrayForPath("./List/*");
			if (optionParametersNodes.Count == 0)
			{
				resultList.Add(listName ?? "");
				return resultList;
			}

			switch (listName)
			{
				case "Video Camera":
					break;

				case "By name":
					// The list name passes through ToTitleCase before the colon.
					resultList.Add($"{listName.ToTitleCase()}: {paramNode.stringForPath("./List/Calculation/Calculation/Text")}");
					break;

				case "From list":
					resultList.Add($"{listName.ToTitleCase()}: {paramNode.stringForPath("./List/ScriptReference/@name")}");
					break;

				case "Barcode":
				case "Camera":
				case "Microphone":
				case "Signature":
					resultList.AddRange(FormatParameterString_List_Options_Parameters(paramNode, hasSingleParameter));
					break;

				default:
					resultList.Add($"From List: {paramNode.stringForPath("./List/BaseTableReference/@name")}");
					break;
			}
			return resultList;
		}

		/// <summary>
		/// Renders each option Parameter by its type attribute; types not listed are skipped with
		/// no output. Duration and Start show the Boolean type attribute, followed by ": calc" when
		/// a calculation exists. The type case lists each supported format as an indented line
		/// under a heading.
		/// </summary>
		private static List<string> FormatParameterString_List_Options_Parameters(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			var optionNodeList = paramNode.nodeArrayForPath("./List/Options/Parameter");
			optionNodeList.ForEach(optionNode =>
			{
				string paramType = optionNode.attributeStringForName("type");
				if (paramType != null)
				{
					switch (paramType)
					{
						case "Title":
						case "Prompt":
						case "Message":
							resultList.Add($"{paramType}: {optionNode.stringForPath("./Calculation/Calculation/Text")}");
							break;

						case "Camera":
						case "Resolution":
						case "Presentation":
							resultList.Add($"{paramType}: {optionNode.stringForPath("./List/@name")}");
							break;

						case "Duration":
						case "Start":
							string paramValueString = optionNode.stringForPath("./Boolean/@value");
							string whoStartedFlag = optionNode.stringForPath("./Boolean/@type");
							string nameOnlyFlag = optionNode.stringForPath("./Calculation/Calculation/Text");
							resultList.Add($"{paramType}: {whoStartedFlag}{((nameOnlyFlag != "") ? $": {nameOnlyFlag}" : "")}");
							break;

						case "FieldReference":
							resultList.Add($"Target Field: {optionNode.stringForPath("./FieldReference/TableOccurrenceReference/@name")}::{optionNode.stringForPath("./FieldReference/@name")}");
							break;

						case "type":
							var supportedList = optionNode.nodeArrayForPath("./List/name").ConvertAll(name => $"{kLINE_INDENT}{name.stringForPath(".")}");
							resultList.Add("Supported Formats:");
							resultList.AddRange(supportedList);
							break;

						default:
							break;
					}
				}
			});

			return resultList;
		}

		/// <summary>
		/// Shows the object name calculation, with its repetition appended in brackets unless the
		/// repetition is empty or 1.
		/// </summary>
		private static string FormatParameterString_Object(XmlNode paramNode, bool hasSingleParameter)
		{
			string objectName = paramNode.stringForPath("./Name/Calculation/Calculation/Text");
			string repetition = paramNode.stringForPath("./repetition/Calculation/Calculation/Text");

			string repString = (repetition == "" || repetition == "1") ? "" : $"[{repetition}]";
			return $"{LabelPart("Object", hasSingleParameter)}{objectName}{repString}";
		}

		/// <summary>
		/// Uses the parameter node's own text as the operation value.
		/// </summary>
		private static string FormatParameterString_Operation(XmlNode paramNode, bool hasSingleParameter)
		{
			string operationValue = paramNode.stringForPath(".");

			return $"{LabelPart("Operation", hasSingleParameter)}{operationValue}";
		}

		/// <summary>
		/// Walks every Options child and renders it by its type attribute; unlisted or null types
		/// produce nothing. An Options element with an empty type is read for a Save element and
		/// for nested Parameter calculations. Records being browsed expands into a fixed set of
		/// page, security and view lines.
		/// </summary>
		private static List<string> FormatParameterString_Options(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			var optionNodeList = paramNode.nodeArrayForPath("./Options");

			optionNodeList.ForEach(optionNode =>
			{
				string optionType = optionNode.attributeStringForName("type");
				if (optionType != null)
				{
					switch (optionType)
					{
						case "Text":
						case "Duration (seconds)":
						case "Calculation":
							resultList.Add($"{optionType}: {optionNode.stringForPath($"./Calculation/Calculation/Text")}");
							break;

						case "Indefinitely":
							resultList.Add(optionType ?? "");
							break;

						case "Title":
							string customTitleFlag = optionNode.stringForPath($"./{optionType}/@name");
							// A title name of "default" is shown as that word; otherwise the Title
							// element's text is shown.
							if (customTitleFlag == "default")
							{
								resultList.Add($"Custom Dialog Title: {customTitleFlag}");
							}
							else
							{
								resultList.Add($"Custom Dialog Title: {optionNode.stringForPath($"./{optionType}")}");
							}
							break;

						case "Storage":
						case "Display":
						case "Compress":
							string listName = optionNode.stringForPath($"./{optionType}/@name");
							resultList.Add($"{optionType}: {listName}");
							break;

						case "Filters":
							var filterList = optionNode.nodeArrayForPath("./Filters/Filter").ConvertAll(filterNode =>
							{
								string filterExtension = filterNode.attributeStringForName("extension");
								string filterLabel = filterNode.stringForPath("./Calculation/Text");
								return $"File Filter: {filterExtension}     Label: {filterLabel}";
							});
							resultList.AddRange(filterList);
							break;

						case "Records being browsed":
							var topFirstNodes = optionNode.nodeArrayForPath("./Document/Parameter");
							resultList.AddRange(DumpCalculationParameters(topFirstNodes));

							var atRecordIndexNodes = optionNode.nodeArrayForPath("./Pages/Parameter");
							resultList.AddRange(DumpCalculationParameters(atRecordIndexNodes));

							resultList.Add($"Include All: {optionNode.stringForPath("./Pages/Include/@All")}");

							var includeParamsNodes = optionNode.nodeArrayForPath("./Pages/Include/Parameter");
							resultList.AddRange(DumpCalculationParameters(includeParamsNodes));

							resultList.Add($"Open: {optionNode.stringForPath("./Security/Open/@value")}");

							var securityOpenNodes = optionNode.nodeArrayForPath("./Security/Open/Parameter");
							resultList.AddRange(DumpCalculationParameters(securityOpenNodes));

							resultList.Add($"Control: {optionNode.stringForPath("./Security/Control/@value")}");

							var securityControlNodes = optionNode.nodeArrayForPath("./Security/Control/Parameter");
							resultList.AddRange(DumpCalculationParameters(securityControlNodes));

							resultList.Add($"Allow Print: {optionNode.stringForPath("./Security/Print/@name")}");
							resultList.Add($"Allow Edit: {optionNode.stringForPath("./Security/Edit/@name")}");
							resultList.Add($"Enable Copying: {optionNode.stringForPath("./Security/EnableCopying/@value")}");
							resultList.Add($"Allow Screen Reader: {optionNode.stringForPath("./Security/AllowScreenReader/@value")}");
							resultList.Add($"Show: {optionNode.stringForPath("./View/show/@name")}");
							resultList.Add($"Layout: {optionNode.stringForPath("./View/Layout/@name")}");
							resultList.Add($"Magnification: {optionNode.stringForPath("./View/Magnification/@name")}");
							break;

						case "":
							var saveNode = optionNode.nodeFirstForPath("./Save");
							if (saveNode != null)
							{
								resultList.Add($"Save: {saveNode.attributeStringForName("type")}");
								resultList.Add($"Use Field Names: {saveNode.attributeStringForName("useFieldNames")}");
							}

							var parameterList = optionNode.nodeArrayForPath("./Parameter");
							resultList.AddRange(DumpCalculationParameters(parameterList));
							break;
					}
				}
			});
			return resultList;
		}

		/// <summary>
		/// Formats each node as "type: calculation", keeping the order; an empty input list gives
		/// an empty list.
		/// </summary>
		private static List<string> DumpCalculationParameters(List<XmlNode> nodes)
		{
			return nodes.ConvertAll(node =>
			{
				return FormatParameterString_Options_Parameter(node);
			});
		}

		private static string FormatParameterString_Options_Parameter(XmlNode paramNode)
		{
			string type = paramNode.attributeStringForName("type");
			string calculation = paramNode.stringForPath("./Calculation/Calculation/Text");
			string result = $"{type}: {calculation}";
			return result;
		}

		/// <summary>
		/// Always four lines, for orientation, width, height and scale, each showing whatever the
		/// attribute lookup returns.
		/// </summary>
		private static List<string> FormatParameterString_PageSetup(XmlNode paramNode, bool hasSingleParameter)
		{
			string pageSetupOrientation = paramNode.stringForPath("./PageSetup/Orientation/@name");
			string pageSetupSizeWidth = paramNode.stringForPath("./PageSetup/size/@width");
			string pageSetupSizeHeight = paramNode.stringForPath("./PageSetup/size/@height");
			string pageSetupScale = paramNode.stringForPath("./PageSetup/scale/@value");

			return new List<string>()
			{
				$"Orientation: {pageSetupOrientation}",
				$"Width: {pageSetupSizeWidth}",
				$"Height: {pageSetupSizeHeight}",
				$"Scale: {pageSetupScale}"
			};
		}

		/// <summary>
		/// Nested Parameter calculations are each shown as "Parameter: text". Calculations directly
		/// under this node are numbered from 1 in document order, e.g. "Parameter 1: a" then
		/// "Parameter 2: b", because ConvertAll visits them in sequence.
		/// </summary>
		private static List<string> FormatParameterString_Parameter(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			var parameterNodes = paramNode.nodeArrayForPath($"./Parameter/Calculation/Calculation/Text");
			if (parameterNodes.Count > 0)
			{
				var parameterList = parameterNodes.ConvertAll(node =>
				{
					string innerText = node.InnerText;
					return $"Parameter: {innerText}";
				});

				resultList.AddRange(parameterList);
			}

			var calculationNodes = paramNode.nodeArrayForPath("./Calculation/Calculation/Text");
			if (calculationNodes.Count > 0)
			{
				int idx = 1;
				var calculationList = calculationNodes.ConvertAll(node =>
				{
					string innerText = node.InnerText;
					return $"Parameter {idx++}: {innerText}";
				});
				resultList.AddRange(calculationList);
			}

			return resultList;
		}

		/// <summary>
		/// Pages shows "All" when the All attribute is "True" and a single page when From equals To
		/// and is non-empty. Otherwise it shows a range such as "Pages: 2 to 5".
		/// </summary>
		private static List<string> FormatParameterString_Print(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string printerName = paramNode.stringForPath("./Print/@name");
			resultList.Add($"Print: {printerName}");
			string toFile = paramNode.stringForPath("./Print/@toFile");
			resultList.Add($"To File: {toFile}");

			string pagesAll = paramNode.stringForPath("./Print/Pages/@All");
			string fromPage = paramNode.stringForPath("./Print/Pages/@From");
			string toPage = paramNode.stringForPath("./Print/Pages/@To");
			if (pagesAll == "True")
			{
				resultList.Add($"Pages: All");
			}
			else if ((fromPage == toPage) && (fromPage != ""))
			{
				resultList.Add($"Page: {fromPage}");
			}
			else
			{
				resultList.Add($"Pages: {fromPage} to {toPage}");
			}

			string copies = paramNode.stringForPath("./Print/Copies/@value");
			resultList.Add($"Copies: {copies}");
			return resultList;
		}

		private static string FormatParameterString_PrivilegeSetReference(XmlNode paramNode, bool hasSingleParameter)
		{
			string privilegeSetName = paramNode.stringForPath("./PrivilegeSetReference/@name");

			return $"{LabelPart("Privilege Set", hasSingleParameter)}{privilegeSetName}";
		}

		/// <summary>
		/// The direction name is always shown as Target. The calculation, dialog and
		/// exit-after-last lines are added only when present.
		/// </summary>
		private static List<string> FormatParameterString_Records(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string directionName = paramNode.stringForPath("./List/@name");
			string exitAfterLast = paramNode.stringForPath("./List/Boolean[@type=\"Exit after last\"]/@value");
			string withDialog = paramNode.stringForPath("./List/Boolean[@type=\"With dialog\"]/@value");
			string calculatonText = paramNode.stringForPath("./List/Calculation/Calculation/Text");

			resultList.Add($"Target: {directionName}");
			if (calculatonText != "")
			{
				resultList.Add($"Calculation: {calculatonText}");
			}
			if (withDialog != "")
			{
				resultList.Add($"With Dialog: {withDialog}");
			}
			if (exitAfterLast != "")
			{
				resultList.Add($"Exit After Last: {exitAfterLast}");
			}
			return resultList;
		}

		/// <summary>
		/// The table occurrence and layout target lines come first. Every attribute on Options is
		/// then listed, with its name passed through SplitCamelCase and ToTitleCase, followed by
		/// the window reference lines.
		/// </summary>
		private static List<string> FormatParameterString_Related(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string tableOccurrenceName = paramNode.stringForPath("./TableOccurrenceReference/@name");
			resultList.Add($"Table Occurrence: {tableOccurrenceName}");

			resultList.Add(FormatParameterString_LayoutReferenceContainer(paramNode, false));

			var optionNodes = paramNode.nodeArrayForPath("./Options/@*");
			if (optionNodes.Count > 0)
			{
				resultList.Add("Options:");
				var optionStrings = optionNodes.ConvertAll(node => $"{kLINE_INDENT}{node.LocalName.SplitCamelCase().ToTitleCase()}: {node.InnerText}");
				resultList.AddRange(optionStrings);
			}

			var windowReferenceNode = paramNode.nodeFirstForPath("./WindowReference");
			// The first WindowReference child is handed directly to the node formatter.
			resultList.AddRange(FormatParameterString_WindowReferenceNode(windowReferenceNode));
			return resultList;
		}

		private static string FormatParameterString_Restore(XmlNode paramNode, bool hasSingleParameter)
		{
			string restoreValue = paramNode.stringForPath("./Restore/@value");

			return $"{LabelPart("Restore", hasSingleParameter)}{restoreValue}";
		}

		/// <summary>
		/// Shows the script name, with the parameter calculation from the script reference's
		/// repetition element appended as "; Parameter: ..." when non-empty.
		/// </summary>
		private static string FormatParameterString_ScriptReference(XmlNode paramNode, bool hasSingleParameter)
		{
			string targetScriptName = paramNode.stringForPath("./ScriptReference/@name");
			string parameterCalcText = paramNode.stringForPath("./ScriptReference/repetition/Calculation/Calculation/Text");
			string resultString = $"{LabelPart("Script", hasSingleParameter)}{targetScriptName}";
			if (parameterCalcText != "")
			{
				resultString = $"{resultString}; Parameter: {parameterCalcText}";
			}
			return resultString;
		}

		/// <summary>
		/// Joins the start and end calculations with THRU, e.g. "Select: 1 THRU 5".
		/// </summary>
		private static string FormatParameterString_Select(XmlNode paramNode, bool hasSingleParameter)
		{
			string startCalc = paramNode.stringForPath("./Start/Calculation/Calculation/Text");
			string endCalc = paramNode.stringForPath("./End/Calculation/Calculation/Text");

			return $"{LabelPart("Select", hasSingleParameter)}{startCalc} THRU {endCalc}";
		}

		/// <summary>
		/// Reached for parameters whose type attribute is empty. The target and the three event
		/// lines are always written, with class and ID showing the readable string followed by the
		/// raw attribute in parentheses. A source line depends on the Source type, and three option
		/// flags close the list.
		/// </summary>
		private static List<string> FormatParameterString_SendEvent(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string targetValue = paramNode.stringForPath("./Target/@value");
			resultList.Add($"Event Target: {targetValue}");

			string sendEventName = paramNode.stringForPath("./Send/@name");
			string sendEventClassString = paramNode.stringForPath("./Send/@classString");
			string sendEventIDString = paramNode.stringForPath("./Send/@idString");
			string sendEventClass = paramNode.stringForPath("./Send/@class");
			string sendEventID = paramNode.stringForPath("./Send/@id");
			resultList.Add($"Sent Event: {sendEventName}");
			resultList.Add($"Sent Class: {sendEventClassString} ({sendEventClass})");
			resultList.Add($"Sent ID: {sendEventIDString} ({sendEventID})");

			string sourceType = paramNode.stringForPath("./Source/@type");
			if (sourceType != null)
			{
				switch (sourceType)
				{
					case "Document":
						var documentList = getUniversalPathListPaths(paramNode.nodeFirstForPath("./Source/Document"), "Event Source Document ");
						resultList.AddRange(documentList);
						break;

					case "Calculation":
						string calculation = paramNode.stringForPath("./Source/Calculation/Calculation/Text");
						resultList.Add($"Event Source Calculation: {calculation}");
						break;

					case "Text":
						string text = paramNode.stringForPath("./Source/Text");
						resultList.Add($"Event Source Text: {text}");
						break;
				}
			}

			string foregroundFlag = paramNode.stringForPath("./Options/@Foreground");
			string waitFlag = paramNode.stringForPath("./Options/@Wait");
			string copyFlag = paramNode.stringForPath("./Options/@Copy");
			resultList.Add($"Event Option Foreground: {foregroundFlag}");
			resultList.Add($"Event Option Wait: {waitFlag}");
			resultList.Add($"Event Option Copy: {copyFlag}");
			return resultList;
		}

		/// <summary>
		/// Writes the maintain flag first, then one indented "table::field(type)" line per sort
		/// entry. Doubly indented lines follow each entry for a value list, a reorder summary field
		/// and a sort language when those child nodes exist.
		/// </summary>
		private static List<string> FormatParameterString_SortSpecification(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			string maintainSortOrder = paramNode.stringForPath("./SortSpecification/@maintain");
			resultList.Add($"Maintain Sort Order: {maintainSortOrder}");

			var sortByNodes = paramNode.nodeArrayForPath("./SortSpecification/SortList/Sort");
			if (sortByNodes.Count > 0)
			{
				resultList.Add($"Sort Order:");
				sortByNodes.ForEach(map =>
				{
					string ascendingValue = map.stringForPath("./@type");
					string fieldName = map.stringForPath("./PrimaryField/FieldReference/@name");
					string tableName = map.stringForPath("./PrimaryField/FieldReference/TableOccurrenceReference/@name");
					string fieldString = $"{kLINE_INDENT}{tableName}::{fieldName}({ascendingValue})";
					resultList.Add(fieldString);

					var valueListNode = map.nodeFirstForPath("./ValueListReference");
					var summaryFieldWithinNode = map.nodeFirstForPath("./SummaryField");
					var languageNode = map.nodeFirstForPath("./LanguageReference");

					if (valueListNode != null)
					{
						string valueListName = valueListNode.stringForPath("./@name");
						resultList.Add($"{kLINE_INDENT}{kLINE_INDENT}Using Value List: {valueListName}");
					}

					if (summaryFieldWithinNode != null)
					{
						string summaryFieldName = summaryFieldWithinNode.stringForPath("./FieldReference/@name");
						string summaryTableName = summaryFieldWithinNode.stringForPath("./FieldReference/TableOccurrenceReference/@name");
						string reorderString = $"{kLINE_INDENT}{kLINE_INDENT}Reorder Using: {summaryTableName}::{summaryFieldName}";
						resultList.Add(reorderString);
					}

					if (languageNode != null)
					{
						string languageForSort = languageNode.stringForPath("./@name");
						resultList.Add($"{kLINE_INDENT}{kLINE_INDENT}Language for Sort: {languageForSort}");
					}
				});
			}
			return resultList;
		}

		/// <summary>
		/// Picks the source display by the Source type attribute. URL, LayoutObject and
		/// FieldReference are handled, and anything else returns an ERROR line naming the type.
		/// Repetitions that are empty or 1 are left out.
		/// </summary>
		private static string FormatParameterString_Source(XmlNode paramNode, bool hasSingleParameter)
		{
			string paramSourceType = paramNode.stringForPath("./Source/@type");
			if (paramSourceType != null)
			{
				switch (paramSourceType)
				{
					case "URL":
						string urlValue = paramNode.stringForPath("./Source/Calculation/Calculation/Text");
						return $"{paramSourceType}: {urlValue}";

					case "LayoutObject":
						string objectName = paramNode.stringForPath("./Source/Name/Calculation/Calculation/Text");
						string objectRepetition = paramNode.stringForPath("./Source/repetition/Calculation/Calculation/Text");
						string objectRepString = (objectRepetition == "" || objectRepetition == "1") ? "" : $"[{objectRepetition}]";
						return $"Layout Object: {objectName}{objectRepString}";

					case "FieldReference":
						string fieldTable = paramNode.stringForPath("./Source/FieldReference/TableOccurrenceReference/@name");
						string fieldName = paramNode.stringForPath("./Source/FieldReference/@name");
						string fieldRepetition = paramNode.stringForPath("./Source/FieldReference/repetition/Calculation/Calculation/Text");
						string fieldRepString = (fieldRepetition == "" || fieldRepetition == "1") ? "" : $"[{fieldRepetition}]";
						return $"Field: {fieldTable}::{fieldName}{fieldRepString}";
				}
			}
			return $"ERROR: UNABLE TO DETERMINE DISPLAY: SOURCE: {paramSourceType}";
		}

		/// <summary>
		/// A DSN attribute of "False" gives a single undesignated line. Any other value, including
		/// a missing one, lists the DSN name, username and password. The index attribute marks the
		/// query as constant (0) or calculated (1).
		/// </summary>
		private static List<string> FormatParameterString_SQL(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();

			string useDSN = paramNode.stringForPath("./SQL/@DSN");
			if (useDSN == "False")
			{
				resultList.Add($"DSN: [undesignated]");
			}
			else
			{
				string dsnName = paramNode.stringForPath("./SQL/DSN/@name");
				string dsnUsername = paramNode.stringForPath("./SQL/DSN/@UserName");
				string dsnPassword = paramNode.stringForPath("./SQL/DSN/@Password");
				resultList.Add($"DSN Name: {dsnName}");
				resultList.Add($"DSN Username: {dsnUsername}");
				resultList.Add($"DSN Password: {dsnPassword}");
			}

			string queryType = paramNode.stringForPath("./SQL/@index");
			string sqlText = paramNode.stringForPath("./SQL/Calculation/Text");
			if (queryType == "0")
			{
				resultList.Add($"Query (Constant): {sqlText}");
			}
			else if (queryType == "1")
			{
				resultList.Add($"Query (Calculated): {sqlText}");
			}
			else
			{
				resultList.Add($"Query (TYPE UNANTICIPATED): {sqlText}");
			}
			return resultList;
		}

		/// <summary>
		/// A Variable child takes precedence over a FieldReference, and the field form uses the
		/// same repetition rules as FormatParameterString_FieldReference. With neither child an
		/// Exception is thrown, and it propagates out of StepNodeToString.
		/// </summary>
		private static string FormatParameterString_Target(XmlNode paramNode, bool hasSingleParameter)
		{
			XmlNode variableNode = paramNode.nodeFirstForPath("./Variable");
			string resultString;

			XmlNode fieldReferenceNode = paramNode.nodeFirstForPath("./FieldReference");
			if (variableNode != null)
			{
				string variableName = paramNode.stringForPath("./Variable/@value");
				string repetitionText = paramNode.stringForPath("./Variable/repetition/Calculation/Calculation/Text");
				resultString = $"{LabelPart("Target Variable", hasSingleParameter)}{variableName}";
				if (repetitionText != "")
				{
					resultString = $"{resultString}[{repetitionText}]";
				}
			}
			else if (fieldReferenceNode != null)
			{
				string targetFieldName = paramNode.stringForPath("./FieldReference/@name");
				string targetTableName = paramNode.stringForPath("./FieldReference/TableOccurrenceReference/@name");
				string repetitionValue = paramNode.stringForPath("./FieldReference/repetition/@value");
				string repetitionText = paramNode.stringForPath("./FieldReference/repetition/Calculation/Calculation/Text");

				string fieldReferenceString = $"{targetTableName}::{targetFieldName}";
				string label = LabelPart("Target Field", hasSingleParameter);
				if (repetitionValue == "1")
				{
					resultString = $"{label}{fieldReferenceString}";
				}
				else if (repetitionValue != "")
				{
					resultString = $"{label}{fieldReferenceString}[{repetitionValue}]";
				}
				else
				{
					resultString = $"{label}{fieldReferenceString}[{repetitionText}]";
				}
			}
			else
			{
				throw new Exception("Unanticipated Target type");
			}

			return resultString;
		}

		private static string FormatParameterString_Text(XmlNode paramNode, bool hasSingleParameter)
		{
			string textValue = paramNode.stringForPath("./Text/@value");

			return $"{LabelPart("Text", hasSingleParameter)}{textValue}";
		}

		/// <summary>
		/// Builds one string rather than a list. Paths are joined by a newline and two tabs, or
		/// shown as "[undefined]" when there are none. Every UniversalPathList attribute except
		/// membercount follows, then any Excel export settings, each on a tab-indented line.
		/// </summary>
		private static string FormatParameterString_UniversalPathList(XmlNode paramNode, bool hasSingleParameter)
		{
			List<XmlNode> pathNodeArray = paramNode.nodeArrayForPath($"./UniversalPathList/ObjectList/Location");
			string pathArrayString =
				pathNodeArray
						.ConvertAll(obj => obj.stringForPath("."))
						.joinWithSeparator("\n\t\t");

			string outputString = $"Paths: {((pathArrayString == "") ? "[undefined]" : pathArrayString)}";
			List<XmlNode> pathPropertyNodes = paramNode.nodeArrayForPath($"./UniversalPathList/@*");
			if (pathPropertyNodes.Count != 0)
			{
				List<string> propertyStringList = new List<string>();
				pathPropertyNodes.ForEach(propNode =>
				{
					string propName = propNode.Name;
					if (propName != "membercount")
					{
						string propMemberCount = propNode.Value;
						// Each attribute name is passed through SplitCamelCase and ToTitleCase for
						// display, paired with its value.
						string propString = $"{propName.SplitCamelCase().ToTitleCase()}: {propMemberCount}";
						propertyStringList.Add(propString);
					}
				});

				string propertyString =	propertyStringList.joinWithSeparator("\n\t");
				if (propertyString != "")
				{
					outputString = $"{outputString}\n\t{propertyString}";
				}
			}

			var excelNode = paramNode.nodeFirstForPath($"./UniversalPathList/Excel");
			if (excelNode != null)
			{
				List<string> excelStringList = new List<string>();
				string excelFileName = excelNode.attributeStringForName("name");
				excelStringList.Add($"Excel export: {excelFileName}");

				var excelOptionsList = excelNode.nodeArrayForPath($"./Parameter");
				excelOptionsList.ForEach(pNode =>
				{
					string excelOptionType = pNode.attributeStringForName("type");
					string excelOptionValue = pNode.stringForPath("./Calculation/Calculation/Text");
					string excelString = $"{excelOptionType}: {excelOptionValue}";
					excelStringList.Add(excelString);
				});

				string excelString2 = excelStringList.joinWithSeparator("\n\t");
				if (excelString2 != "")
				{
					outputString = $"{outputString}\n\t{excelString2}";
				}
			}
			return outputString;
		}

		/// <summary>
		/// An empty URL calculation is shown as "[undefined]", and the autoEncode attribute is
		/// always appended after a semicolon.
		/// </summary>
		private static string FormatParameterString_URL(XmlNode paramNode, bool hasSingleParameter)
		{
			string isEncoded = paramNode.stringForPath("./URL/@autoEncode");
			string urlValue = paramNode.stringForPath("./URL/Calculation/Calculation/Text");
			if (urlValue == "")
			{
				urlValue = "[undefined]";
			}

			return $"{LabelPart("URL", hasSingleParameter)}{urlValue}; AutoEncode: {isEncoded}";
		}

		/// <summary>
		/// Shows the name, then the repetition calculation in brackets when present, then " =
		/// value" when a value calculation exists, e.g. "Variable: $x[2] = 5".
		/// </summary>
		private static string FormatParameterString_Variable(XmlNode paramNode, bool hasSingleParameter)
		{
			string resultString;
			string variableName = paramNode.stringForPath("./Name/@value");
			string variableRepetition = paramNode.stringForPath("./repetition/Calculation/Calculation/Text");
			string variableValue = paramNode.stringForPath("./value/Calculation/Calculation/Text");

			resultString = $"{LabelPart("Variable", hasSingleParameter)}{variableName}";
			if (variableRepetition != "")
			{
				resultString = $"{resultString}[{variableRepetition}]";
			}
			if (variableValue != "")
			{
				resultString = $"{resultString} = {variableValue}";
			}
			return resultString;
		}

		private static string FormatParameterString_Voice(XmlNode paramNode, bool hasSingleParameter)
		{
			string voiceType = paramNode.stringForPath("./Voice/@value");

			return $"{LabelPart("Voice Code", hasSingleParameter)}{voiceType}";
		}

		/// <summary>
		/// Applies the node formatter to the first WindowReference child of a parameter.
		/// </summary>
		private static List<string> FormatParameterString_WindowReference(XmlNode paramNode, bool hasSingleParameter)
		{
			List<string> resultList = new List<string>();
			XmlNode topNode = paramNode.nodeFirstForPath("./WindowReference");
			resultList.AddRange(FormatParameterString_WindowReferenceNode(topNode));
			return resultList;
		}

		private static List<string> FormatParameterString_WindowReferenceNode(XmlNode topNode)
		{
			List<string> resultList = new List<string>();

			resultList.Add("Window:");
			var selectParameterListNode = topNode.nodeFirstForPath("./Select");
			if (selectParameterListNode != null)
			{
				string selectKeyword = selectParameterListNode.attributeStringForName("type");
				if (selectKeyword == "current")
				{
					resultList.Add($"{kLINE_INDENT}Select: {selectKeyword.ToTitleCase()}");
				}
				else
				{
					string referenceKind = ((selectParameterListNode.stringForPath("./Name/@current") == "True") ? " (Current File)" : " (All Files)");
					resultList.Add($"{kLINE_INDENT}Select{referenceKind}: {selectParameterListNode.stringForPath("./Name/Calculation/Calculation/Text")}");
				}
			}

			var parameterStyleListNode = topNode.nodeFirstForPath("./Style");
			if (parameterStyleListNode != null)
			{
				string styleValue = parameterStyleListNode.stringForPath("./@name");
				resultList.Add($"{kLINE_INDENT}Style: {styleValue}");
			}

			var windowNameListNode = topNode.nodeFirstForPath("./Name");
			if (windowNameListNode != null)
			{
				string nameCalculationString = windowNameListNode.stringForPath("./Calculation/Calculation/Text");
				if (nameCalculationString != "")
				{
					resultList.Add($"{kLINE_INDENT}Window Name: {nameCalculationString}");
				}
			}

			var renameNode = topNode.nodeFirstForPath("./Rename");
			if (renameNode != null)
			{
				string renameString = renameNode.stringForPath("./Calculation/Calculation/Text");
				resultList.Add($"{kLINE_INDENT}Rename To: {renameString}");
			}

			resultList.Add(FormatParameterString_LayoutReferenceContainer(topNode, false));

			var boundsNodeArray = topNode.nodeArrayForPath($"./Bounds/*");
			if (boundsNodeArray.Count > 0)
			{
				// Bounds are listed only when at least one bound has calculation text. The counter
				// is incremented inside ConvertAll, which runs right away, so it is final before
				// the check below.
				int boundsCalcCount = 0;
				var boundsList = boundsNodeArray.ConvertAll(node =>
				{
					string calcString = node.stringForPath("./Calculation/Calculation/Text");
					if (calcString != "")
					{
						boundsCalcCount++;
					}
					return $"{kLINE_INDENT}{node.LocalName.SplitCamelCase().ToTitleCase()}: {calcString}";
				});

				if (boundsCalcCount > 0)
				{
					resultList.Add("Bounds:");
					resultList.AddRange(boundsList);
				}
			}

			// Each Options child is listed by its element name, passed through SplitCamelCase and
			// ToTitleCase, together with its inner text.
			var optionNodes = topNode.nodeArrayForPath("./Options/*");
			if (optionNodes.Count > 0)
			{
				resultList.Add("Options:");
				var optionStrings = optionNodes.ConvertAll(node => $"{kLINE_INDENT}{node.LocalName.SplitCamelCase().ToTitleCase()}: {node.InnerText}");
				resultList.AddRange(optionStrings);
			}
			return resultList;
		}
	}
}
