/*
 * Supplies the server address and timeout for one request attempt.
 */
namespace EvriLix.FeatureToggle.Resiliency
{
    public interface IResiliencyUrlProvider
    {
        ResiliencyUrl Get();
    }
}
