/*
 * Turns ralveria's ProgressListener callbacks into an R3 observable. Each OnProgress value reaches
 * only the subscribers present at that moment.
 */
using ralveria;
using R3;

namespace EvriLix.V4;

internal sealed class RalveRiaProgressWrapper : ProgressListener
{
    private readonly Subject<double> _subject = new Subject<double>();

    public Observable<double> Progress => _subject.AsObservable();

    public override void OnProgress(double progress)
        => _subject.OnNext(progress);
}
