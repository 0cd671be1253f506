using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace FMComparison_Core
{
    public partial class FMC_RecordDeltaAnnotator
    {
        #region LayoutObjectParser Methods

        #region Client API

        //-- Entry method called by API for analyzing Layout Objects
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_COMMON(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            // Six query sections run in a fixed order between the START and END log lines; the END
            // line is written only after every query call has returned.
            FMC_Log.WriteLine("ChangeElementsForLayoutObject_COMMON - START");
            var returnChangeElements = new List<FMC_ChangeElement>();

            // element is used only for its Category_Display, which names this first section; the
            // internal id attribute and the UUID come ahead of every other row.
            var commonChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text, null),
                 } );
            returnChangeElements.AddRange(commonChangeElements);

            // Type and Object Name come from root attributes, Tab Order from a child element, and
            // Local CSS is passed with the CSS display type.
            commonChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Common Properties", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Type", "/*/@type", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Object Name", "/*/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Tab Order", "/*/TabOrder/Location", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Options", "/*/Options", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Local CSS", "/*/LocalCSS", FMC_ChangeDisplayType.CSS, null),
                 } );
            returnChangeElements.AddRange(commonChangeElements);

            // Each edge is queried as its own Number row rather than as one rectangle.
            commonChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Bounds", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Top", "/*/Bounds/@top", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Left", "/*/Bounds/@left", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Bottom", "/*/Bounds/@bottom", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Right", "/*/Bounds/@right", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(commonChangeElements);

            // The hide condition's find-mode flag and its calculation are compared as separate
            // rows.
            commonChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Hide Condition", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Apply in Find Mode", "/*/Conditions/Hide/@findMode", FMC_ChangeDisplayType.Boolean, null),
                 new FMC_ChangePropertyQuery("Condition Calculation", "/*/Conditions/Hide/Calculation/Text", FMC_ChangeDisplayType.Calculation, null),
                 } );
            returnChangeElements.AddRange(commonChangeElements);

            commonChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Tooltip", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Tooltip Calculation", "/*/Tooltip/Text", FMC_ChangeDisplayType.Calculation, null),
                 } );
            returnChangeElements.AddRange(commonChangeElements);

            // The accessibility label is shown as a Number, while title and description are
            // compared as calculations.
            commonChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Accessibility", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Label Layout Object ID", "/*/Accessibility/Label", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Title", "/*/Accessibility/Title/Text", FMC_ChangeDisplayType.Calculation, null),
                 new FMC_ChangePropertyQuery("Description", "/*/Accessibility/Description/Text", FMC_ChangeDisplayType.Calculation, null),
                 } );
            returnChangeElements.AddRange(commonChangeElements);

            FMC_Log.WriteLine("ChangeElementsForLayoutObject_COMMON - END");
            return returnChangeElements;
        }

        /// <summary>
        /// Returns an empty list unless either version has ExtendedAttributes; otherwise it emits a
        /// Data Formatting subcategory, then Numeric, negative-number, Date, Time and Graphic
        /// sections in that order. element is not read here.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_COMMON_ExtendedAttributes(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            FMC_Log.WriteLine("ChangeElementsForLayoutObject_COMMON - START");
            var returnChangeElements = new List<FMC_ChangeElement>();

            //-- Extended Attributes => Data Formatting
            if (IsPathPresentInEitherNode(oldXML, newXML, "/*/ExtendedAttributes"))
            {
                // The subcategory row is added only inside the check, so an object with no
                // extended attributes in either version gets no Data Formatting heading.
                returnChangeElements.Add(SubcategoryWithTitle("Data Formatting"));
                var changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Numeric", new List<FMC_ChangePropertyQuery>() {
                     new FMC_ChangePropertyQuery("Options", "/*/ExtendedAttributes/Formatting/Numeric/Options", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Decimal Digits", "/*/ExtendedAttributes/Formatting/Numeric/DecimalDigits", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Character Style", "/*/ExtendedAttributes/Formatting/Numeric/Style/CharacterStyle", FMC_ChangeDisplayType.Number, null),
                     } );
                returnChangeElements.AddRange(changeElements);
                // A plain title row, not a query section, heads the negative-number rows; the next
                // call passes an empty section title, so its rows follow this row with no section
                // title of their own.
                returnChangeElements.Add(TitleRowWithTitle("Negative Formatting"));
                // Red, green, blue and alpha of the negative colour are four separate Number rows,
                // so a colour change can yield from one to four rows.
                changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", new List<FMC_ChangePropertyQuery>() {
                     new FMC_ChangePropertyQuery("Style", "/*/ExtendedAttributes/Formatting/Numeric/Style", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Red", "/*/ExtendedAttributes/Formatting/Numeric/Color/@red", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Green", "/*/ExtendedAttributes/Formatting/Numeric/Color/@green", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Blue", "/*/ExtendedAttributes/Formatting/Numeric/Color/@blue", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Alpha", "/*/ExtendedAttributes/Formatting/Numeric/Color/@alpha", FMC_ChangeDisplayType.Number, null),
                     } );
                returnChangeElements.AddRange(changeElements);
                changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Date", new List<FMC_ChangePropertyQuery>() {
                     new FMC_ChangePropertyQuery("Options", "/*/ExtendedAttributes/Formatting/Date/Options", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Character Style", "/*/ExtendedAttributes/Formatting/Date/Style/CharacterStyle", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Month", "/*/ExtendedAttributes/Formatting/Date/Style/Month", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Day", "/*/ExtendedAttributes/Formatting/Date/Style/Day", FMC_ChangeDisplayType.Number, null),
                     } );
                returnChangeElements.AddRange(changeElements);
                changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Time", new List<FMC_ChangePropertyQuery>() {
                     new FMC_ChangePropertyQuery("Options", "/*/ExtendedAttributes/Formatting/Time/Options", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Character Style", "/*/ExtendedAttributes/Formatting/Time/Style/CharacterStyle", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Hour", "/*/ExtendedAttributes/Formatting/Time/Style/Hour", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Minute/Second", "/*/ExtendedAttributes/Formatting/Time/Style/MinuteSecond", FMC_ChangeDisplayType.Number, null),
                     } );
                returnChangeElements.AddRange(changeElements);
                changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Graphic", new List<FMC_ChangePropertyQuery>() {
                     new FMC_ChangePropertyQuery("Options", "/*/ExtendedAttributes/Formatting/Graphic/Options", FMC_ChangeDisplayType.Number, null),
                     } );
                returnChangeElements.AddRange(changeElements);
            }

            return returnChangeElements;
        }

        /// <summary>
        /// Returns an empty list unless either version has Conditions/Formatting; element is not
        /// read. Only XmlOld and XmlNew of each diff pair are used here, not the pair's change
        /// type.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_COMMON_ConditionalFormatting(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            FMC_Log.WriteLine("ChangeElementsForLayoutObject_COMMON_ConditionalFormatting - START");
            var returnChangeElements = new List<FMC_ChangeElement>();

            //-- Extended Attributes => Conditional Formatting
            if (IsPathPresentInEitherNode(oldXML, newXML, "/*/Conditions/Formatting"))
            {
                //-- (1) - Create the diff object for current vs. edited Conditional Formatting
                var cfConditionOldXmlList = FMC_Extensions.nodeArrayForPath(oldXML, "/*/Conditions/Formatting/Condition");
                // Condition nodes are gathered from each version separately; the two lists may
                // differ in length, and the diff below decides which old node pairs with which new
                // one.
                var cfConditionModXmlList = FMC_Extensions.nodeArrayForPath(newXML, "/*/Conditions/Formatting/Condition");
                // Pairs come back in walk order; each holds an old node, a new node, or both, and
                // its position sets the rule number shown below.
                var cfDiffPairs = GetConditionalFormattingDiff(cfConditionOldXmlList, cfConditionModXmlList);

                returnChangeElements.Add(SubcategoryWithTitle("Conditional Formatting"));

                FMC_Log.WriteLine($"   -- cfDiffPairs = {cfDiffPairs.Count}");
                cfDiffPairs.Each((FMC_ConditionalFormattingDiffObject cfPair, int index) =>
                {
                    //-- (2) - Get a list of change elements for each Conditional Formatting object
                    //         Make sure to create the necessary field names for the display of these change operations
                    var changeElementsPerCf = new List<FMC_ChangeElement>();
                    var oldXmlNode = cfPair.XmlOld;
                    var newXmlNode = cfPair.XmlNew;
                    // Paths start with ./ because the context is the Condition node itself, not
                    // the document root; the title adds one to the index from Each, so an index of
                    // 0 becomes Rule 1.
                    changeElementsPerCf = ChangeElementsForFileElement_Queries(elemID, oldXmlNode, newXmlNode, $"Conditional Formatting: Rule {(index + 1).ToString()}", new List<FMC_ChangePropertyQuery>() {
                     new FMC_ChangePropertyQuery("Type", "./@type", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Options", "./Options", FMC_ChangeDisplayType.Number, null),
                     new FMC_ChangePropertyQuery("Calculation", "./Calculation/Text", FMC_ChangeDisplayType.Calculation, null),
                     new FMC_ChangePropertyQuery("CSS", "./LocalCSS", FMC_ChangeDisplayType.CSS, null),
                    } );

                    //-- Let's do a sanity check here for the scenario where a Conditional Format object has been added in one version, but not the other
                    //   in which case, we want to make it a full "Change" type
                    changeElementsPerCf.ForEach(delegate (FMC_ChangeElement item)
                    {
                        // The check uses the whole layout objects, not the pair's nodes. It
                        // applies only when the object exists in both versions, so a rule found on
                        // one side only is reported as a Change of that object.
                        if (oldXML != null && newXML != null)
                        {
                            if (item.RowTypeEnumerated == FMC_ChangeRowType.Added)
                            {
                                // An Added row holds its value in OrigValue; the value is moved to
                                // ModValue and OrigValue is cleared, so it lands on the new side
                                // of a Change row.
                                item.ModValue = item.OrigValue;
                                item.OrigValue = null;
                                item.RowTypeEnumerated = FMC_ChangeRowType.Change;
                            }
                            else if (item.RowTypeEnumerated == FMC_ChangeRowType.Deleted)
                            {
                                // A Deleted row keeps OrigValue as it is; only its row type
                                // changes.
                                item.RowTypeEnumerated = FMC_ChangeRowType.Change;
                            }
                        }
                    });

                    returnChangeElements.AddRange(changeElementsPerCf);
                });
            }
            FMC_Log.WriteLine("ChangeElementsForLayoutObject_COMMON_ConditionalFormatting - END");
            return returnChangeElements;
        }

        /// <summary>
        /// Aligns old and new Condition nodes into an ordered list of pairs, each tagged Add,
        /// Delete, Edit or NoChange and numbered from 1. Comparison uses normalized strings, but
        /// the pairs hold the original nodes passed in.
        /// </summary>
        List<FMC_ConditionalFormattingDiffObject> GetConditionalFormattingDiff(List<XmlNode> origXmlList, List<XmlNode> modXmlList)
        {
            var returnDiffPairs = new List<FMC_ConditionalFormattingDiffObject>();

            //-- (1) - Pre-process the XML by cleaning nodes and attributes to strip away anything special so the diff can be accurate
            //--       We need to cache these items prior to running the diff algorithm, since we lose all the reference IDs that point to the cached processed XML
            var origXmlStringList = new List<string>();
            var modXmlStringList = new List<string>();
            // Each string list is built in the same order as its node list, so index i of a string
            // list and index i of its node list describe the same Condition; the walk below
            // depends on that.
            origXmlList.ForEach(delegate (XmlNode xml)
            {
                //-- Since XmlNodes don't appear to be cloneable, we'll clone via string
                //   on all XML items passed in
                var tmpXml = FMC_XMLManipulation.XMLParseSync(xml.OuterXml);

                // The Range elements under the root, every ChunkList at any depth, and the root id
                // attribute are stripped from a reparsed copy, so conditions that differ only in
                // those parts compare as equal strings.
                FMC_XMLManipulation.RemoveNodesByPath(tmpXml, "/*/Range");
                FMC_XMLManipulation.RemoveNodesByPath(tmpXml, "//ChunkList");
                FMC_XMLManipulation.RemoveAttributeFromNodesByPath(tmpXml, "/*", "id");

                origXmlStringList.Add(tmpXml.OuterXml);
            });
            modXmlList.ForEach(delegate (XmlNode xml)
            {
                //-- Since XmlNodes don't appear to be cloneable, we'll clone via string
                //   on all XML items passed in
                var tmpXml = FMC_XMLManipulation.XMLParseSync(xml.OuterXml);

                // Uses the same normalization as the old side; if the two sides were stripped
                // differently, matching conditions would compare as different strings.
                FMC_XMLManipulation.RemoveNodesByPath(tmpXml, "/*/Range");
                FMC_XMLManipulation.RemoveNodesByPath(tmpXml, "//ChunkList");
                FMC_XMLManipulation.RemoveAttributeFromNodesByPath(tmpXml, "/*", "id");
                
                modXmlStringList.Add(tmpXml.OuterXml);
            });

            FMC_Log.WriteLine($"   -- origXmlList = {origXmlList.Count}");
            FMC_Log.WriteLine($"   -- modXmlList = {modXmlList.Count}");
            FMC_Log.WriteLine($"   -- origXmlStringList = {origXmlStringList.Count}");
            FMC_Log.WriteLine($"   -- modXmlStringList = {modXmlStringList.Count}");

            //-- (2) - Run the diff algorithm
            var dy = new DiffyTables();
            // The diff runs on the normalized strings; each step carries a type and an index, and
            // only Deletion and Insertion steps are used below.
            var diffSteps = dy.diff(origXmlStringList, modXmlStringList);


            //-- (3) - We need to know which items have changed.
            //         Using a hash set to avoid doing any looping
            var deletionIDs = new HashSet<int>();
            var insertionIDs = new HashSet<int>();
            diffSteps.ForEach(delegate (DiffStepString change)
            {
                // Deletion indexes are treated as positions in the old list and Insertion indexes
                // as positions in the new list; any other step type is ignored, which leaves that
                // position unflagged.
                switch (change.type)
                {
                    case AlignmentDiffChangeType.Deletion:
                        deletionIDs.Add(change.idx);
                        break;
            
                    case AlignmentDiffChangeType.Insertion:
                        insertionIDs.Add(change.idx);
                        break;
                }
            });
            
            //-- (4) - All items that do not get modified will just be added as pairs to the returned array
            //         We can use this information to pair up any items that need to be pair by vertical index
            int origIDX = 0;
            // Two cursors walk the lists independently, and every branch below advances at least
            // one of them, so the loop ends after at most origCount + modCount iterations.
            int modIDX = 0;
            int origCount = origXmlStringList.Count;
            int modCount = modXmlStringList.Count;
            // pairIndex numbers pairs from 1 and rises by one for each pair, whatever its type.
            int pairIndex = 1;
            while (origIDX < origCount || modIDX < modCount)
            {
                //-- Any remaining elements are index-by-index pairs with empty XML on the opposing side showing as deleted/added
                XmlNode origXml = null;
                XmlNode modXml = null;

                if (origIDX < origCount)
                {
                    origXml = origXmlList[origIDX];
                }
                if (modIDX < modCount)
                {
                    modXml = modXmlList[modIDX];
                }

                //-- We want to cover all scenarios where an item has been added in the "new" version or the "old" version
                if (origXml == null && modXml != null)
                {
                    returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, null, modXml, OrganizationChangeType.Add));
                    pairIndex++;
                    modIDX++;
                    continue;
                }
                else if (origXml != null && modXml == null)
                {
                    returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, origXml, null, OrganizationChangeType.Delete));
                    pairIndex++;
                    origIDX++;
                    continue;
                }

                //-- Let's evaluate for the delete/insert scenario
                if (deletionIDs.Contains(origIDX) && insertionIDs.Contains(modIDX))
                {
                    if (origIDX == modIDX)
                    {
                        //-- Let's create the pair
                        returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, origXml, modXml, OrganizationChangeType.Edit));
                        pairIndex++;

                        //-- Let's move ahead one on both sides
                        origIDX++;
                        modIDX++;

                        continue;
                    }
                    else
                    {
                        //-- Determine number of remaining items in each array
                        //   We're going to try to trim the smaller dataset first to end back up at the same index within the for loop
                        var origIDXRemaining = origCount - origIDX;
                        var modIDXRemaining = modCount - modIDX;

                        // At unequal positions, the side with more items left gives up one
                        // unpaired item, and a tie goes to the old side. For example, origIDX 1 of
                        // 4 (3 left) against modIDX 2 of 3 (1 left): 3 >= 1, so the old item
                        // becomes a Delete and origIDX moves to 2, matching modIDX.
                        if (origIDXRemaining >= modIDXRemaining)
                        {
                            //-- Remove the origXml elements
                            returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, origXml, null, OrganizationChangeType.Delete));
                            pairIndex++;
                            origIDX++;
                        }
                        else
                        {
                            //-- Remove the modifiedXml items
                            returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, null, modXml, OrganizationChangeType.Add));
                            pairIndex++;
                            modIDX++;
                        }
                    }

                    // Reached after either branch of the unequal case; the next iteration
                    // re-evaluates from the cursor that moved.
                    continue;
                }

                //-- Evaluate for a single deletion in OrigXml or a single insertion in ModXml
                if (deletionIDs.Contains(origIDX))
                {
                    // Only the old item is flagged, so it is emitted alone and the new cursor
                    // stays put for the next comparison.
                    returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, origXml, null, OrganizationChangeType.Delete));
                    pairIndex++;
                    origIDX++;
                    continue;
                }
                if (insertionIDs.Contains(modIDX))
                {
                    // Likewise, a flagged new item is emitted alone while the old cursor waits.
                    returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, null, modXml, OrganizationChangeType.Add));
                    pairIndex++;
                    modIDX++;
                    continue;
                }

                //-- Default behavior = no change
                OrganizationChangeType type = OrganizationChangeType.NoChange;

                //-- Let's create the pair
                returnDiffPairs.Add(new FMC_ConditionalFormattingDiffObject(pairIndex, origXml, modXml, type));
                // Neither item was flagged, so the two are paired as the same rule and both
                // cursors advance together.
                pairIndex++;

                //-- Let's move ahead one on both sides
                origIDX++;
                modIDX++;
            }

            // Pairs are returned in walk order, and the caller derives rule numbers from that
            // order.
            return returnDiffPairs;
        }

        #endregion
        #endregion
    }
}
