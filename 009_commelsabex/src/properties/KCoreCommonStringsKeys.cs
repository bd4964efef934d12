namespace com.melsabex.properties
{
    /// <summary>
    /// Strings resource keys that are used by the core common project
    ///  to lookup strings in StringResource.
    /// </summary>
    /// <seealso cref= StringResource
    /// </seealso>
    /// <seealso cref= StringResourceKeyMapped
    ///  </seealso>
    public abstract class KCoreCommonStringsKeys
    {
        /// <summary>
        /// the following are keys to look up message formats in StringResource.
        /// </summary>
        public const string kOKKey = "OK";
        /// <summary>
        /// These values are compile-time constants, so each assembly that refers to them holds its
        /// own copy of the text. Changing a value means rebuilding those assemblies and renaming
        /// the matching resource entry at the same time, or the lookup no longer finds the entry.
        /// </summary>
        public const string kYesKey = "Yes";
        public const string kNoKey = "No";
        public const string kCancelKey = "Cancel";
        public const string kApplyKey = "Apply";
        public const string kSaveKey = "Save";
        /// <summary>
        /// A command can have up to three entries: its label, its mnemonic and its accelerator. Not
        /// every command here has all three. Save As, for example, has a label and a mnemonic key
        /// but no accelerator key, so code that gathers the set for a command has to cope with a
        /// missing part.
        /// </summary>
        public const string kSaveMnemonic = "Save_Mnemonic";
        public const string kSaveAccelerator = "Save_Accelerator";
        public const string kSaveAsKey = "SaveAs";
        public const string kSaveAsMnemonic = "SaveAs_Mnemonic";
        public const string kSaveAndRenameKey = "SaveAndRename";
        public const string kSaveAndRenameMnemonic = "SaveAndRename_Mnemonic";
        public const string kEmptyKey = "Empty";
        public const string kEmptyMnemonic = "Empty_Mnemonic";
        public const string kCloseKey = "Close";
        public const string kCloseMnemonic = "Close_Mnemonic";
        public const string kEditKey = "Edit";
        public const string kAddKey = "Add";
        public const string kRemoveKey = "Remove";
        public const string kExitKey = "Exit";
        public const string kHelpKey = "Help";
        /// <summary>
        /// This has the same value as kHelpMnemonicKey further down, so both names reach one
        /// resource entry. Changing only one of the two values would split them into two separate
        /// entries.
        /// </summary>
        public const string kHelpMnemonic = "Help_Mnemonic";
        public const string kHelpAccelerator = "Help_Accelerator";
        /// <summary>
        /// Some values use underscores, as in Move_Up, and others run words together, as in
        /// LineWrap. The value cannot be worked out from the constant name; it is the value that
        /// has to match the resource entry.
        /// </summary>
        public const string kPreviousKey = "Previous";
        public const string kNextKey = "Next";
        public const string kNoneKey = "None";
        public const string kWindowNoun = "Window_Noun";
        public const string kLineWrapKey = "LineWrap";
        public const string kTruncationMarker = "TruncationMarker";
        public const string kOtherWithTrailingEllipsisKey = "OtherWithTrailingEllipsis";
        public const string kMoveUpKey = "Move_Up";
        public const string kMoveDownKey = "Move_Down";

        /// <summary>
        /// display these strings for {0, flexible_plural, 1#Unit|2#Units}
        /// where the invokeArgument has either 1 or something else
        /// </summary>
        public const string kHourKey = "Hour_Key";
        /// <summary>
        /// Each unit has two entries: the plain one above it and this flexible-plural one, which
        /// takes the count as its argument. An argument of 3 picks the plural branch. The constants
        /// with plural names map to these flexible-plural entries, not to a bare plural word.
        /// </summary>
        public const string kHoursKey = "Hour_Flexible_Plural_Key";
        public const string kDayKey = "Day_Key";
        public const string kDaysKey = "Day_Flexible_Plural_Key";
        public const string kWeekKey = "Week_Key";
        public const string kWeeksKey = "Week_Flexible_Plural_Key";
        public const string kMonthKey = "Month_Key";
        public const string kMonthsKey = "Month_Flexible_Plural_Key";
        public const string kYearKey = "Year_Key";
        public const string kYearsKey = "Year_Flexible_Plural_Key";

        /// <summary>
        /// Some data editing changes
        /// </summary>
        public const string kCutKey = "Cut";
        /// <summary>
        /// In this group, only Cut, Copy, Paste, Duplicate, Delete, Undo and Redo have mnemonic and
        /// accelerator keys. The Move, Resize and figure-editing keys are labels only.
        /// </summary>
        public const string kCutMnemonic = "Cut_Mnemonic";
        public const string kCutAccelerator = "Cut_Accelerator";
        public const string kCopyKey = "Copy";
        /// <summary>
        /// This is a separate entry from Copy. Changing the text behind Copy leaves this one
        /// unchanged.
        /// </summary>
        public const string kCopyCollectionKey = "Copy_Collection";
        public const string kCopyMnemonic = "Copy_Mnemonic";
        public const string kCopyAccelerator = "Copy_Accelerator";
        public const string kPasteKey = "Paste";
        public const string kPasteMnemonic = "Paste_Mnemonic";
        public const string kPasteAccelerator = "Paste_Accelerator";
        public const string kDuplicateKey = "Duplicate";
        public const string kDuplicateMnemonic = "Duplicate_Mnemonic";
        public const string kDuplicateAccelerator = "Duplicate_Accelerator";
        public const string kDeleteKey = "Delete";
        public const string kDeleteMnemonic = "Delete_Mnemonic";
        public const string kDeleteAccelerator = "Delete_Accelerator";
        public const string kAddSelectedKey = "AddSelected";
        public const string kAddAllKey = "AddAll";
        public const string kRemoveSelectedKey = "RemoveSelected";
        public const string kRemoveAllKey = "RemoveAll";
        public const string kMoveKey = "Move";
        public const string kMovePointKey = "Move_Point";
        public const string kMoveEndpointKey = "Move_Endpoint";
        public const string kResizeKey = "Resize";
        public const string kCurveEdgesKey = "Curve_Edges";
        public const string kModifyPolygonKey = "Modify_Polygon";
        public const string kCreateFigureKey = "Create_Figure";
        public const string kResizeGraphLegendKey = "Resize_Graph_Legend";
        public const string kChangeTextKey = "Change_Text";
        /// <summary>
        /// The undo and redo constants end in ActionName rather than Key, but they are lookup keys
        /// like the rest. Their values follow the same Name, Name_Mnemonic, Name_Accelerator
        /// pattern as the editing commands above.
        /// </summary>
        public const string kUndoActionName = "Undo";
        public const string kUndoActionNameMnemonic = "Undo_Mnemonic";
        public const string kUndoActionAccelerator = "Undo_Accelerator";
        public const string kRedoActionName = "Redo";
        public const string kRedoActionNameMnemonic = "Redo_Mnemonic";
        public const string kRedoActionAccelerator = "Redo_Accelerator";

        /// <summary>
        /// Mnemonic Keys are for looking up (in the string resource) the
        ///  integer value to use for a mnemonic (a single shortcut character
        /// that alone can be used as a hot key to activate a button).
        /// </summary>
        public const string kPreviousMnemonicKey = "Previous_Mnemonic";
        /// <summary>
        /// These values follow the Name_Mnemonic pattern of the mnemonic keys above. Help_Mnemonic
        /// is already defined there as kHelpMnemonic, so kHelpMnemonicKey is a second name for that
        /// same entry.
        /// </summary>
        public const string kNextMnemonicKey = "Next_Mnemonic";
        public const string kExitMnemonicKey = "Exit_Mnemonic";
        public const string kCancelMnemonicKey = "Cancel_Mnemonic";
        public const string kHelpMnemonicKey = "Help_Mnemonic";

        /// <summary>
        /// Keys for the names of various data types to display in user
        ///  error messages.
        /// </summary>
        public const string kStringTypeNameKey = "String_Type_Name";
        /// <summary>
        /// Each constraint has its own type-name entry. Integer, long, float and double have
        /// positive variants, and only integer also has a nonzero variant. A message about a
        /// rejected value has to pick the entry for the exact constraint, not only the base type.
        /// </summary>
        public const string kIntegerTypeNameKey = "Integer_Type_Name";
        public const string kPositiveIntegerTypeNameKey = "Positive_Integer_Type_Name";
        public const string kNonzeroIntegerTypeNameKey = "Nonzero_Integer_Type_Name";
        public const string kLongTypeNameKey = "Long_Type_Name";
        public const string kPositiveLongTypeNameKey = "Positive_Long_Type_Name";
        public const string kFloatTypeNameKey = "Float_Type_Name";
        public const string kPositiveFloatTypeNameKey = "Positive_Float_Type_Name";
        public const string kDoubleTypeNameKey = "Double_Type_Name";
        public const string kPositiveDoubleTypeNameKey = "Positive_Double_Type_Name";
        public const string kBooleanTypeNameKey = "Boolean_Type_Name";
        /// <summary>
        /// Separators are resource entries as well. Text joined with these follows the loaded
        /// resource rather than a fixed character in code.
        /// </summary>
        public const string kSpaceKey = "Space";
        public const string kSentenceTerminatorKey = "Sentence_Terminator";
        public const string kNewLineKey = "NewLine";

        /// <summary>
        /// Indentation for typical error message format.
        /// required by Display format
        /// </summary>
        public const string kIndentKey = "Indent";

        /// <summary>
        /// Message to show if an action that is a compound action fails to
        ///  be triggered for one of its subactions.
        /// </summary>
        public const string kCompoundActionTriggerFailed = "Compound_Action_Trigger_Failed";

        /// <summary>
        /// Message to show if an action that is a compound action fails to
        ///  be reversed for one of its subactions.
        /// </summary>
        public const string kCompoundActionReverseFailed = "Compound_Action_Reverse_Failed";

        /// <summary>
        /// Message to show if an action that is a compound action fails to
        /// redo (re-trigger) for one of its subactions.
        /// </summary>
        public const string kCompoundActionRedoFailed = "Compound_Action_Redo_Failed";

        /// <summary>
        /// Full user message describing why an extended action failed
        ///  and what to do next (i.e. show a message and keep going,
        ///  or attempt to revert subactions already applied, whatever).
        /// </summary>
        public const string kFormattedExtendedActionExceptionFullUserMessage = "Formatted_Extended_Action_Exception_Full_User_Message";

        /// <summary>
        /// User message for when there is an exception on a reverse or
        /// redo and the former value is not null.
        /// </summary>
        public const string kActionNotUndoableMessage = "ActionNotUndoableMessage";

        /// <summary>
        /// Pair title separator string
        /// </summary>
        public const string kTitleComponentPairTitleSeparatorString = "TitleComponentPairTitleSeparatorString";

        /// <summary>
        /// Message for option on MultiMessageFrame file menu that toggles
        /// whether or not the window is brought to the front whenever a
        /// new message is displayed in the frame.
        /// </summary>
        public const string kMultiMessageFrameBringToFrontOnNewMessageOptionTitle = "MultiMessageFrameBringToFrontOnNewMessageOptionTitle";

        /// <summary>
        /// Message to display in Multimessage panel no message
        /// are displayed.
        /// parameter <0 >
        /// </summary>
        public const string kFormattedMultiMessagePaneNoMessagesDisplayedString = "FormattedMultiMessagePaneNoMessagesDisplayedString";

        /// <summary>
        /// Format string for describing how many messages
        /// are displayed in the MultiMessagePane.  The optional third
        /// message provides some context for what type of message that
        /// generally applies to (e.g. attachment message).
        /// parameter .. 2 .. 0 and 1
        /// </summary>
        public const string kFormattedMultiMessagePaneNumMessagesDisplayedString = "FormattedMultiMessagePaneNumMessagesDisplayedString";

        /// <summary>
        /// Separator between hte text fields in the duration picker
        /// </summary>
        public const string kDurationPickerFieldSeparator = "DurationPickerFieldSeparator";

        /// <summary>
        /// Labels on the duration panel
        /// </summary>
        public const string kDurationPanelHoursUnit = "Duration_Panel_Hours_Unit";
        /// <summary>
        /// Hours, minutes and seconds are also the parameter order of the duration formats that
        /// follow. A duration of 3725 seconds becomes 1, 2 and 5 for the three-part format.
        /// </summary>
        public const string kDurationPanelMinutesUnit = "Duration_Panel_Minutes_Unit";
        public const string kDurationPanelSecondsUnit = "Duration_Panel_Seconds_Unit";

        /// <summary>
        /// Duration descriptions used in various places,
        /// e.g. the Quickview nav panel.
        /// First parameter is hours, next minutes, then seconds
        /// </summary>
        public const string kFormattedHoursMinutesSecondsDurationString = "FormattedHoursMinutesSecondsDurationString";

        /// <summary>
        /// First parameter is minutes, second is seconds
        /// </summary>
        public const string kFormattedMinutesSecondsDurationString = "FormattedMinutesSecondsDurationString";

        /// <summary>
        /// Parameter is seconds
        /// </summary>
        public const string kFormattedSecondsDurationString = "FormattedSecondsDurationString";

        /// <summary>
        /// Color names
        /// </summary>
        public const string kWhiteColorName = "WhiteColorName";
        /// <summary>
        /// Colour names have their own None entry, kept apart from kNoneKey. The arrow names below
        /// do the same with kNoneArrowName, so each "none" can be worded for its own list.
        /// </summary>
        public const string kBlackColorName = "BlackColorName";
        public const string kRedColorName = "RedColorName";
        public const string kPinkColorName = "PinkColorName";
        public const string kOrangeColorName = "OrangeColorName";
        public const string kYellowColorName = "YellowColorName";
        public const string kGreenColorName = "GreenColorName";
        public const string kBlueColorName = "BlueColorName";
        public const string kVioletColorName = "VioletColorName";
        public const string kMagentaColorName = "MagentaColorName";
        public const string kCyanColorName = "CyanColorName";
        public const string kLightGrayColorName = "LightGrayColorName";
        public const string kGrayColorName = "GrayColorName";
        public const string kDarkGrayColorName = "DarkGrayColorName";
        public const string kNoneColorName = "NoneColorName";

        /// <summary>
        /// Title of the color chooser dialog
        /// </summary>
        public const string kChooseColorDialogTitle = "ChooseColorDialogTitle";

        /// <summary>
        /// Image file filter description to use in file chooser overlay
        /// dialogs.
        /// </summary>
        public const string kImageFileFilterDescription = "ImageFileFilterDescription";

        /// <summary>
        /// Description of combined filter for PNG and image file types
        /// </summary>
        public const string kPNGAndImageFileFilterDescription = "PNGAndImageFileFilterDescription";

        /// <summary>
        /// HTML file type filter desription to use in file chooser dialogs.
        /// </summary>
        public const string kHTMLFileFilterDescription = "HTMLFileFilterDescription";

        /// <summary>
        /// CSV file strings for file filters
        /// </summary>
        public const string kCSVFileFilterExtension = "CSVFileFilterExtension";
        /// <summary>
        /// Both the extension and the description are looked up, so the extension text for a file
        /// filter comes from the resource rather than being fixed in code.
        /// </summary>
        public const string kCSVFileFilterDescription = "CSVFileFilterDescription";

        /// <summary>
        /// XML file strings for file filters
        /// </summary>
        public const string kXMLFileFilterExtension = "XMLFileFilterExtension";
        /// <summary>
        /// As with CSV, the extension and its description are two separate entries.
        /// </summary>
        public const string kXMLFileFilterDescription = "XMLFileFilterDescription";

        /// <summary>
        /// Arrow descriptions
        /// </summary>
        public const string kNoneArrowName = "NoneArrowName";
        public const string kAtStartArrowName = "AtStartArrowName";
        public const string kAtEndArrowName = "AtEndArrowName";
        public const string kBothArrowName = "BothArrowName";

        /// <summary>
        /// Font style descriptions
        /// </summary>
        public const string kPlainFontStyleName = "PlainFontStyleName";
        public const string kBoldFontStyleName = "BoldFontStyleName";
        public const string kItalicFontStyleName = "ItalicFontStyleName";

        /// <summary>
        /// text alignment descriptions
        /// </summary>
        public const string kTextAlignLeftName = "TextAlignLeftName";
        public const string kTextAlignCenterName = "TextAlignCenterName";
        public const string kTextAlignRightName = "TextAlignRightName";

        /// <summary>
        /// Error message for width
        /// Parameter 0 is the rejected properties, parameter 1 for the
        /// accepted settings.
        /// </summary>
        public const string kInvalidDimensionValidationErrorPrefix = "InvalidDimensionValidationErrorPrefix";
        /// <summary>
        /// Width and height have label entries of their own but no prefix of their own. Only the
        /// one dimension prefix above is defined for this message.
        /// </summary>
        public const string kWidthLabel = "WidthLabel";
        public const string kHeightLabel = "HeightLabel";

        /// <summary>
        /// Error strings for name validation
        /// </summary>
        public const string kInvalidNameValidationErrorPrefix = "InvalidNameValidationErrorPrefix";
        /// <summary>
        /// The values CurrentName and NewName drop the Label suffix that the constant names carry.
        /// Lookups go by the value.
        /// </summary>
        public const string kCurrentNameLabel = "CurrentName";
        public const string kNewNameLabel = "NewName";

        // Member of Locations class
        public const string kResourceFinderSystemPropertyType = "Resource_Finder_System_Property_Type";

        // Member of Locations class
        public const string kResourceFinderFileType = "Resource_Finder_File_Type";

        // Member of Locations class
        public const string kResourceFinderEmbeddedResourceType = "Resource_Finder_Embedded_Resource_Type";

        /// <summary>
        /// Attempt to use the Task Manager's transaction mechanism after
        ///  the system clock has been set back.
        /// </summary>
        public const string kSystemClockTurnedBackMessage = "System_Clock_Turned_Back_Message";

        /// <summary>
        /// A historical range formatted with Hours/Min
        /// Parameters:
        ///  0 Start Time
        ///  1 End Time
        ///  2 Start Hours
        ///  3 Start Min
        ///  4 Start Sec
        ///  5 End Hours
        ///  6 End Min
        ///  7 End Sec
        /// </summary>
        public const string kHistoricalRangeFormatStringHoursMinSec = "HistoricalRangeFormatStringHoursMinSec";

        /// <summary>
        /// A historical range formatted with Min/Sec
        /// Parameters:
        ///  0 Start Time
        ///  1 End Time
        ///  2 Start Min
        ///  3 Start Sec
        ///  4 End Min
        ///  5 End Sec
        /// </summary>
        public const string kHistoricalRangeFormatStringMinSec = "HistoricalRangeFormatStringMinSec";

        /// <summary>
        /// A historical range formatted with Weekday/Hours/Min
        /// Parameters:
        ///  0 Start Time
        ///  1 End Time
        ///  2 Start Weekday
        ///  3 Start Hours
        ///  4 Start Minutes
        ///  5 End Weekday
        ///  6 End Hours
        ///  7 End Minutes
        /// </summary>
        public const string kHistoricalRangeFormatStringWeekdayHoursMin = "HistoricalRangeFormatStringWeekdayHoursMin";

        /// <summary>
        /// A historical range formatted with Weekday/Day
        /// Parameters:
        ///  0 Start Time
        ///  1 End Time
        ///  2 Start Weekday
        ///  3 Start Day
        ///  4 End Weekday
        ///  5 End Day
        /// </summary>
        public const string kHistoricalRangeFormatStringWeekdayDay = "HistoricalRangeFormatStringWeekdayDay";

        /// <summary>
        /// A historical range formatted with Mon/Day or Day/Mon
        /// Parameters:
        ///   0 Start Time
        ///   1 End Time
        ///   2 Start Month
        ///   3 Start Day
        ///   4 End Month
        ///   5 End Day
        /// </summary>
        public const string kHistoricalRangeFormatStringMonthDay = "HistoricalRangeFormatStringMonthDay";
    }
}
