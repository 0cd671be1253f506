/*
 * Builds the comparison rows for several kinds of changed file elements (scripts, script and
 * layout folders, markers and separators, layouts, layout parts and privilege sets) by running
 * lists of labelled XPath queries against the old and new XML of each element. Each
 * ChangeElementsForFileElement_* method picks its queries, groups them under section titles
 * through ChangeElementsForFileElement_Queries, and appends the resulting rows to element.Changes
 * in display order. The script method works differently: it parses the XML itself, lists
 * breakpoint lines, and hands the steps to FMC_ScriptDeltaAnnotator for a step-by-step diff stored
 * in element.ScriptChanges. The layout method also fetches layout object changes from
 * databaseStorage and turns them into summary counts and a drill-down button. Every method except
 * the script one appends to element.Changes, so that list must already exist when they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace FMComparison_Core
{
    public partial class FMC_RecordDeltaAnnotator
    {
        /// <summary>
        /// Produces the breakpoint summary and the step-level diff for a script, writing both onto
        /// the element; elemID is not used here.
        /// </summary>
        public async Task ChangeElementsForFileElement_ScriptReference(FMC_FileElement element, string elemID)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();
            (XmlNode oldXML, XmlNode newXML) = await ParseXMLForQuerying(element);
            // The XPath filter keeps steps whose Options value is at least 1048576, which is 2 to
            // the 20th, the smallest number that can have bit 20 set; the lambdas below then test
            // that bit exactly.
            List<XmlNode> oldBreakPoints = oldXML.nodeArrayForPath("/Script/ObjectList/Step[Options>=1048576]");
            List<XmlNode> newBreakPoints = newXML.nodeArrayForPath("/Script/ObjectList/Step[Options>=1048576]");
            // A step passes only if its Options text parses as an int and isBitSet reports bit 20
            // for it; text that fails to parse leaves options at 0 and the step is dropped instead
            // of throwing.
            List<XmlNode> oldBreakPointActive = oldBreakPoints.FindAll(node =>
            {
                int options = 0;
                if (int.TryParse(node.stringForPath("./Options"), out options)
                    && isBitSet(options, 20))
                { return true; }
                return false;
            }
            );
            // Same bit-20 test as above, applied to the new version so the two lists can be
            // compared like for like.
            List<XmlNode> newBreakPointActive = newBreakPoints.FindAll(node =>
            {
                int options = 0;
                if (int.TryParse(node.stringForPath("./Options"), out options)
                    && isBitSet(options, 20))
                { return true; }
                return false;
            }
            );

            // Turns each zero-based index attribute into a one-based line number, so a step with
            // index="4" is listed as "5"; int.Parse throws if the attribute is not an integer.
            List<string> origBreakLineNumbers = oldBreakPointActive.ConvertAll(node => $"{int.Parse(node.stringForPath("./@index")) + 1}");
            List<string> modBreakLineNumbers = newBreakPointActive.ConvertAll(node => $"{int.Parse(node.stringForPath("./@index")) + 1}");

            // Both lists are joined into one string per side, for example "3, 7" against "3, 9",
            // and compared as a single Text property row titled Breakpoint Lines.
            newChangeElements.AddRange(BuildFinalChangeElements("Breakpoint Lines", origBreakLineNumbers.joinWithSeparator(", "), modBreakLineNumbers.joinWithSeparator(", "), FMC_ChangeDisplayType.Text, oldXML, newXML));

            FMC_ScriptDeltaAnnotator scriptDiffer = new FMC_ScriptDeltaAnnotator();
            // The step lists are read only after the breakpoint row has been built, but both steps
            // work from the same parsed old and new nodes.
            List<XmlNode> oldStepNodeList = await scriptDiffer.ScriptNodeToStepNodeList(oldXML);
            List<XmlNode> newStepNodeList = await scriptDiffer.ScriptNodeToStepNodeList(newXML);

            // This assignment replaces any rows already on element.Changes, so for scripts the
            // breakpoint row is the whole property list.
            element.Changes = newChangeElements;
            element.ScriptChanges = scriptDiffer.DiffScriptUsingDiffyTables(oldStepNodeList, newStepNodeList);

            // An empty diff gets a single message row so the step section never shows up blank; a
            // null result skips this step.
            if (element.ScriptChanges != null && element.ScriptChanges.Count == 0)
            {
                element.ScriptChanges.Add(new FMC_ScriptChangeRow(0, "No Script Steps", "No Script Steps", ScriptChangeType.NoChange, ScriptStyle.Normal, ScriptStyle.Normal, ScriptRowType.Message, 0, 0));
            }
            // The Script Steps category row is prepended after the diff and the placeholder, so it
            // always sits first above the step rows.
            element.ScriptChanges = element.ScriptChanges.Prepend(new FMC_ScriptChangeRow(0, "Script Steps", "Script Steps", ScriptChangeType.NoChange, ScriptStyle.Normal, ScriptStyle.Normal, ScriptRowType.Category, 0, 0)).ToList();
        }

        /// <summary>
        /// Adds the general identity and modification rows for a script folder, then a separate
        /// Options section; elemID is passed through to the query helper.
        /// </summary>
        public void ChangeElementsForFileElement_ScriptFolder(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            // The section title uses the element's own category display text, so the same query
            // list is labelled to suit the kind of element.
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/Script/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/Script/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),

                    new FMC_ChangePropertyQuery("Access", "/Script/@access", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Display", "/Script/Display", FMC_ChangeDisplayType.Text)
                });
            element.Changes.AddRange(newChangeElements);

            // Hidden is compared as a Boolean, while the whole Options element is also compared as
            // text, so a change in any option shows up even if it has no row of its own.
            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Options",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Hidden", "/Script/Options/@hidden", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Options Key", "/Script/Options", FMC_ChangeDisplayType.Text)
                });
            element.Changes.AddRange(newChangeElements);
        }
        /// <summary>
        /// Script markers get only identity and modification rows; unlike script folders, no name
        /// or options are queried.
        /// </summary>
        public void ChangeElementsForFileElement_ScriptMarker(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/Script/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp)
                });
            element.Changes.AddRange(newChangeElements);
        }
        public void ChangeElementsForFileElement_ScriptSeparator(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp)
                });
            element.Changes.AddRange(newChangeElements);
        }

        /// <summary>
        /// Builds the layout's property sections in a fixed order (general, Options, Base Table
        /// Occurrence, Theme, Layout Parts) and then appends a summary of layout object changes
        /// taken from stored organizer results.
        /// </summary>
        public void ChangeElementsForFileElement_Layout(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp)
                });
            element.Changes.AddRange(newChangeElements);

            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Options",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Include in Layouts Menu", "/*/Options/@hidden", FMC_ChangeDisplayType.Boolean, PP_ReverseTrueFalse),
                    new FMC_ChangePropertyQuery("Layout Width", "/*/@width", FMC_ChangeDisplayType.Number)
                });
            element.Changes.AddRange(newChangeElements);

            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Base Table Occurrence",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Table Occurrence Name", "/*/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text)
                });
            element.Changes.AddRange(newChangeElements);

            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Theme",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Theme Display Name", "/*/LayoutThemeReference/@Display", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Theme Internal Name", "/*/LayoutThemeReference/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Theme Base", "/*/LayoutThemeReference/@Base", FMC_ChangeDisplayType.Text)
                });
            element.Changes.AddRange(newChangeElements);

            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Layout Parts",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Part Count", "/*/PartsList/@membercount", FMC_ChangeDisplayType.Text)
                });
            element.Changes.AddRange(newChangeElements);

            // Layout object changes do not come from the XML passed in; they are loaded from
            // databaseStorage using the element's P_ID.
            FMC_LayoutObjectOrganizer layoutObjectOrganizer = new FMC_LayoutObjectOrganizer();
            // This method is synchronous, so it blocks on .Result; wrapping the call in Task.Run
            // makes the awaited work resume on a thread-pool thread rather than on the caller's
            // context.
            List<FMC_OrganizationChangeRow> layoutOrganizationChanges =
                Task.Run(async () =>
                {
                    return await layoutObjectOrganizer.GetLayoutObjectOrganizationChangesAsync(this.databaseStorage, element.P_ID);
                }
                ).Result;

            (int addCount, int deleteCount, int editCount) = GetCountsForChangesByCategory(layoutOrganizationChanges);

            int totalChanges = addCount + editCount + deleteCount;

            // Counts every Change-type row now on element.Changes, which covers the property rows
            // added above plus any rows the element already carried.
            int propertyChangeCount = element.Changes.FindAll(change => change.RowTypeEnumerated == FMC_ChangeRowType.Change).Count;

            // When the organizer reports no object adds, deletes, edits, moves or indent changes,
            // only a note is added; the property-change count is then not reported, even if it is
            // non-zero.
            if (totalChanges == 0)
            {
                element.Changes.Add(NoteWithTitle("No changed layout parts/objects"));
                return;
            }

            // The summary rows follow the subcategory header in a fixed order, ending with a
            // button that carries P_ID so the detailed object comparison can be opened.
            element.Changes.Add(SubcategoryWithTitle("Layout Object Changes"));
            element.Changes.Add(ReportWithTitleAndNumber("Deleted Layout Objects", deleteCount.ToString()));
            element.Changes.Add(ReportWithTitleAndNumber("Edited Layout Objects", editCount.ToString()));
            element.Changes.Add(ReportWithTitleAndNumber("Edited Layout Object Properties", propertyChangeCount.ToString()));
            element.Changes.Add(ReportWithTitleAndNumber("Added Layout Objects", addCount.ToString()));
            element.Changes.Add(ChildButtonWithTitleAndID("Compare Layout Objects", element.P_ID));
        }

        /// <summary>
        /// Determines the number of added, deleted, and edited layout objects. Combines moves, edit moves, and indent changes into edit changes.
        /// </summary>
        (int addCount, int deleteCount, int editCount) GetCountsForChangesByCategory(List<FMC_OrganizationChangeRow> changes)
        {
            int add = 0;
            int delete = 0;
            int edit = 0;
            int move = 0;
            int indent = 0;

            // An empty list returns (0, 0, 0), which makes the caller add its "No changed layout
            // parts/objects" note.
            changes.ForEach(change =>
            {
                switch (change.ChangeTypeEnumerated)
                {
                    case OrganizationChangeType.Add:
                        add += 1;
                        break;
                    case OrganizationChangeType.Delete:
                        delete += 1;
                        break;
                    case OrganizationChangeType.Moved:
                        move += 1;
                        break;
                    case OrganizationChangeType.Edit:
                        edit += 1;
                        break;
                    case OrganizationChangeType.EditMoved:
                        move += 1;
                        break;
                        // Any other change type counts only when its original and modified indent
                        // levels differ; otherwise it adds nothing.
                        default:
                        if (change.OrigIndent != change.ModIndent)
                        {
                            indent += 1;
                        }
                        break;
                }
            }
            );

            // Integer division rounds down, so a single move row adds nothing and three rows add
            // one.
            move = move / 2;

            // Only adds and deletes are kept separate; moves and indent changes are reported to
            // the caller as edits.
            return (add, delete, edit + move + indent);
        }

        public void ChangeElementsForFileElement_LayoutFolder(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
            new List<FMC_ChangePropertyQuery>()
            {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp)
            });
            element.Changes.AddRange(newChangeElements);

            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Options",
                new List<FMC_ChangePropertyQuery>()
                {
                        new FMC_ChangePropertyQuery("Hidden", "/*/Options/@hidden", FMC_ChangeDisplayType.Boolean),
                        new FMC_ChangePropertyQuery("Options Key", "/*/Options", FMC_ChangeDisplayType.Text)
                });
            element.Changes.AddRange(newChangeElements);
        }
        /// <summary>
        /// Layout separators get only identity and modification rows, the same set as layout
        /// markers.
        /// </summary>
        public void ChangeElementsForFileElement_LayoutSeparator(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
            new List<FMC_ChangePropertyQuery>()
            {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp)
            });
            element.Changes.AddRange(newChangeElements);
        }
        public void ChangeElementsForFileElement_LayoutMarker(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
            new List<FMC_ChangePropertyQuery>()
            {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp)
            });
            element.Changes.AddRange(newChangeElements);
        }
        /// <summary>
        /// Compares a layout part in two sections that share the same title, identity first and
        /// then the part's definition.
        /// </summary>
        public void ChangeElementsForFileElement_LayoutPart(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
            new List<FMC_ChangePropertyQuery>()
            {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@type", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp)
            });
            element.Changes.AddRange(newChangeElements);

            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
            new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Type", "/*/@type", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Kind", "/*/@kind", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Size", "/*/Definition/@size", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Absolute", "/*/Definition/@absolute", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Options", "/*/Definition/@Options", FMC_ChangeDisplayType.Text),

                    new FMC_ChangePropertyQuery("Local CSS", "/*/Definition/LocalCSS", FMC_ChangeDisplayType.CSS)
            });
            element.Changes.AddRange(newChangeElements);
        }

        /// <summary>
        /// Adds general and Other Privileges rows for a privilege set, then, when either side has
        /// an access element, the per-area access rows for records, scripts, layouts and value
        /// lists in that order.
        /// </summary>
        public void ChangeElementsForFileElement_PrivilegeSet(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}",
            new List<FMC_ChangePropertyQuery>()
            {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                    new FMC_ChangePropertyQuery("Description", "/*/Description", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Default?", "/*/access/@default", FMC_ChangeDisplayType.Boolean)
            });
            element.Changes.AddRange(newChangeElements);

            newChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Other Privileges",
                new List<FMC_ChangePropertyQuery>()
                {
                        new FMC_ChangePropertyQuery("Print?", "/*/access/Other/@Print", FMC_ChangeDisplayType.Boolean),
                        new FMC_ChangePropertyQuery("Export?", "/*/access/Other/@Export", FMC_ChangeDisplayType.Boolean),
                        new FMC_ChangePropertyQuery("Manage Accounts?", "/*/access/Other/@manageAccounts", FMC_ChangeDisplayType.Boolean),
                        new FMC_ChangePropertyQuery("Manage Extended Privileges?", "/*/access/Other/@manageExtPrivs", FMC_ChangeDisplayType.Boolean),
                        new FMC_ChangePropertyQuery("Allow Override?", "/*/access/Other/@allowOverride", FMC_ChangeDisplayType.Boolean),
                        new FMC_ChangePropertyQuery("Disconnect Idle?", "/*/access/Other/@disconnectIdle", FMC_ChangeDisplayType.Boolean),
                        new FMC_ChangePropertyQuery("Menu Commands", "/*/access/Other/@commands", FMC_ChangeDisplayType.Text),
                        new FMC_ChangePropertyQuery("Allow Password Modification?", "/*/access/Other/Password/@prohibitModification", FMC_ChangeDisplayType.Boolean, PP_ReverseTrueFalse),
                        new FMC_ChangePropertyQuery("Days Between Password Changes", "/*/access/Other/Password/@interval", FMC_ChangeDisplayType.Text),
                        new FMC_ChangePropertyQuery("Minimum Password Length", "/*/access/Other/Password/@Minimum", FMC_ChangeDisplayType.Text),
                });
            element.Changes.AddRange(newChangeElements);

            // Only the first access element on each side is used; either may be null when that
            // version has none.
            XmlNode oldNode = oldXML.nodeFirstForPath("/*/access");
            XmlNode newNode = newXML.nodeFirstForPath("/*/access");
            // The area helpers run when at least one side has access data, so a privilege set
            // whose access section was added or removed still gets detailed rows, with null passed
            // for the missing side.
            if (oldNode != null || newNode != null)
            {
                element.Changes.AddRange(PrivilegeSetAccess_Records(elemID, oldNode, newNode, oldXML, newXML));
                element.Changes.AddRange(PrivilegeSetAccess_Scripts(elemID, oldNode, newNode, oldXML, newXML));
                element.Changes.AddRange(PrivilegeSetAccess_Layouts(elemID, oldNode, newNode, oldXML, newXML));
                element.Changes.AddRange(PrivilegeSetAccess_ValueLists(elemID, oldNode, newNode, oldXML, newXML));

            }
        }
    }
}
