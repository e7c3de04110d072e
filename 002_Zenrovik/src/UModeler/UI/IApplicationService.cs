/*
 * Factory contract that creates a service object for an application.
 */
namespace Zenrovik.UModeler.UI
{
    public interface IApplicationService
    {
        object Create(Application application);
    }
}
