/// <summary>
/// Plain enums declared outside any namespace, each with explicit values starting at zero. They
/// cover where a converted locker goes (cloud, PC, or ask every time), what triggered a sync, the
/// sync type, and the UI language. Because the numbers are written out, reordering the members does
/// not change any stored or exchanged value.
/// </summary>
public enum DalnerioConvertedLockerLocation
{
    DalnerioConvertedLockerLocationCloud = 0,
    DalnerioConvertedLockerLocationPc = 1,
    DalnerioConvertedLockerLocationAskMeEverytime = 2,
}

/// <summary>
/// Add is 0 and Rename is 4. A new trigger needs its own unused number, because the existing ones
/// are fixed.
/// </summary>
public enum DalnerioSyncTrigger
{
    DalnerioSyncTriggerAdd = 0,
    DalnerioSyncTriggerDelete = 1,
    DalnerioSyncTriggerRemove = 2,
    DalnerioSyncTriggerMove = 3,
    DalnerioSyncTriggerRename = 4,
}

/// <summary>
/// None sits at 1, between Full at 0 and Partial at 2, so comparing the numbers does not rank how
/// much gets synced.
/// </summary>
public enum DalnerioSyncType
{
    DalnerioSyncTypeFull = 0,
    DalnerioSyncTypeNone = 1,
    DalnerioSyncTypePartial = 2,
}

/// <summary>
/// The Chinese variants take four separate values, 4 through 7, and the Portuguese variants take
/// two, 10 and 11.
/// </summary>
public enum DalnerioUiLanguage
{
    DalnerioUiLanguageEnglish = 0,
    DalnerioUiLanguageFrench = 1,
    DalnerioUiLanguageGerman = 2,
    DalnerioUiLanguageSpanish = 3,
    DalnerioUiLanguageChineseTraditional = 4,
    DalnerioUiLanguageChineseSimplified = 5,
    DalnerioUiLanguageChineseHongKong = 6,
    DalnerioUiLanguageChineseMacao = 7,
    DalnerioUiLanguageJapanese = 8,
    DalnerioUiLanguageKorean = 9,
    DalnerioUiLanguagePortuguesePortugal = 10,
    DalnerioUiLanguagePortugueseBrazil = 11,
    DalnerioUiLanguageArabic = 12,
}
