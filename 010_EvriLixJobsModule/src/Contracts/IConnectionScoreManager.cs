/*
 * Contract exposing a current bucket value alongside calls that report an upload's success or
 * failure.
 */
namespace EvriLix.JobsModule.Contracts;

internal interface IConnectionScoreManager
{
    int CurrentBucket { get; }
   
    void UploadSucceeded();
    void UploadFailed();
}
