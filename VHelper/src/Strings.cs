/*
 * The program's named UI strings (Strings.X), read like App.StringResourceManager from the
 * LanguageManager table, where each key's text is its own name. These are the keys the main window
 * uses; other windows add theirs to this partial class.
 */
internal static partial class Strings
{
    internal static string CSV_SaveGraph_DialogTitle => LanguageManager.GetString(nameof(CSV_SaveGraph_DialogTitle));
    internal static string RunErrorMessage_ListBoxDoubleClick => LanguageManager.GetString(nameof(RunErrorMessage_ListBoxDoubleClick));
    internal static string VHelperUI_Drawing_Size_In => LanguageManager.GetString(nameof(VHelperUI_Drawing_Size_In));
    internal static string VHelperUI_LV_Error_ReadRunErrorsFile => LanguageManager.GetString(nameof(VHelperUI_LV_Error_ReadRunErrorsFile));
    internal static string VHelperUI_LV_RunErrors_File_Failed => LanguageManager.GetString(nameof(VHelperUI_LV_RunErrors_File_Failed));
    internal static string VHelperUI_LV_RunErrors_File_Loaded => LanguageManager.GetString(nameof(VHelperUI_LV_RunErrors_File_Loaded));
    internal static string VHelperUI_LV_RunErrors_Files_Failed => LanguageManager.GetString(nameof(VHelperUI_LV_RunErrors_Files_Failed));
    internal static string VHelperUI_LV_RunErrors_Files_Loaded2 => LanguageManager.GetString(nameof(VHelperUI_LV_RunErrors_Files_Loaded2));
    internal static string VHelperUI_Map_Size_In_KM => LanguageManager.GetString(nameof(VHelperUI_Map_Size_In_KM));
    internal static string VHelperUI_Map_Size_In_M => LanguageManager.GetString(nameof(VHelperUI_Map_Size_In_M));
    internal static string VHelperUI_Print_Error_Message => LanguageManager.GetString(nameof(VHelperUI_Print_Error_Message));
    internal static string VHelperUI_Print_MissingMapCanvas_Message => LanguageManager.GetString(nameof(VHelperUI_Print_MissingMapCanvas_Message));
    internal static string VHelperUI_Print_Starting_Message => LanguageManager.GetString(nameof(VHelperUI_Print_Starting_Message));
    internal static string VHelperUI_SaveMapImage_DefaultExtension => LanguageManager.GetString(nameof(VHelperUI_SaveMapImage_DefaultExtension));
    internal static string VHelperUI_SaveMapImage_DialogFilter => LanguageManager.GetString(nameof(VHelperUI_SaveMapImage_DialogFilter));
    internal static string VHelperUI_SaveMapImage_DialogTitle => LanguageManager.GetString(nameof(VHelperUI_SaveMapImage_DialogTitle));
    internal static string VHelperUI_SaveMapImage_VS_FileNamePostfix => LanguageManager.GetString(nameof(VHelperUI_SaveMapImage_VS_FileNamePostfix));
    internal static string VHelperUI_SaveSpaceTimeDiagramDataStatus => LanguageManager.GetString(nameof(VHelperUI_SaveSpaceTimeDiagramDataStatus));
    internal static string VHelperUI_SaveSpaceTimeDiagramData_Error => LanguageManager.GetString(nameof(VHelperUI_SaveSpaceTimeDiagramData_Error));
    internal static string VHelperUI_Save_Map_Image_Fail_Message => LanguageManager.GetString(nameof(VHelperUI_Save_Map_Image_Fail_Message));
    internal static string VHelperUI_Save_Map_Image_Warning_Message => LanguageManager.GetString(nameof(VHelperUI_Save_Map_Image_Warning_Message));
    internal static string VHelper_SpaceTimeDiagram_Filter => LanguageManager.GetString(nameof(VHelper_SpaceTimeDiagram_Filter));
    internal static string VHelper_SpaceTimeDiagram_Title => LanguageManager.GetString(nameof(VHelper_SpaceTimeDiagram_Title));
}
