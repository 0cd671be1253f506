/*
 * Declares the enumerations that the comparison core shares for graph display, progress events,
 * parser states, match and change kinds, row kinds and registration state. They are plain
 * int-backed enums with no members or logic, and two of them are internal, so only this assembly
 * can use them.
 */
namespace FMComparison_Core
{
    /// <summary>
    /// Values are pinned explicitly from 0 to 4, so Normal is also the value of an unset field, and
    /// reordering the members leaves their numbers unchanged.
    /// </summary>
    public enum FMC_GraphDisplayType
    {
        Normal = 0,
        Move = 1,
        Add = 2,
        Delete = 3,
        Edit = 4
    }

    /// <summary>
    /// Members take implicit numbers from 0 in declaration order, so inserting or reordering one
    /// shifts the number of every later member. The trailing comma after the last member is allowed
    /// in C#.
    /// </summary>
    public enum FMC_ProgressEvent
    {
        FileParseProgressUpdate,
        FileParseStatusUpdate,
        FileParseCountUpdate,
        FilePickerResponseBroadcast,
        ComparisonProgressUpdate,
        ComparisonStatusUpdate,
        DiffCountUpdate,
        DataPreviewDataSend,
        DataDetailDataSend,
        ChildDataPreviewDataSend,
        ChildDataDetailDataSend,
        RegistrationInformationBroadcast,
        VersionListBroadcast,
        VersionUpdateResultMessage,
        VersionDownloadProgressUpdate,
        ConfigurationMessageUpdate,
        FMC_GraphOrgDataUpdated,
        ConfigurationSettingsDataSend_CategoriesPreset,
        ConfigurationSettingsDataSend_LinkingPreset,
        ConfigurationSettingsDataSend_RelevantChangesPreset,
        ConfigurationSettingsDataSend_CategoriesDetails,
        ConfigurationSettingsDataSend_LinkingDetails,
        ConfigurationSettingsDataSend_RelevantChangesDetails,
        DataPreviewExportItems,
        DataPreviewExportDetails,
        DataPreviewExportChildren,
    }

    /// <summary>
    /// None is pinned to 4 rather than 0, so a default-initialized field of this type reads
    /// InCommentBlock and must be set to None explicitly.
    /// </summary>
    internal enum FMC_StreamParseStates
    {
        InCommentBlock = 0,
        InCommentLine = 1,
        InString = 2,
        InReferenceLiteral = 3,
        None = 4
    }

    /// <summary>
    /// Each member names one combination of name, ID and UUID, running from Exact down to single
    /// fields.
    /// </summary>
    internal enum LinkTypes
    {
        Exact,
        Name_ID_UUID,
        Name_ID,
        Name_UUID,
        Name,
        ID_UUID,
        ID,
        UUID
    }

    /// <summary>
    /// UNDETERMINED comes first, so it is the value of any match field not yet assigned; IGNORED
    /// sits last, after the UUID combinations.
    /// </summary>
    public enum MatchType
    {
        UNDETERMINED,
        ExactMatch,
        NameAndIDMatch,
        NameMatch,
        IDMatch,
        Created,
        Deleted,
        UUIDMatch,
        UUIDAndIDMatch,
        UUIDAndNameMatch,
        UUIDAndIDAndNameMatch,
        IGNORED
    }

    public enum OrganizationChangeType
    {
        Add,
        Delete,
        Edit,
        Moved,
        EditMoved,
        NoChange
    }

    /// <summary>
    /// UNKNOWN and UNKNOWN_NULL sit last, after every concrete row kind, so adding a kind before
    /// them changes their numbers.
    /// </summary>
    public enum OrganizationRowType
    {
        Script,
        Layout,
        Separator,
        Folder,
        CustomMenuSet,
        CustomMenu,
        CustomMenuReference,
        CustomMenuItem,
        LayoutButton,
        LayoutButtonBar,
        LayoutChart,
        LayoutCheckboxSet,
        LayoutConcealedEditBox,
        LayoutContainer,
        LayoutDropdownCalendar,
        LayoutDropdownList,
        LayoutEditBox,
        LayoutGraphic,
        LayoutGroup,
        LayoutGroupedButton,
        LayoutLine,
        LayoutOval,
        LayoutPanel,
        LayoutPart,
        LayoutPopoverButton,
        LayoutPopoverPanel,
        LayoutPopupMenu,
        LayoutPortal,
        LayoutRadioButtonSet,
        LayoutRectangle,
        LayoutRoundedRectangle,
        LayoutSlideControl,
        LayoutTabControl,
        LayoutText,
        LayoutWebViewer,
        UNKNOWN,
        UNKNOWN_NULL
    }

    public enum ScriptChangeType
    {
        Add,
        Delete,
        Edit,
        NoChange
    }

    public enum ScriptRowType
    {
        Code,
        Comment,
        Category,
        Message,
        UNKNOWN
    }

    public enum ScriptStyle
    {
        Normal,
        Disabled,
        Empty
    }

    /// <summary>
    /// NoChange is value 0: the linker only marks OLD elements (and created NEW ones), so a matched
    /// NEW element keeps the default and is never counted or listed as a change.
    /// </summary>
    public enum ChangeType
    {
        NoChange,
        Add,
        Delete,
        Edit,
        NotEdited,
        IGNORED
    }

    public enum FMC_ChangeDisplayType
    {
        Text,
        Number,
        Boolean,
        Timestamp,
        Calculation,
        CSS,
        List,
        ImageB64
    }

    /// <summary>
    /// NoChange is 0, so an unset row type reads as NoChange rather than UNKNOWN, which sits last.
    /// </summary>
    public enum FMC_ChangeRowType
    {
        NoChange,
        Change,
        Added,
        Deleted,
        Category,
        Subcategory,
        Header,
        Title,
        Message,
        Note,
        ChildButton,
        UNKNOWN
    }

    public enum AlignmentDiffChangeType
    {
        Insertion,
        Deletion
    }

    public enum FMC_CalcComponentType
    {
        Logical,
        String,
        CommentLine,
        CommentBlock,
        ReferenceLiteral,
        FieldReference,
        Operator,
        NumericConstant,
        StandardFunction,
        ReferenceBrokenSomething
    }

    /// <summary>
    /// Unknown is 0 here and in RegistrationStateType, so an unset license type or registration
    /// state reads as Unknown until a value is assigned.
    /// </summary>
    public enum RegistrationLicenseType
    {
        Unknown,
        None,
        Trial,
        Full
    }

    public enum RegistrationStateType
    {
        Unknown,
        NeverBeforeRun,
        TrialInProgress,
        TrialExpired,
        FullActive,
        FullExpired,
        FullExpiredButActiveVersion
    }
}
