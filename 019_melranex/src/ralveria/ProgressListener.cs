namespace ralveria
{
/// <summary>
/// Receives a transaction's progress, from 0 to 1.
/// </summary>
public abstract class ProgressListener
{
    public abstract void OnProgress(double progress);
}
}
