namespace Alvovio.AM.Business
{
    /// <summary>
    /// The data portal hooks that QuestionnaireSchedule calls around its data access. No
    /// implementation is given, so each call is left out by the compiler.
    /// </summary>
    public partial class QuestionnaireSchedule
    {
        partial void OnCreate(DataPortalHookArgs args);
        partial void OnFetchPre(DataPortalHookArgs args);
        partial void OnFetchPost(DataPortalHookArgs args);
        partial void OnFetchRead(DataPortalHookArgs args);
        partial void OnInsertPre(DataPortalHookArgs args);
        partial void OnInsertPost(DataPortalHookArgs args);
        partial void OnUpdatePre(DataPortalHookArgs args);
        partial void OnUpdatePost(DataPortalHookArgs args);
        partial void OnDeletePre(DataPortalHookArgs args);
        partial void OnDeletePost(DataPortalHookArgs args);
    }

    /// <summary>
    /// The hook QuestionnaireSection calls after reading a row.
    /// </summary>
    public partial class QuestionnaireSection
    {
        partial void OnFetchRead(DataPortalHookArgs args);
    }
}
