using System.Collections.Generic;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    /// <summary>
    /// Lines up the parts and layout objects of one layout, OLD against NEW, with the alignment of
    /// FMC_OrganizerGeneric. Each part is followed by its objects, and each object by the objects
    /// nested in it (LO_ID / LO_ID_Parent), one indent deeper per level.
    /// </summary>
    public class FMC_LayoutObjectOrganizer : FMC_OrganizerGeneric
    {
        private static readonly List<string> kLAYOUT_CHILD_CATEGORIES = new List<string> { "LayoutPart", "LayoutObject" };

        /// <summary>
        /// layoutElementId is the P_ID of either side's layout element; an OLD layout brings its
        /// connected NEW layout along, a NEW one stands alone.
        /// </summary>
        public async Task<List<FMC_OrganizationChangeRow>> GetLayoutObjectOrganizationChangesAsync(FMC_DatabaseStorage database, string layoutElementId)
        {
            (FMC_FileElement origLayoutRec, FMC_FileElement malLayoutRec) = await database.GetMatchedRecordPairBasedUponID(layoutElementId);

            var origElements = await database.GetAllRecordsByCategoryListAndOldNewAndLayoutID(kLAYOUT_CHILD_CATEGORIES, "OLD", origLayoutRec?.FMP_ID) ?? new List<FMC_FileElement>();
            var modElements = await database.GetAllRecordsByCategoryListAndOldNewAndLayoutID(kLAYOUT_CHILD_CATEGORIES, "NEW", malLayoutRec?.FMP_ID) ?? new List<FMC_FileElement>();

            var changeRows = await GetScriptLayoutStructureElementListAsync(ElementsInTreeOrder(origElements), ElementsInTreeOrder(modElements));

            // A pair whose objects differ is an edit; the row points at the element that holds the
            // change rows (the OLD one when there is one).
            changeRows.ForEach(row => {
                FMC_FileElement origElement = row.OrigChangeElem?.element ?? row.ModChangeElem.element.ConnectedElement;
                bool isEdited = origElement != null && origElement.ChangeType == ChangeType.Edit;
                if (isEdited && row.ChangeTypeEnumerated == OrganizationChangeType.NoChange)
                {
                    row.ChangeTypeEnumerated = OrganizationChangeType.Edit;
                }
                else if (isEdited && row.ChangeTypeEnumerated == OrganizationChangeType.Moved)
                {
                    row.ChangeTypeEnumerated = OrganizationChangeType.EditMoved;
                }
                row.DetailUUID = (row.OrigChangeElem ?? row.ModChangeElem).element.P_ID;
            });

            return changeRows;
        }

        /// <summary>
        /// Parts in file order, each followed depth-first by the objects nested under it.
        /// </summary>
        private List<FMC_FileElement> ElementsInTreeOrder(List<FMC_FileElement> elements)
        {
            var ordered = new List<FMC_FileElement>();
            void AddWithChildren(FMC_FileElement parent)
            {
                ordered.Add(parent);
                elements.FindAll(child => child.LO_ID_Parent != null && child.LO_ID_Parent == parent.LO_ID).ForEach(AddWithChildren);
            }
            elements.FindAll(elem => elem.Category == "LayoutPart").ForEach(AddWithChildren);
            return ordered;
        }

        /// <summary>
        /// Elements arrive parents first, so each one sits one level below its parent.
        /// </summary>
        protected override List<FMC_OrganizationElementWithIndent> GenerateOrganizationElementsWithIndents(List<FMC_FileElement> elements)
        {
            var indentByLO_ID = new Dictionary<string, int>();
            var line = 1;
            return elements.ConvertAll(elem => {
                int indent = elem.LO_ID_Parent != null && indentByLO_ID.TryGetValue(elem.LO_ID_Parent, out int parentIndent) ? parentIndent + 1 : 0;
                if (elem.LO_ID != null)
                {
                    indentByLO_ID[elem.LO_ID] = indent;
                }
                return new FMC_OrganizationElementWithIndent(elem, indent, line++);
            });
        }

        protected override OrganizationRowType RowTypeForOrganizationElement(FMC_OrganizationElementWithIndent elem)
        {
            if (elem?.element == null)
            {
                return OrganizationRowType.UNKNOWN_NULL;
            }
            return elem.element.GetLayoutObjectType();
        }
    }
}
