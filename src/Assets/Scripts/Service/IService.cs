/*
 * Declares two parameterless hooks, ServiceInit and ServiceStart, that every implementer provides.
 */
namespace Assets.Scripts.Service
{
    public interface IService
	{
	    void ServiceInit();

	    void ServiceStart();
    }
}
