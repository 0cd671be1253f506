/*
 * Holds an old and new document pair with a correction note; ChangeType defaults to Edit.
 */
namespace FMComparison_Core
{
    public class FMC_RecordValidationResults
    {
        public string oldDoc;
        public string newDoc;
        public string CorrectionNote;
        public ChangeType ChangeType = ChangeType.Edit;

        public FMC_RecordValidationResults()
        {

        }
    }
}
