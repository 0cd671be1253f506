/*
 * Turns the table occurrences, relationships and notes stored for one side of a comparison into
 * drawable graph data. BuildGraphDataAsync loads each category through databaseStorage and parses
 * every record's XML in concurrent tasks. It tags each item as added, deleted, moved or unchanged
 * by checking whether it has a connected element and whether its rectangle changed. Nodes are
 * indexed by a composite key so relationships can resolve their two ends to node P_IDs, and a
 * canvas size covering every node and note is computed last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;

namespace FMComparison_Core
{
    public class FMC_GraphAnnotator
    {
        /// <summary>
        /// Must be assigned before BuildGraphDataAsync runs, as it is the only source of records.
        /// </summary>
        public FMC_DatabaseStorage databaseStorage;

        public FMC_GraphAnnotator()
        {
        }

        /// <summary>
        /// oldNew selects which side's records are loaded; the returned width and height are the
        /// furthest right and bottom edges over nodes and notes.
        /// </summary>
        public async Task<(List<FMC_GraphTO> nodes, List<FMC_GraphLink> links, List<FMC_GraphNote> notes, int totalWidth, int totalHeight)> BuildGraphDataAsync(string oldNew)
        {
            List<FMC_FileElement> tos = await databaseStorage.GetAllRecordsByCategoryAndOldNew("TableOccurrence", oldNew);
            List<FMC_FileElement> toNotes = await databaseStorage.GetAllRecordsByCategoryAndOldNew("TableOccurrenceNote", oldNew);
            List<FMC_FileElement> relationships = await databaseStorage.GetAllRecordsByCategoryAndOldNew("Relationship", oldNew);

            List<FMC_GraphTO> graphNodes = new List<FMC_GraphTO>();
            // Each table occurrence is parsed and classified in its own task; its rectangle comes
            // from CoordRect, with width = right - left and height = bottom - top, e.g. left 40
            // and right 160 give width 120.
            await Task.WhenAll(tos.ConvertAll(async (to) =>
            {
                XmlDocument toXML = await FMC_XMLManipulation.XMLParse(to.EntireXML);
                string name = toXML.stringForPath("/*/@name");
                string id = toXML.stringForPath("/*/@id");
                string uuid = toXML.stringForPath("/*/UUID");
                string fmp_id = to.P_ID;
                string linkedP_ID = to.ConnectedElement?.P_ID;
                int x = Convert.ToInt32(toXML.stringForPath("/*/CoordRect/@left"));
                int y = Convert.ToInt32(toXML.stringForPath("/*/CoordRect/@top"));
                int right = Convert.ToInt32(toXML.stringForPath("/*/CoordRect/@right"));
                int bottom = Convert.ToInt32(toXML.stringForPath("/*/CoordRect/@bottom"));

                FMC_GraphDisplayType displayType;
                // With no counterpart, an element on the OLD side is shown as deleted and one on
                // the other side as added; with a counterpart, any change in the four rectangle
                // edges counts as a move, and otherwise it is drawn as unchanged.
                if (linkedP_ID == null)
                {
                    if (to.OldNew == "OLD")
                    {
                        displayType = FMC_GraphDisplayType.Delete;
                    }
                    else
                    {
                        displayType = FMC_GraphDisplayType.Add;
                    }
                }
                else
                {
                    XmlDocument lastToXML = await FMC_XMLManipulation.XMLParse(to.ConnectedElement.EntireXML);
                    int lastX = Convert.ToInt32(lastToXML.stringForPath("/*/CoordRect/@left"));
                    int lastY = Convert.ToInt32(lastToXML.stringForPath("/*/CoordRect/@top"));
                    int lastRight = Convert.ToInt32(lastToXML.stringForPath("/*/CoordRect/@right"));
                    int lastBottom = Convert.ToInt32(lastToXML.stringForPath("/*/CoordRect/@bottom"));

                    if (x != lastX || y != lastY || right != lastRight || bottom != lastBottom)
                    {
                        displayType = FMC_GraphDisplayType.Move;
                    }
                    else
                    {
                        displayType = FMC_GraphDisplayType.Normal;
                    }
                }

                int red = Convert.ToInt32(toXML.stringForPath("/*/Color/@red"));
                int green = Convert.ToInt32(toXML.stringForPath("/*/Color/@green"));
                int blue = Convert.ToInt32(toXML.stringForPath("/*/Color/@blue"));
                double alpha = Convert.ToDouble(toXML.stringForPath("/*/Color/@alpha"));
                // Each RGB channel is multiplied by 1.5 and alpha is kept as is, so red 100, green
                // 60, blue 20 and alpha 1 become "rgb(150, 90, 30, 1)".
                double factor = 1.5;
                string hexColor = String.Format("rgb({0}, {1}, {2}, {3})", red * factor, green * factor, blue * factor, alpha);
                FMC_GraphTO node = new FMC_GraphTO(fmp_id, uuid, name, id, x, y, right - x, bottom - y, hexColor, linkedP_ID, displayType);
                graphNodes.Add(node);
            }));
            Dictionary<string, FMC_GraphTO> graphNodesDictionary = new Dictionary<string, FMC_GraphTO>();
            graphNodes.ForEach((node) =>
            {
                // The key joins UUID, FMPID and Name with "|"; relationship lookups build the same
                // shape from each reference's UUID, id and name, so both formats must stay in
                // step. A later node with the same key replaces an earlier one.
                graphNodesDictionary[node.UUID + "|" + node.FMPID + "|" + node.Name] = node;
            });

            List<FMC_GraphLink> linkNodes = new List<FMC_GraphLink>();
            await Task.WhenAll(relationships.ConvertAll(async (relationship) =>
            {
                XmlDocument relationshipXML = await FMC_XMLManipulation.XMLParse(relationship.EntireXML);
                string uuid = relationshipXML.stringForPath("/*/UUID");
                string fmp_id = relationship.P_ID;
                string linkedP_ID = relationship.ConnectedElement?.P_ID;

                FMC_GraphDisplayType displayType;
                // Links have no geometry of their own, so they are only added, deleted or
                // unchanged, never moved.
                if (linkedP_ID == null)
                {
                    if (relationship.OldNew == "OLD")
                    {
                        displayType = FMC_GraphDisplayType.Delete;
                    }
                    else
                    {
                        displayType = FMC_GraphDisplayType.Add;
                    }
                }
                else
                {
                    displayType = FMC_GraphDisplayType.Normal;
                }



                string leftUUID = relationshipXML.stringForPath("/*/LeftTable/TableOccurrenceReference/@UUID");
                string leftID = relationshipXML.stringForPath("/*/LeftTable/TableOccurrenceReference/@id");
                string leftName = relationshipXML.stringForPath("/*/LeftTable/TableOccurrenceReference/@name");
                string rightUUID = relationshipXML.stringForPath("/*/RightTable/TableOccurrenceReference/@UUID");
                string rightID = relationshipXML.stringForPath("/*/RightTable/TableOccurrenceReference/@id");
                string rightName = relationshipXML.stringForPath("/*/RightTable/TableOccurrenceReference/@name");
                bool good = true;
                // An end counts as missing only when its UUID is empty and its id is -1; such a
                // relationship is logged and left out of the link list.
                if (leftUUID == "" && leftID == "-1")
                {
                    FMC_Log.WriteLine("Relationship " + uuid + " has no left TO.");
                    good = false;
                }
                if (rightUUID == "" && rightID == "-1")
                {
                    FMC_Log.WriteLine("Relationship " + uuid + " has no right TO.");
                    good = false;
                }

                if (good == true)
                {
                    // Each end is resolved to the P_ID of the matching table-occurrence node, and
                    // the link stores that P_ID rather than the XML reference.
                    String leftFMP_ID = graphNodesDictionary[leftUUID + "|" + leftID + "|" + leftName]?.P_ID;
                    String rightFMP_ID = graphNodesDictionary[rightUUID + "|" + rightID + "|" + rightName]?.P_ID;

                    FMC_GraphLink link = new FMC_GraphLink(fmp_id, leftFMP_ID, rightFMP_ID, linkedP_ID, displayType);
                    linkNodes.Add(link);
                }
            }));

            List<FMC_GraphNote> noteNodes = new List<FMC_GraphNote>();
            // Notes follow the same classification as table occurrences but read their rectangle
            // from Bounds and their text from StyledText/Data; the CSS argument is passed as an
            // empty string.
            List<Task> noteProcessingTasks = toNotes.ConvertAll(async (toNote) =>
            {
                XmlDocument toNoteXML = await FMC_XMLManipulation.XMLParse(toNote.EntireXML);
                string fmp_id = toNote.P_ID;
                string linkedP_ID = toNote.ConnectedElement?.P_ID;
                int x = Convert.ToInt32(toNoteXML.stringForPath("/*/Bounds/@left"));
                int y = Convert.ToInt32(toNoteXML.stringForPath("/*/Bounds/@top"));
                int right = Convert.ToInt32(toNoteXML.stringForPath("/*/Bounds/@right"));
                int bottom = Convert.ToInt32(toNoteXML.stringForPath("/*/Bounds/@bottom"));

                FMC_GraphDisplayType displayType;
                if (linkedP_ID == null)
                {
                    if (toNote.OldNew == "OLD")
                    {
                        displayType = FMC_GraphDisplayType.Delete;
                    }
                    else
                    {
                        displayType = FMC_GraphDisplayType.Add;
                    }
                }
                else
                {
                    XmlDocument lastToNoteXML = await FMC_XMLManipulation.XMLParse(toNote.ConnectedElement.EntireXML);
                    int lastX = Convert.ToInt32(lastToNoteXML.stringForPath("/*/Bounds/@left"));
                    int lastY = Convert.ToInt32(lastToNoteXML.stringForPath("/*/Bounds/@top"));
                    int lastRight = Convert.ToInt32(lastToNoteXML.stringForPath("/*/Bounds/@right"));
                    int lastBottom = Convert.ToInt32(lastToNoteXML.stringForPath("/*/Bounds/@bottom"));

                    if (x != lastX || y != lastY || right != lastRight || bottom != lastBottom)
                    {
                        displayType = FMC_GraphDisplayType.Move;
                    }
                    else
                    {
                        displayType = FMC_GraphDisplayType.Normal;
                    }
                }

                string css = toNoteXML.stringForPath("/*/LocalCSS");

                FMC_GraphNote node = new FMC_GraphNote(fmp_id,
                                                    toNoteXML.stringForPath("/*/Text/StyledText/Data"),
                                                    x,
                                                    y,
                                                    right - x,
                                                    bottom - y,
                                                    "",
                                                    linkedP_ID,
                                                    displayType);
                noteNodes.Add(node);
            });
            // Awaited before the size calculation so every note is in noteNodes when the maxima
            // are taken.
            await Task.WhenAll(noteProcessingTasks);

            // An empty list contributes 200 to each dimension; nodes reaching x 150 with no notes
            // give width 200, while nodes reaching 800 give 800.
            int nodesWidth = (graphNodes.Count > 0) ? graphNodes.Max(node => node.X + node.Width) : 200;
            int nodesHeight = (graphNodes.Count > 0) ? graphNodes.Max(node => node.Y + node.Height) : 200;
            int notesRight = (noteNodes.Count > 0) ? noteNodes.Max(node => node.X + node.Width) : 200;
            int notesBottom = (noteNodes.Count > 0) ? noteNodes.Max(node => node.Y + node.Height) : 200;

            int finalWidth = nodesWidth > notesRight ? nodesWidth : notesRight;
            int finalHeight = nodesHeight > notesBottom ? nodesHeight : notesBottom;
            return (graphNodes, linkNodes, noteNodes, finalWidth, finalHeight);
        }
    }
}
