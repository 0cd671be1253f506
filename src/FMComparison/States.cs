using Microsoft.Win32;

namespace FMComparison
{
    /// <summary>
    /// Global list of keys permitted in the stateFull class
    /// </summary>
    public enum ProcessKey
    {
        /// <summary>
        /// First member is 0, so an unset ProcessKey reads as UNDEFINED.
        /// </summary>
        UNDEFINED,
        filePickerOld,
        filePickerNew,
        comparisonProcess,
        filePickerExport,
        folderPickerExport,
        exportProcess
    }

    /// <summary>
    ///  global list of states permitted in the stateFull class
    /// </summary>
    public enum ProcessState
    {
        /// <summary>
        /// First member is 0, so an unassigned ProcessState reads as baseState.
        /// </summary>
        baseState,
        requestingPath,
        parseInProgress,
        parseComplete,
        parseFailed,
        comparisonRequested,
        comparisonInProgress,
        comparisonComplete,
        comparisonFailed
    }
}
