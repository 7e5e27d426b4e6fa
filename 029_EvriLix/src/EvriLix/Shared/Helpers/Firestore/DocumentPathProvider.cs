namespace EvriLix.Shared.Helpers.Firestore;

/// <summary>
/// Builds Firestore REST resource paths for the feedback collections.
/// </summary>
internal static class DocumentPathProvider
{
    private const string PROJECT_ID = "your-firebase-project-id";
    private const string DATATABASE_ID = "(default)";
    private const string NPS_COLLECTION_NAME = "net_promoter_score";
    private const string FEEDBACK_COLLECTION_NAME = "Renaissance_feedback";

    /// <summary>
    /// Returns the path to documents parent folder.
    /// </summary>
    public static string GetNpsParentPath()
        => $"projects/{PROJECT_ID}/databases/{DATATABASE_ID}/documents/{NPS_COLLECTION_NAME}";

    /// <summary>
    /// Returns the path to documents work folder.
    /// </summary>
    public static string GetNewNpsDocumentPath(string documentName)
        => $"{GetNpsParentPath()}/{documentName}";

    /// <summary>
    /// Returns the feedback document parent path.
    /// </summary>
    public static string GetFeedbackParentPath()
        => $"projects/{PROJECT_ID}/databases/{DATATABASE_ID}/documents/{FEEDBACK_COLLECTION_NAME}";
}
