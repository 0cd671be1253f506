/*
 * Holds one row of a conditional-formatting comparison: its row number, the old and new XML nodes
 * and the change type, all set once by the constructor and kept as public fields.
 */
using System.Xml;

namespace FMComparison_Core
{
     class FMC_ConditionalFormattingDiffObject
         {
         public int RowNumber;
         public XmlNode XmlOld;
         public XmlNode XmlNew;
         public OrganizationChangeType ChangeType;

        public FMC_ConditionalFormattingDiffObject( int rowNumber, XmlNode xmlOld, XmlNode xmlNew, OrganizationChangeType changeType) 
        {
            RowNumber = rowNumber;
            XmlOld = xmlOld;
            XmlNew = xmlNew;
            ChangeType = changeType;
        }
        }
    }
