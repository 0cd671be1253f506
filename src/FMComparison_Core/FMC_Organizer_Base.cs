/*
 * Builds side-by-side rows comparing the old and new ordering of scripts, layouts, custom menu
 * sets and custom menus. Each public method loads the OLD and NEW elements from the database and
 * flattens them into ordered lists, with menus placed before their children.
 * GetScriptLayoutStructureElementListAsync then assigns indents and line numbers and diffs the two
 * lists by each element's diffText. It walks both lists, emitting Add, Delete, Edit or NoChange
 * rows, and writes each row number back onto the element wrappers. A second pass uses those
 * numbers and the elements' ConnectedElement links to relabel one-sided rows as Moved and fill
 * RowNumberMoved. A final pass blanks separator texts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    /// <summary>
    /// Wraps a file element with its display indent, its 1-based position in the flattened input
    /// list, and the text used to align it against the other side. rowNumber is filled in later
    /// with the output row the element lands on.
    /// </summary>
    public class FMC_OrganizationElementWithIndent
    {
        public FMC_FileElement element;
        public int indent;
        public int lineNumber;

        public string name;
        public string diffText;

        public Int32 rowNumber;
        public FMC_OrganizationElementWithIndent(FMC_FileElement element, Int32 indent, Int32 line)
        {
            this.element = element;
            this.indent = indent;
            this.name = element.Name;
            this.lineNumber = line;
            // An old element diffs under its own P_ID. A new element connected to an old one diffs
            // under the old one's P_ID, so the pair yields equal text and the diff can match them.
            // An unconnected new element falls back to its own P_ID. A null P_ID becomes "".
            if (element.OldNew == "OLD") {
                this.diffText = element.P_ID ?? "";
            }
            else {
                if (element.ConnectedElement != null) {
                    this.diffText = element.ConnectedElement.P_ID ?? "";
                }
                else {
                    this.diffText = element.P_ID ?? "";
                }
            }
        }
    }

    public class FMC_OrganizerGeneric
    {

        public FMC_OrganizerGeneric()
        {
        }

        public async Task<List<FMC_OrganizationChangeRow>> GetScriptStructureOrganizationChangesAsync(FMC_DatabaseStorage database)
        {
            // The indenting in GenerateOrganizationElementsWithIndents assumes each list is in
            // tree order, with every folder followed by its contents and then a closing marker
            // category.
            var categories = new List<string>()
            {
                "Script",
                "ScriptFolder",
                "ScriptSeparator",
                "ScriptMarker",
            };
            var origElements = await database.GetAllRecordsByCategoryListAndOldNew(categories, "OLD");
            var modElements = await database.GetAllRecordsByCategoryListAndOldNew(categories, "NEW");
            return await GetScriptLayoutStructureElementListAsync(origElements, modElements);
        }

        public async Task<List<FMC_OrganizationChangeRow>> GetLayoutStructureOrganizationChangesAsync(FMC_DatabaseStorage database)
        {
            var categories = new List<string>()
            {
                "Layout",
                "LayoutFolder",
                "LayoutSeparator",
                "LayoutMarker",
            };
            var origElements = await database.GetAllRecordsByCategoryListAndOldNew(categories, "OLD");
            var modElements = await database.GetAllRecordsByCategoryListAndOldNew(categories, "NEW");
            return await GetScriptLayoutStructureElementListAsync(origElements, modElements);
        }

        public async Task<List<FMC_OrganizationChangeRow>> GetCustomMenuSetStructureOrganizationChangesAsync(FMC_DatabaseStorage database)
        {
            // The new list is arranged to follow the old set order. Each old set's connected new
            // set goes next, with its children. New sets with no old counterpart are appended
            // afterwards, in their own order.
            var origElements = new List<FMC_FileElement>();
            var modElements = new List<FMC_FileElement>();

            var origSets = await database.GetAllRecordsByCategoryAndOldNew("CustomMenuSet", "OLD");
            var modSets = await database.GetAllRecordsByCategoryAndOldNew("CustomMenuSet", "NEW");
            var categories = new List<string>() { "CustomMenuReference" };

            var origMenus = await database.GetAllRecordsByCategoryListAndOldNew(categories, "OLD");
            var modMenus = await database.GetAllRecordsByCategoryListAndOldNew(categories, "NEW");

            var addedModSets = new List<FMC_FileElement>();

            origSets.ForEach(set => {
                origElements.Add(set);
                var children = ChildMenusInOrderAsync(set, origMenus);
                origElements.AddRange(children);
                if (set.ConnectedElement != null) {
                    modElements.Add(set.ConnectedElement);
                    addedModSets.Add(set.ConnectedElement);
                    children = ChildMenusInOrderAsync(set.ConnectedElement, modMenus);
                    modElements.AddRange(children);
                }
            });

            modSets.ForEach(set => {
                // Sets already placed through an old set's connection are skipped so they appear
                // only once.
                if (addedModSets.Contains(set)) {
                    return;
                }
                else {
                    modElements.Add(set);
                    var children = ChildMenusInOrderAsync(set, modMenus);
                    modElements.AddRange(children);
                }
            });

            return await GetScriptLayoutStructureElementListAsync(origElements, modElements);
        }

        /// <summary>
        /// Returns the references whose FMP_ID_Parent equals the set's FMP_ID, in the order they
        /// appear in the given list.
        /// </summary>
        private List<FMC_FileElement> ChildMenusInOrderAsync(FMC_FileElement menuSet, List<FMC_FileElement> menuReferencesList)
        {
            var parentID = menuSet.FMP_ID;
            var filtered = menuReferencesList.FindAll(item => item.FMP_ID_Parent == parentID);
            filtered.ForEach(menuRef => {
                // Renames shared element objects in place, so the placeholder name stays on the
                // element after this call.
                if (menuRef.Name == "") {
                    menuRef.Name = "<Menu Missing>";
                }
            });
            return filtered;
        }
        private FMC_FileElement createMenuRemnant(string oldNew)
        {
            return new FMC_FileElement() {
                Category = "CustomMenuREMNANT",
                OldNew = oldNew,
                Name = "<Menu Missing>",
            };
        }
        public async Task<List<FMC_OrganizationChangeRow>> GetCustomMenuStructureOrganizationChangesAsync(FMC_DatabaseStorage database)
        {
            var origElements = new List<FMC_FileElement>();
            var modElements = new List<FMC_FileElement>();

            var origMenus = await database.GetAllRecordsByCategoryAndOldNew("CustomMenu", "OLD");
            var modMenus = await database.GetAllRecordsByCategoryAndOldNew("CustomMenu", "NEW");
            var categories = new List<string>() {
                "CustomMenuItem",
                "CustomMenuItemSeparator",
            };
            var origMenuItems = await database.GetAllRecordsByCategoryListAndOldNew(categories, "OLD");
            var modMenuItems = await database.GetAllRecordsByCategoryListAndOldNew(categories, "NEW");

            var addedModMenus = new List<FMC_FileElement>();

            // Same arrangement as for menu sets: each old menu is followed by its items, and the
            // new list follows the old menu order before appending unmatched new menus.
            origMenus.ForEach(menu => {
                origElements.Add(menu);
                var children = ChildMenuItemsInOrderAsync(menu, origMenuItems);
                origElements.AddRange(children);
                var connectedMenu = menu.ConnectedElement;
                if (connectedMenu != null) {
                    modElements.Add(connectedMenu);
                    addedModMenus.Add(connectedMenu);
                    children = ChildMenuItemsInOrderAsync(connectedMenu, modMenuItems);
                    modElements.AddRange(children);
                }
            });

            modMenus.ForEach(menu => {
                if (addedModMenus.Contains(menu)) {
                    return;
                }
                else {
                    modElements.Add(menu);
                    var children = ChildMenuItemsInOrderAsync(menu, modMenuItems);
                    modElements.AddRange(children);
                }
            });

            return await GetScriptLayoutStructureElementListAsync(origElements, modElements);
        }

        /// <summary>
        /// Keeps list order; unlike the menu-set version, it leaves empty names unchanged.
        /// </summary>
        private List<FMC_FileElement> ChildMenuItemsInOrderAsync(FMC_FileElement menu, List<FMC_FileElement> menuItemsList)
        {
            var parentID = menu.FMP_ID;
            var filtered = menuItemsList.FindAll(item => item.FMP_ID_Parent == parentID);
            return filtered;
        }

        /// <summary>
        /// Marker categories fall through to UNKNOWN, but GenerateOrganizationElementsWithIndents
        /// never wraps them, so they do not reach here as rows.
        /// </summary>
        protected virtual OrganizationRowType RowTypeForOrganizationElement(FMC_OrganizationElementWithIndent elem)
        {
            if (elem == null) {
                return OrganizationRowType.UNKNOWN_NULL;
            }
            if (elem.element == null) {
                return OrganizationRowType.UNKNOWN_NULL;
            }
            switch (elem.element.Category) {
                case "Script":
                    return OrganizationRowType.Script;
                case "Layout":
                    return OrganizationRowType.Layout;
                case "ScriptFolder":
                case "LayoutFolder":
                    return OrganizationRowType.Folder;
                case "ScriptSeparator":
                case "LayoutSeparator":
                case "CustomMenuItemSeparator":
                    return OrganizationRowType.Separator;
                case "CustomMenuSet":
                    return OrganizationRowType.CustomMenuSet;
                case "CustomMenu":
                    return OrganizationRowType.CustomMenu;
                case "CustomMenuReference":
                    return OrganizationRowType.CustomMenuReference;
                case "CustomMenuItem":
                    return OrganizationRowType.CustomMenuItem;
            }
            return OrganizationRowType.UNKNOWN;
        }

        protected virtual List<FMC_OrganizationElementWithIndent> GenerateOrganizationElementsWithIndents(List<FMC_FileElement> elements)
        {
            Int32 currIndent = 0;
            Int32 currLine = 1;
            Int32 indent_increment_for_non_folder = 1;
            var elemList = new List<FMC_OrganizationElementWithIndent>();
            foreach (var elem in elements) {
                switch (elem.Category) {
                    case "ScriptFolder":
                    case "LayoutFolder":
                        elemList.Add(new FMC_OrganizationElementWithIndent(elem, currIndent, currLine));
                        currIndent += 1;
                        break;
                    case "ScriptMarker":
                    case "LayoutMarker":
                        currIndent -= 1;
                        break;
                    case "CustomMenuSet":
                        currIndent = 0;
                        elemList.Add(new FMC_OrganizationElementWithIndent(elem, currIndent, currLine));
                        break;
                    case "CustomMenu":
                        currIndent = 0;
                        elemList.Add(new FMC_OrganizationElementWithIndent(elem, currIndent, currLine));
                        break;
                    case "CustomMenuReference":
                        // Menu references and items always sit at indent 1, and sets and menus
                        // always reset to 0, whatever came before.
                        currIndent = indent_increment_for_non_folder;
                        elemList.Add(new FMC_OrganizationElementWithIndent(elem, currIndent, currLine));
                        break;
                    case "CustomMenuItem":
                        currIndent = indent_increment_for_non_folder;
                        elemList.Add(new FMC_OrganizationElementWithIndent(elem, currIndent, currLine));
                        break;
                    // Scripts, layouts, separators and any other category take the current indent
                    // unchanged. A menu-item separator therefore inherits 1 after an item, or 0
                    // directly after its menu.
                    default:
                        elemList.Add(new FMC_OrganizationElementWithIndent(elem, currIndent, currLine));
                        break;
                }
                currLine += 1;
            };
            return elemList;
        }

        protected async Task<List<FMC_OrganizationChangeRow>> GetScriptLayoutStructureElementListAsync(List<FMC_FileElement> origElements, List<FMC_FileElement> modElements)
        {
            var changeRows = new List<FMC_OrganizationChangeRow>();

            var origElementsWithIndents = GenerateOrganizationElementsWithIndents(origElements);
            var modElementsWithIndents = GenerateOrganizationElementsWithIndents(modElements);

            var origElementTexts = origElementsWithIndents.ConvertAll(elem => elem.diffText);
            var modElementTexts = modElementsWithIndents.ConvertAll(elem => elem.diffText);

            var bld = new DiffyTables();
            // deletionIDs holds indices into the old list and insertionIDs holds indices into the
            // new list. Only those two change types are collected.
            var samaList = bld.diff(origElementTexts, modElementTexts);

            HashSet<int> deletionIDs = new HashSet<int>();
            HashSet<int> insertionIDs = new HashSet<int>();
            samaList.ForEach(change => {
                switch (change.type) {
                    case AlignmentDiffChangeType.Deletion:
                        deletionIDs.Add(change.idx);
                        break;
                    case AlignmentDiffChangeType.Insertion:
                        insertionIDs.Add(change.idx);
                        break;
                }
            });

            Int32 origIndex = 0;
            Int32 modIndex = 0;
            Int32 origCount = origElementTexts.Count;
            Int32 modCount = modElementTexts.Count;
            var lineNumb = 1;
            // Each pass consumes at least one element from one side, so the loop ends after at
            // most origCount + modCount rows. lineNumb numbers the rows from 1.
            while (origIndex < origCount || modIndex < modCount) {
                var origEl = origIndex < origCount ? origElementsWithIndents[origIndex] : null;
                var modEl = modIndex < modCount ? modElementsWithIndents[modIndex] : null;
                var origDisplayType = RowTypeForOrganizationElement(origEl);
                var modDisplayType = RowTypeForOrganizationElement(modEl);
                // Once the old side is exhausted, or the current old element has no name, the new
                // element is emitted as an Add.
                if (origEl == null || (origEl.name == null && modEl != null)) { // INSERTION
                    changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, null, modEl, modDisplayType, null, modEl.name, OrganizationChangeType.Add, 0, modEl.indent, 0, modEl.lineNumber, null));
                    modEl.rowNumber = lineNumb;
                    lineNumb++;
                    modIndex++;
                }
                else if (modEl == null || modEl.name == null) { // DELETION
                    changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, origEl, null, origDisplayType, origEl.name, null, OrganizationChangeType.Delete, origEl.indent, 0, origEl.lineNumber, 0, null));
                    origEl.rowNumber = lineNumb;
                    lineNumb++;
                    origIndex++;
                }
                else if (deletionIDs.Contains(origIndex) && insertionIDs.Contains(modIndex)) { // may be an edit
                    // When both positions are flagged and the old element is connected to this
                    // exact new element, they share one Edit row and both indices advance.
                    if (origEl.element.ConnectedElement == modEl.element) { // Not Changed
                        changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, origEl, modEl, origDisplayType, origEl.name, modEl.name, OrganizationChangeType.Edit, origEl.indent, modEl.indent, origEl.lineNumber, modEl.lineNumber, null));
                        origEl.rowNumber = lineNumb;
                        modEl.rowNumber = lineNumb;
                        lineNumb++;
                        origIndex++;
                        modIndex++;
                    }
                    else { // Are Different - ADD or DELETE?
                        // Otherwise the side with more elements left is consumed first. Example:
                        // origCount 5 with origIndex 2 leaves 3, and modCount 4 with modIndex 2
                        // leaves 2, so the old element becomes a Delete.
                        Int32 numbOrigStepsLeft = origCount - origIndex;
                        Int32 numbModStepsLeft = modCount - modIndex;
                        if (numbOrigStepsLeft >= numbModStepsLeft) { // Orig page equal or longer, so treat as orig Change
                            changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, origEl, null, origDisplayType, origEl.name, null, OrganizationChangeType.Delete, origEl.indent, 0, origEl.lineNumber, 0, null));
                            origEl.rowNumber = lineNumb;
                            lineNumb++;
                            origIndex++;
                        }
                        else { // New Events longer, so treat as New Change
                            changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, null, modEl, modDisplayType, null, modEl.name, OrganizationChangeType.Add, 0, modEl.indent, 0, modEl.lineNumber, null));
                            modEl.rowNumber = lineNumb;
                            lineNumb++;
                            modIndex++;
                        }
                    }
                }
                else if (deletionIDs.Contains(origIndex)) { // DELETION
                    changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, origEl, null, origDisplayType, origEl.name, null, OrganizationChangeType.Delete, origEl.indent, 0, origEl.lineNumber, 0, null));
                    origEl.rowNumber = lineNumb;
                    lineNumb++;
                    origIndex++;
                }
                else if (insertionIDs.Contains(modIndex)) { // INSERTION
                    changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, null, modEl, modDisplayType, null, modEl.name, OrganizationChangeType.Add, 0, modEl.indent, 0, modEl.lineNumber, null));
                    modEl.rowNumber = lineNumb;
                    lineNumb++;
                    modIndex++;
                }
                else { // NO CHANGE
                    changeRows.Add(new FMC_OrganizationChangeRow(lineNumb, origEl, modEl, origDisplayType, origEl.name, modEl.name, OrganizationChangeType.NoChange, origEl.indent, modEl.indent, origEl.lineNumber, modEl.lineNumber, null));
                    origEl.rowNumber = lineNumb;
                    modEl.rowNumber = lineNumb;
                    lineNumb++;
                    origIndex++;
                    modIndex++;
                }
            }

            FMC_Log.WriteLine("Post-Processing Organization");
            FMC_Log.WriteLine("-- mapping row numbers");
            // origDict is keyed by old elements. modDict is keyed by each new element's connected
            // old element, so a single old element finds its new counterpart in either dictionary.
            var origDict = new Dictionary<FMC_FileElement, FMC_OrganizationElementWithIndent>();
            var modDict = new Dictionary<FMC_FileElement, FMC_OrganizationElementWithIndent>();
            origElementsWithIndents.ForEach(elem => {
                if (elem.element != null) {
                    origDict[elem.element] = elem;
                }
            });
            modElementsWithIndents.ForEach(elem => {
                if (elem.element.ConnectedElement != null) {
                    modDict[elem.element.ConnectedElement] = elem;
                }
            });
            // lastRowNumber tracks the most recent paired or moved row and anchors unmatched
            // one-sided rows, which keep their Add or Delete type.
            Int32 lastRowNumber = 1;
            changeRows.ForEach(res => {
                if (res.OrigChangeElem != null && res.ModChangeElem != null) {
                    res.RowNumberMoved = res.RowNumber;
                    lastRowNumber = res.RowNumber;
                }
                else { // One of them is null
                    if (res.OrigChangeElem != null) {
                        var origEl = res.OrigChangeElem.element;
                        if (origEl.ConnectedElement == null) {
                            res.RowNumberMoved = lastRowNumber;
                        }
                        else if (modDict.ContainsKey(origEl)) {
                            var modRowNumb = modDict[origEl].rowNumber;
                            res.RowNumberMoved = modRowNumb;
                            res.ChangeTypeEnumerated = OrganizationChangeType.Moved;
                            lastRowNumber = res.RowNumber;
                        }
                        else {
                            throw new Exception("orig element *does* have a match in the mod list, but we couldn't locate it");
                        }
                    }
                    else {
                        var modEl = res.ModChangeElem.element;
                        if (modEl.ConnectedElement == null) {
                            res.RowNumberMoved = lastRowNumber;
                        }
                        else if (origDict.ContainsKey(modEl.ConnectedElement)) {
                            var origRowNumb = origDict[modEl.ConnectedElement].rowNumber;
                            res.RowNumberMoved = origRowNumb;
                            res.ChangeTypeEnumerated = OrganizationChangeType.Moved;
                            lastRowNumber = res.RowNumber;
                        }
                        else {
                            throw new Exception("mod element *does* have a match in the orig list, but we couldn't locate it");
                        }
                    }
                }
            });

            FMC_Log.WriteLine("-- blanking separators");
            // Only non-null texts are blanked, so null still marks the side on which a separator
            // row is absent.
            changeRows.ForEach(res => {
                if (res.DisplayTypeEnumerated == OrganizationRowType.Separator) {
                    if (res.OrigValue != null) {
                        res.OrigValue = "";
                    }
                    if (res.ModValue != null) {
                        res.ModValue = "";
                    }
                }
            });


            return changeRows;
        }
    }
}
